/*
 * Shows a half-size water shield visual on the character once ApplyShieldEffect is true. Each
 * update spawns it if it is missing and the character is alive, then parents it to the character.
 * Stopping the effect removes the visual, adding a splash effect and sound at the character's feet
 * when a visual existed.
 */
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_Neck : StatusEffect
    {
        /// <summary>
        /// Name hash computed by the first instance constructed and shared by every instance.
        /// </summary>
        public static int? StatusEffectHash = null;

        /// <summary>
        /// Only read here; the visual appears solely while this is true and the character has
        /// health left.
        /// </summary>
        public bool ApplyShieldEffect = false;
        private GameObject vfxShield;

        public SE_Neck()
        {
            name = "SE_Neck";

            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            if (m_character != null && m_character.GetHealth() > 0f && ApplyShieldEffect)
            {
                if (vfxShield == null)
                {
                    vfxShield = Helper.SpawnGameObject(Resources.FxWaterShield1, m_character.GetCenterPoint(), Quaternion.identity);
                    // Halves the prefab's scale before parenting, so the shield fits the
                    // character.
                    vfxShield.transform.localScale *= 0.5f;
                    vfxShield.transform.SetParent(m_character.transform);
                }
            }
        }

        public override void Stop()
        {
            DestroyShieldEffect();
            base.Stop();
        }

        private void DestroyShieldEffect()
        {
            if (vfxShield != null)
            {
                // The splash needs a character position; without one the visual is destroyed
                // silently.
                if (m_character != null)
                {
                    SpawnWaterImpact(m_character.transform.position);
                }

                Helper.DestroyGameObject(vfxShield);
            }
        }

        private void SpawnWaterImpact(Vector3 spawnPoint)
        {
            var impact = Helper.SpawnGameObject(Resources.FxWaterImpact, spawnPoint, Quaternion.identity);
            // The impact is handed to DestroyFx straight away and not tracked afterwards.
            Helper.DestroyFx(impact, false, false);
            Helper.PlaySoundEffect(Resources.SfxWaterSplash, spawnPoint);
        }
    }
}
