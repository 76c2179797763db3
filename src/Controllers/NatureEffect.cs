/*
 * Component that attaches a scaled poison aura visual to its GameObject and can remove itself and
 * the visual after a set duration. CreateNatureEffect must be called after the component is added,
 * and Stop ends the effect early.
 */
using UnityEngine;

namespace NorseDemigods.Controllers {
    public class NatureEffect : MonoBehaviour {
        private GameObject natureEffect;
        private Character character;

        private float elapsedTime = 0f;
        private float duration = 0f;

        private void Update() {
            // A duration of 0 or less never expires, leaving removal to Stop.
            if (duration > 0f) {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= duration) Stop();
            }
        }

        public void CreateNatureEffect(float duration = 0f) {
            this.duration = duration;

            gameObject.TryGetComponent(out character);

            natureEffect = CreateNatureEffect(character);
        }

        public void Stop() {
            if (natureEffect != null) Helper.DestroyFx(natureEffect, true, false);
            // The component itself is destroyed too, so it cannot be reused after stopping.
            Destroy(this);
        }

        private GameObject CreateNatureEffect(Character character = null) {
            GameObject natureEffect = Instantiate(Resources.FxPoisonAura, character != null ? character.transform.position : gameObject.transform.position, Quaternion.identity);
            natureEffect.transform.SetParent(gameObject.transform);
            // Scaled to 60% of the prefab size after parenting.
            natureEffect.transform.localScale *= 0.6f;
            return natureEffect;
        }
    }
}
