/*
 * Two effect lifetime helpers: one destroys its own GameObject through Helper when Unity destroys
 * it, and the other carries a spawned effect from a fixed origin to a character.
 */
namespace NorseDemigods.Controllers;
using UnityEngine;

public class FxWatcher : MonoBehaviour
{
    // This component only exists to be notified when a GameObject containing it is destroyed.
    private void OnDestroy()
    {
        Helper.DestroyGameObject(gameObject);
    }
}

public class FxAbilityTrail : MonoBehaviour
{
    public const float FxTrailDelayBeforeMoving = 0.75f;

    private GameObject effect;
    private Character target;
    private Vector3 origin;
    private float fxLifeTime;
    private float fxLifeTimer;


    public void CreateEffect(GameObject prefab, Character target, Vector3 origin, float lifeTime = 2f)
    {
        this.target = target;
        this.origin = origin;
        fxLifeTime = fxLifeTimer = lifeTime;

        effect = Helper.SpawnGameObject(prefab, origin, Quaternion.identity);
    }

    private void Update()
    {
        if (effect != null && target != null)
        {
            fxLifeTimer -= Time.deltaTime;
            // The effect waits at origin for the first 0.75 s, then moves linearly toward the
            // target's current centre over the rest of its life. Example: lifeTime 2 holds it
            // until the timer reaches 1.25; at 0.625 the fraction is 1 - 0.625/1.25 = 0.5,
            // halfway.
            if (fxLifeTimer > fxLifeTime - FxTrailDelayBeforeMoving)
            {
                effect.transform.position = origin;
            }
            else if (fxLifeTimer > 0f)
            {
                var position = origin + (target.GetCenterPoint() - origin) *
                               (1f - fxLifeTimer / (fxLifeTime - FxTrailDelayBeforeMoving));
                effect.transform.position = position;
            }
            else
            {
                // At expiry it is placed on the target before being handed to DestroyFx.
                effect.transform.position = target.GetCenterPoint();
                Helper.DestroyFx(effect, true, false);
            }
        }
        else
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        Helper.DestroyFx(effect, true, false);
    }
}
