/*
 * Attaches a visual aura to the GameObject this component sits on and removes it again.
 * CreateAuraEffect spawns the prefab and parents it here. Update then calls Stop once a positive
 * duration has elapsed. A duration of zero keeps the aura until Stop is called from outside.
 */
using UnityEngine;

namespace NorseDemigods.Controllers;

public class AuraEffect : MonoBehaviour
{
    private GameObject auraEffect;
    private Character character;
    private float elapsedTime;
    private float duration;

    private void Update()
    {
        if (duration > 0f)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= duration)
            {
                Stop();
            }
        }
    }

    public void CreateAuraEffect(GameObject prefab, float duration = 0f)
    {
        this.duration = duration;
        gameObject.TryGetComponent(out character);
        auraEffect = CreateAuraEffect(prefab, character);
    }

    public void Stop()
    {
        if (auraEffect != null)
        {
            Helper.DestroyFx(auraEffect, true, false);
        }
        // Removes this component as well, so after Stop it cannot be reused.
        Destroy(this);
    }

    private GameObject CreateAuraEffect(GameObject prefab, Character? character = null)
    {
        GameObject aura = Helper.SpawnGameObject(prefab, character != null ? character.transform.position : gameObject.transform.position, Quaternion.identity);
        aura.transform.SetParent(gameObject.transform);
        return aura;
    }
}
