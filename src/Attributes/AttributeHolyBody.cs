/*
 * A demigod attribute built like the shadow variant, with static config entries bound by
 * SetupConfigs, a random aura timer in Update, and auras stopped on death and destroy. Its hit
 * handler turns spear and sword hits into spirit area damage. A chance roll can switch that into a
 * wider explosion, which fires only when enough enemies are close. Public getters return the bonus
 * eitr, bonus health and the damage factors for arrows, melee and specialized weapons.
 */
using BepInEx.Configuration;
using NorseDemigods.Abilities;
using NorseDemigods.Controllers;
using System.Collections.Generic;
using UnityEngine;
using static NorseDemigods.Resources;
using static UnityEngine.Random;

namespace NorseDemigods.Attributes
{
    public class AttributeHolyBody : DemigodAttribute
    {
        /// <summary>
        /// These shared entries are null until SetupConfigs has run, and every tooltip, hit and
        /// getter path reads them.
        /// </summary>
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<int> BonusDamageMeleeWeapons;
        private static ConfigEntry<int> BonusDamageSpecializedWeapons;
        private static ConfigEntry<int> BonusHealth;
        private static ConfigEntry<int> ExplosionChance;
        private static ConfigEntry<int> ExplosionRadius;

        /// <summary>
        /// Random countdown in seconds to the next aura roll, separate for each instance.
        /// </summary>
        private float fxUpdateTimer = Range(2.50f, 5.00f);
        /// <summary>
        /// The current aura, stopped before a replacement is added and on death or destroy.
        /// </summary>
        private AuraEffect fxAura;

        public AttributeHolyBody() { }
        public AttributeHolyBody(object properties) : base(properties) { }
        public AttributeHolyBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }


