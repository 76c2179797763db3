/*
 * Shows a water shield visual on a character. Whenever ApplyShieldEffect is set and the character
 * is alive, the next update spawns the shield at half scale and parents it to the character.
 * Stopping the effect removes the shield, with a splash and sound if a character is still present.
 */
using BepInEx.Logging;
using UnityEngine;

namespace NorseDemigods.StatusEffects {
    public class SE_Neck : StatusEffect {
        public static int? StatusEffectHash;

        /// <summary>
        /// Checked on every update, so setting it after the effect starts creates the shield on the
        /// next tick; clearing it does not remove an existing shield.
        /// </summary>
        public bool ApplyShieldEffect;
        
        private GameObject vfxShield;
        
        public SE_Neck() {
            name = "SE_Neck";
            if (!StatusEffectHash.HasValue) StatusEffectHash = NameHash();
        }
        
        public override void UpdateStatusEffect(float dt) {
            // The null check spawns the shield only once, though one destroyed elsewhere is
            // spawned again.
            if (m_character != null && m_character.GetHealth() > 0 && ApplyShieldEffect && vfxShield == null) {
                vfxShield = Helper.SpawnGameObject(Resources.FxWaterShield1, m_character.GetCenterPoint(), Quaternion.identity);
                vfxShield.transform.localScale /= 2f;
                vfxShield.transform.SetParent(m_character.transform);
            }
        }

        public override void Stop() {
            DestroyShieldEffect();
            base.Stop();
        }
        
        private void DestroyShieldEffect() {
            if (vfxShield != null) {
                // The splash plays only when a shield existed.
                if (m_character != null) SpawnWaterImpact(m_character.transform.position);
                Helper.DestroyGameObject(vfxShield);
            }
        }
        
        private void SpawnWaterImpact(Vector3 spawnPoint) {
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxWaterImpact, spawnPoint, Quaternion.identity), false, false);
            Helper.PlaySoundEffect(Resources.SfxWaterSplash, spawnPoint);
        }
    }
}
