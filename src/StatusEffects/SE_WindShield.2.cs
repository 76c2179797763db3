/*
 * Grants a timed wind shield to a character. Setup stores the heal amount, owner and duration,
 * then spawns three aura visuals, a shield visual and a one-off burst with a sound. Each update
 * heals once per second while the character is below max health and resets the visuals' world
 * rotation, so they do not turn with the character. Setup must run before the first update,
 * because the update reads both the character and the shield visual.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_WindShield : StatusEffect
    {
        /// <summary>
        /// Name hash computed by the first instance constructed and shared by every instance.
        /// </summary>
        public static int? StatusEffectHash = null;

        /// <summary>
        /// Health restored on each one-second tick.
        /// </summary>
        private float healthRegenerationPerTick;
        private float healthRegenerationTimer;
        private GameObject vfxShield;
        /// <summary>
        /// Holds three auras after Setup; teardown empties it.
        /// </summary>
        private List<GameObject> vfxAuras = new List<GameObject>();

        public SE_WindShield()
        {
            name = "SE_WindShield";
            m_name = Localization.TryTranslate("$ability_windshield_name");
            m_icon = Sprite.Create(Resources.IconAbilityWindShield, new Rect(0.0f, 0.0f, Resources.IconAbilityWindShield.width, Resources.IconAbilityWindShield.height), Vector2.zero);

            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            // Setup starts the timer at 1, so the first heal comes after a second. A tick that
            // drives it to -0.2 heals and leaves 0.8, which keeps a one-second cadence.
            healthRegenerationTimer -= dt;
            if (healthRegenerationTimer <= 0f)
            {
                // At full health the tick is still used up; no heal is saved for later.
                if (m_character.GetHealth() < m_character.GetMaxHealth())
                {
                    m_character.Heal(healthRegenerationPerTick);
                }

                healthRegenerationTimer += 1f;
            }

            foreach (var aura in vfxAuras)
            {
                // Parented visuals would inherit the character's turning; resetting their world
                // rotation every frame keeps them fixed.
                aura.transform.rotation = Quaternion.identity;
            }

            vfxShield.transform.rotation = Quaternion.identity;

            base.UpdateStatusEffect(dt);
        }

        public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
        {
            // Each of blunt, slash and pierce is set to Resistant unless it is already Immune or
            // VeryResistant; Normal or Weak, for example, both become Resistant.
            var blunt = modifiers.GetModifier(HitData.DamageType.Blunt);
            switch (blunt)
            {
                case HitData.DamageModifier.Immune:
                    break;
                case HitData.DamageModifier.VeryResistant:
                    break;
                default:
                    modifiers.m_blunt = HitData.DamageModifier.Resistant;
                    break;
            }

            var slash = modifiers.GetModifier(HitData.DamageType.Slash);
            switch (slash)
            {
                case HitData.DamageModifier.Immune:
                    break;
                case HitData.DamageModifier.VeryResistant:
                    break;
                default:
                    modifiers.m_slash = HitData.DamageModifier.Resistant;
                    break;
            }

            var pierce = modifiers.GetModifier(HitData.DamageType.Pierce);
            switch (pierce)
            {
                case HitData.DamageModifier.Immune:
                    break;
                case HitData.DamageModifier.VeryResistant:
                    break;
                default:
                    modifiers.m_pierce = HitData.DamageModifier.Resistant;
                    break;
            }

            base.ModifyDamageMods(ref modifiers);
        }

        public override void Stop()
        {
            // Teardown runs before base.Stop, while m_character is still available for the closing
            // sound.
            DestroyShieldEffects();
            base.Stop();
        }

        public void Setup(Character character, float duration, float healthRegenerationPerTick)
        {
            this.healthRegenerationPerTick = healthRegenerationPerTick;
            // One second until the first heal tick.
            healthRegenerationTimer = 1f;
            m_character = character;
            m_ttl = duration;
            CreateShieldEffects();
        }

        private void CreateShieldEffects()
        {
            // Writes to vfxAuras[i], which requires the list to be empty first, as it is after
            // construction or teardown.
            for (int i = 0; i < 3; ++i)
            {
                vfxAuras.Add(Helper.SpawnGameObject(Resources.FxWindBuff, m_character.transform.position, Quaternion.identity));
                vfxAuras[i].transform.SetParent(m_character.transform);
            }

            // The shield visual sits at the character's center, while the auras sit at its feet.
            vfxShield = Helper.SpawnGameObject(Resources.FxWindCharging, m_character.GetCenterPoint(), Quaternion.identity);
            vfxShield.transform.SetParent(m_character.transform);

            SpawnSpecialEffects();
        }

        private void DestroyShieldEffects()
        {
            if (m_character != null)
            {
                // The finishing sound plays only when a character remains; every aura is faded out
                // either way.
                Helper.SpawnGameObject("sfx_dverger_heal_finish", m_character.GetCenterPoint(), Quaternion.identity);
            }
            for (int i = 0; i < vfxAuras.Count; ++i)
            {
                Helper.DestroyFx(vfxAuras[i], true, false);
            }

            if (vfxShield != null)
            {
                // Detached first so it no longer follows the character while DestroyFx removes it.
                vfxShield.transform.SetParent(null);
                Helper.DestroyFx(vfxShield, true, false);
            }

            // Emptying the list lets a later Setup fill it again from index 0.
            vfxAuras.Clear();
        }

        private void SpawnSpecialEffects()
        {
            // The burst appears three units above the feet along the character's up axis and is
            // not kept.
            var VfxSource = Helper.SpawnGameObject(Resources.FxWindShield, m_character.transform.position + m_character.transform.up * 3, Quaternion.identity);
            Helper.DestroyFx(VfxSource, false, false);
            Helper.SpawnGameObject("sfx_dverger_heal_finish", m_character.GetCenterPoint(), Quaternion.identity);
        }
    }
}