        /// <summary>
        /// Binds each entry with its default and accepted range. ExplosionChance is limited to
        /// 0–100 because it is read as a probability.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 50,
                new ConfigDescription("Determines the fraction of the total damage caused with a specialized weapon applied as area of effect (converted to pure spirit damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2,
                new ConfigDescription("Determines the radius of the area of effect damage caused with a specialized weapon.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 25,
                new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 20,
                new ConfigDescription("Additional damage, as a percentage, a bow will cause as spirit damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 10,
                new ConfigDescription("Additional damage, as a percentage, melee weapons (except for knives and claws) will cause as spirit damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageSpecializedWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpecializedWeapons", "%"), 20,
                new ConfigDescription("Additional damage, as a percentage, spears and swords will cause as spirit damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusHealth = config.Bind(category, Configs.GenerateConfigKey("BonusHealth"), 15,
                new ConfigDescription("Determines the amount of additional health granted to the player, regardless of any consumed food or other factors.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            ExplosionChance = config.Bind(category, Configs.GenerateConfigKey("ExplosionChance", "%"), 40,
                new ConfigDescription("Determines the chance, as a percentage, that the area of effect damage will result in an explosion, increasing the area of effect radius.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            ExplosionRadius = config.Bind(category, Configs.GenerateConfigKey("ExplosionRadius"), 5,
                new ConfigDescription("Determines the radius of the area of effect of the explosion.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            // Localization version 120 and newer adds placeholders for the explosion chance and
            // base eitr. Older versions receive only the first five values, in the same order.
            if (NorseDemigods.LocalizationVersion >= 120)
            {
                return Helper.SafeFormat(base.GetTooltip(), new object[] {    BonusHealth.Value,
                                                                    BonusDamageArrows.Value * Helper.GetDamageModifier(),
                                                                    BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(),
                                                                    BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(),
                                                                    AoeDamageFactor.Value * Helper.GetDamageModifier(),
                                                                    ExplosionChance.Value,
                                                                    BaseEitr.Value
                });
            }
            return Helper.SafeFormat(base.GetTooltip(), new object[] {    BonusHealth.Value,
                                                                BonusDamageArrows.Value * Helper.GetDamageModifier(),
                                                                BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(),
                                                                BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(),
                                                                AoeDamageFactor.Value * Helper.GetDamageModifier()
            });
        }

        public override void Update(float dt)
        {
            // Works like the shadow aura timer but without the Sacrifice check, and uses a
            // stronger minimum aura intensity of 0.5.
            if (!Owner.IsDead() && Configs.EnablePassiveSpecialEffects.Value)
            {
                fxUpdateTimer -= dt;
                if (fxUpdateTimer <= 0f)
                {
                    if (!Owner.IsSitting() && !Owner.IsCrouching())
                    {
                        float f = Range(0f, 1.00f);
                        if (f <= 0.70f)
                        {
                            fxAura?.Stop();
                            fxAura = Owner.gameObject.AddComponent<AuraEffect>();
                            fxAura.CreateAuraEffect(FxHolyAura, Range(0.50f, 0.75f));
                        }
                    }
                    // The timer is pushed forward whether or not an aura spawned, and overshoot
                    // carries into the next interval.
                    fxUpdateTimer += Range(2.50f, 5.00f);
                }
            }
            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            if (Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0)
            {
                // Spears and swords of either hand count, but the hit's skill must match the
                // weapon's skill.
                if ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Spears && hit.m_skill == Skills.SkillType.Spears)
                    || (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && hit.m_skill == Skills.SkillType.Swords)
                )
                {

                    HitData hitDataDoAreaDamage = hit.Clone();

                    // All of the area share is spirit damage. Example: 40 blockable damage, factor
                    // 50, modifier 1 gives 20 spirit.
                    hitDataDoAreaDamage.m_damage = new HitData.DamageTypes()
                    {
                        m_spirit = hit.GetTotalBlockableDamage() * ((float)AoeDamageFactor.Value * 0.01f) * Helper.GetDamageModifier(),
                    };

                    // With the skill cleared, this copy no longer matches the spear or sword
                    // checks above.
                    hitDataDoAreaDamage.m_skill = Skills.SkillType.None;

                    List<Character> characterList = new List<Character> { };

                    // A chance of 0 skips the roll and goes straight to normal area damage. A
                    // chance of 40 succeeds when the roll is at most 0.4.
                    if (ExplosionChance.Value > 0 && Range(0f, 1f) <= (float)(ExplosionChance.Value) * 0.01f)
                    {
                        // The list is filled only in the explosion branch and is searched within
                        // ExplosionRadius, not AoeDamageRadius.
                        Character.GetCharactersInRange(hitDataDoAreaDamage.m_point, (float)ExplosionRadius.Value, characterList);
                        int iCount = 0;

                        foreach (Character character in characterList)
                        {
                            if (Helper.AreCharactersEnemies(Owner, character))
                            {
                                iCount++;
                            }
                        }

                        // The explosion needs at least two enemies within range. If the roll
                        // succeeds but fewer are found, neither the explosion nor the normal area
                        // damage is applied on this hit.
                        if (iCount >= 2)
                        {
                            Helper.DoAreaDamage(hitDataDoAreaDamage, ExplosionRadius.Value, true, false, false, false, victim);
                            Helper.DestroyFx(Helper.SpawnGameObject(FxHolyExplosion, hit.m_point, Quaternion.identity));
                            Helper.PlaySoundEffect(SfxExplosion, hit.m_point);
                            // The explosion also makes the owner loud, with a noise value of 100.
                            Owner.AddNoise(100f);
                        }
                    }
                    else
                    {
                        Helper.DoAreaDamage(hitDataDoAreaDamage, AoeDamageRadius.Value, true, false, false, false, victim);
                    }
                    // The hit effect spawns on every qualifying hit, whichever branch ran.
                    Helper.DestroyFx(Helper.SpawnGameObject(FxHolyHit, hit.m_point, Quaternion.identity));
                }
            }
            base.OnVictimDamage(victim, hit);
        }
        public override void OnPlayerDeath()
        {
            fxAura?.Stop();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            fxAura?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Flat bonus eitr, taken unscaled from the setting.
        /// </summary>
        public float GetBonusMaxEitr()
        {
            return (float)BaseEitr.Value;
        }


        /// <summary>
        /// Flat bonus health, not scaled by any modifier.
        /// </summary>
        public float GetBonusHealth()
        {
            return (float)BonusHealth.Value;
        }

        /// <summary>
        /// Converts the arrow percentage to a factor scaled by the damage modifier; for example, 20
        /// becomes 0.2 × modifier.
        /// </summary>
        public float GetBonusDamageFactorArrows()
        {
            return (float)BonusDamageArrows.Value * 0.01f * Helper.GetDamageModifier();
        }
        
        public float GetBonusDamageFactorMeleeWeapons()
        {
            return (float)BonusDamageMeleeWeapons.Value * 0.01f * Helper.GetDamageModifier();
        }

        /// <summary>
        /// Works the same way for spears and swords; the default of 20 gives 0.2 × modifier.
        /// </summary>
        public float GetBonusDamageFactorSpecializedWeapons()
        {
            return (float)BonusDamageSpecializedWeapons.Value * 0.01f * Helper.GetDamageModifier();
        }
    }
}
