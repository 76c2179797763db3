/*
 * Wind shield status effect. While active it heals its character once a second when below maximum
 * health, and raises blunt, slash and pierce modifiers to Resistant unless they are already
 * stronger. It keeps its attached visuals upright. After construction, Setup must be called with
 * the character, duration and heal amount; Setup spawns the visuals, and Stop removes them with a
 * closing sound. The first instance made records the effect's name hash in a static field for all
 * instances.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace NorseDemigods.StatusEffects {
    public class SE_WindShield : StatusEffect {
        public static int? StatusEffectHash;
        
        private float healthRegenerationPerTick = 0f;
        /// <summary>
        /// Seconds until the next heal; Setup starts it at one.
        /// </summary>
        private float healthRegenerationTimer = 0f;
        
        private List<GameObject> vfxAuras = new List<GameObject>();
        private GameObject vfxShield;

        public SE_WindShield() {
            name = "SE_WindShield";
            this.m_name = NorseDemigods.Localization.TryTranslate("$ability_windshield_name");
            this.m_icon = Sprite.Create(Resources.IconAbilityWindShield, new Rect(0, 0, Resources.IconAbilityWindShield.width, Resources.IconAbilityWindShield.height), Vector2.zero);
            if (!StatusEffectHash.HasValue) StatusEffectHash = NameHash();
        }

        public override void UpdateStatusEffect(float dt) {
            healthRegenerationTimer -= dt;
            if (healthRegenerationTimer <= 0) {
                if (m_character.GetHealth() < m_character.GetMaxHealth()) m_character.Heal(healthRegenerationPerTick, true);
                // Adding one keeps heals one second apart, carrying any overshoot.
                healthRegenerationTimer++;
            }
            // Visuals are parented to the character, so their rotation is reset every tick to stop
            // them turning with it.
            foreach (var vfx in vfxAuras) vfx.transform.rotation = Quaternion.identity;
            vfxShield.transform.rotation = Quaternion.identity;
            base.UpdateStatusEffect(dt);
        }

        /// <summary>
        /// Immune and VeryResistant are left as they are; any other value, such as Normal or Weak,
        /// becomes Resistant for each of the three physical types.
        /// </summary>
        public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers) {
            var blunt = modifiers.GetModifier(HitData.DamageType.Blunt);
            switch (blunt) {
                case HitData.DamageModifier.Immune:
                case HitData.DamageModifier.VeryResistant:
                    break;
                default:
                    modifiers.m_blunt = HitData.DamageModifier.Resistant;
                    break;
            }
            var slash = modifiers.GetModifier(HitData.DamageType.Slash);
            switch (slash) {
                case HitData.DamageModifier.Immune:
                case HitData.DamageModifier.VeryResistant:
                    break;
                default:
                    modifiers.m_slash = HitData.DamageModifier.Resistant;
                    break;
            }
            var pierce = modifiers.GetModifier(HitData.DamageType.Pierce);
            switch (pierce) {
                case HitData.DamageModifier.Immune:
                case HitData.DamageModifier.VeryResistant:
                    break;
                default:
                    modifiers.m_pierce = HitData.DamageModifier.Resistant;
                    break;
            }
            
            base.ModifyDamageMods(ref modifiers);
        }

        public override void Stop() {
            DestroyShieldEffects();
            base.Stop();
        }
        
        public void Setup(Character character, float duration, float healthRegenerationPerTick) {
            this.healthRegenerationPerTick = healthRegenerationPerTick;
            healthRegenerationTimer = 1f;
            m_character = character;
            m_ttl = duration;

            CreateShieldEffects();
        }

        private void CreateShieldEffects() {
            // Three aura copies are spawned at the character's feet and parented to it.
            for (var i = 0; i < 3; i ++) {
                vfxAuras.Add(Helper.SpawnGameObject(Resources.FxWindBuff, m_character.transform.position, Quaternion.identity));
                vfxAuras[i].transform.SetParent(m_character.transform);
            }
            vfxShield = Helper.SpawnGameObject(Resources.FxWindCharging, m_character.GetCenterPoint(), Quaternion.identity);
            vfxShield.transform.SetParent(m_character.transform);
            
            // A one-off burst and sound mark activation.
            SpawnSpecialEffects();
        }

        private void DestroyShieldEffects() {
            if (m_character != null) Helper.SpawnGameObject("sfx_dverger_heal_finish", m_character.GetCenterPoint(), Quaternion.identity);
            // Every aura is handed to DestroyFx and the list emptied, so calling this twice does
            // nothing further.
            for (var i = 0; i < vfxAuras.Count; i++) Helper.DestroyFx(vfxAuras[i], true, false);
            if (vfxShield != null) {
                vfxShield.transform.SetParent(null);
                Helper.DestroyFx(vfxShield, true, false);
            }
            vfxAuras.Clear();
        }
        
        private void SpawnSpecialEffects() {
            // The burst spawns 3 units along the character's up axis and is passed straight to
            // DestroyFx.
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxWindShield, m_character.transform.position + m_character.transform.up * 3, Quaternion.identity), false, false);
            Helper.SpawnGameObject("sfx_dverger_heal_finish", m_character.GetCenterPoint(), Quaternion.identity);
        }
    }
}
