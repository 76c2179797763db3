/*
 * Turns the owner into an unarmed fighter whose stats come from the demigod skill level. Config
 * flags can forbid armor and food. With food forbidden, Update heals a skill-scaled amount once
 * per second. The Get methods taking a skill level compute base health, stamina, eitr,
 * regeneration and armor, and each has an overload that reads the owner's current skill. Unarmed
 * melee hits turn a share of their damage into blunt area damage within a configured radius, with
 * a hit effect and sound. IsEquipmentForbidden checks items one at a time against the armor rule.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeSaiyanBody : DemigodAttribute
    {
        // Configs
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<float> BaseEitrPerLevel;
        private static ConfigEntry<float> BaseHealth;
        private static ConfigEntry<float> BaseHealthPerLevel;
        private static ConfigEntry<float> BaseHealthRegen;
        private static ConfigEntry<float> BaseHealthRegenPerLevel;
        private static ConfigEntry<float> BaseStamina;
        private static ConfigEntry<float> BaseStaminaPerLevel;
        private static ConfigEntry<float> BodyArmorPerLevel;
        private static ConfigEntry<int> BonusAttackSpeed;
        private static ConfigEntry<bool> ForbidArmor;
        private static ConfigEntry<bool> ForbidFood;

        public AttributeSaiyanBody() { }

        public AttributeSaiyanBody(object properties) : base(properties) { }

        public AttributeSaiyanBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        /// <summary>
        /// Counts down to the next once-per-second heal. It starts at 1, so the first heal comes
        /// one second after updates begin.
        /// </summary>
        private float healthRegenTimer = 1.0f;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey(nameof(AoeDamageFactor), "%"), 35,
                new ConfigDescription("Determines the fraction of the total damage caused with a punch applied as area of effect.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey(nameof(AoeDamageRadius)), 3,
                new ConfigDescription("Determines the radius of the area of effect damage caused with a punch.",
                new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BaseEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseEitr)), 50,
                new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BaseEitrPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseEitrPerLevel)), 1f,
                new ConfigDescription("Determines the amount of base eitr increased per demigod skill level. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            BaseHealth = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseHealth)), 100f,
                new ConfigDescription("Determines the amount of base health. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(1f, 500f), Configs.IsAdminOnlyAndAdvanced));

            BaseHealthPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseHealthPerLevel)), 2.5f,
                new ConfigDescription("Determines the amount of base health increased per demigod skill level. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            BaseHealthRegen = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseHealthRegen), "/s"), 0.5f,
                new ConfigDescription("Determines the amount of base health regeneration per second. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(0f, 5f), Configs.IsAdminOnlyAndAdvanced));

            BaseHealthRegenPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseHealthRegenPerLevel), "/s"), 0.015f,
                new ConfigDescription("Determines the amount of health regeneration per second per demigod skill level. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(0f, 0.1f), Configs.IsAdminOnlyAndAdvanced));

            BaseStamina = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseStamina)), 75f,
                new ConfigDescription("Determines the amount of base stamina. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(1f, 500f), Configs.IsAdminOnlyAndAdvanced));

            BaseStaminaPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseStaminaPerLevel)), 1.5f,
                new ConfigDescription("Determines the amount of base stamina increased per demigod skill level. Only takes effect if food is forbidden.",
                new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            BodyArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BodyArmorPerLevel)), 1.5f,
                new ConfigDescription("Determines how much armor is given to the player per demigod skill level, regardless of any armor being worn. A value of '1.2' would mean a total of 120 armor at the maximum level.",
                new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            BonusAttackSpeed = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusAttackSpeed), "%"), 25,
                new ConfigDescription("Determines the final bonus attack speed as a percentage.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            ForbidArmor = config.Bind(category, Configs.GenerateConfigKey(nameof(ForbidArmor)), true,
                new ConfigDescription("Forbid the wearing of armor, except for cosmetic armor, so that armor will increase per demigod skill level.",
                null, Configs.IsAdminOnlyAndAdvanced));

            ForbidFood = config.Bind(category, Configs.GenerateConfigKey(nameof(ForbidFood)), true,
                new ConfigDescription("Forbid the eating of food, so that health, stamina and eitr will increase per demigod skill level.",
                null, Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            // The area damage share is multiplied by the global damage modifier so the tooltip
            // shows the effective value; the arguments follow the order the text uses.
            return Helper.SafeFormat(base.GetTooltip(), BodyArmorPerLevel.Value, BonusAttackSpeed.Value, AoeDamageFactor.Value * Helper.GetDamageModifier(), BaseEitr.Value);
        }

        public override string GetStatusTooltip()
        {
            // Fills the status line with the armor granted at the owner's current skill level.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetBodyArmor());
        }

        public override void Update(float dt)
        {
            // Healing needs food forbidden and the player's network view present. Otherwise the
            // timer does not run and keeps its value.
            if (IsFoodForbidden() && Owner.m_nview != null)
            {
                healthRegenTimer -= dt;

                if (healthRegenTimer <= 0f)
                {
                    // At skill 50 with default configs this heals (0.5 + 50 * 0.015) = 1.25 per
                    // second, times the owner's healing modifier.
                    Owner.Heal(GetHealthRegen());
                    // Adding a second instead of resetting keeps overshoot. After a very long
                    // frame, e.g. dt of 3, the timer stays at or below zero and one heal is made
                    // per frame until it catches up.
                    healthRegenTimer++;
                }
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Only melee hits with the unarmed skill while the owner holds no weapon trigger the
            // area punch. Ranged hits and weapon skills are excluded.
            if (!hit.m_ranged && hit.m_skill == Skills.SkillType.Unarmed && Helper.IsPlayerUnarmed(Owner))
            {
                // Punch FX
                var aoeHit = hit.Clone();
                aoeHit.m_damage = new HitData.DamageTypes()
                {
                    m_blunt = hit.GetTotalBlockableDamage() * AoeDamageFactor.Value / 100f * Helper.GetDamageModifier()
                };
                // With the skill cleared, the area hit no longer passes the unarmed check above,
                // so it would not trigger another punch if it reached OnVictimDamage.
                aoeHit.m_skill = Skills.SkillType.None;

                Helper.DoAreaDamage(aoeHit, AoeDamageRadius.Value, true, false, false, false, victim);
                // Effect and sound are placed at the original hit point.
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxTitanPunchHit, hit.m_point, Quaternion.identity), false, false);
                Helper.SpawnGameObject("sfx_sledge_iron_hit", hit.m_point, Quaternion.identity);
            }

            base.OnVictimDamage(victim, hit);
        }

        public bool IsEquipmentForbidden(ItemDrop.ItemData item)
        {
            // Only equipable pieces giving more than 2 armor are considered, so low-armor items
            // pass. Of those, only helmets, chest and leg pieces are blocked, and every other item
            // type stays allowed.
            if (ForbidArmor.Value && item.IsEquipable() && item.GetArmor() > 2f)
            {
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Helmet || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest
                    || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Legs)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsArmorForbidden()
        {
            return ForbidArmor.Value;
        }

        public bool IsFoodForbidden()
        {
            return ForbidFood.Value;
        }

        public float GetBonusMaxEitr()
        {
            // Returns only the flat base eitr, without the per-level term that GetMaxEitr adds.
            return BaseEitr.Value;
        }

        public float GetMaxEitr(float skillLevel)
        {
            // The level is not floored here, only the sum: defaults at skill 100 give floor(50 +
            // 100 * 1) = 150.
            return Mathf.Floor(BaseEitr.Value + skillLevel * BaseEitrPerLevel.Value);
        }

        public float GetMaxEitr()
        {
            return GetMaxEitr(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetMaxHealth(float skillLevel)
        {
            // Defaults at skill 100 give floor(100 + 100 * 2.5) = 350; at 33.5 the result is
            // floor(183.75) = 183.
            return Mathf.Floor(BaseHealth.Value + skillLevel * BaseHealthPerLevel.Value);
        }

        public float GetMaxHealth()
        {
            return GetMaxHealth(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetHealthRegen(float skillLevel)
        {
            // The result is not floored and is scaled by the owner's healing modifier, so
            // regeneration can be a fraction per second.
            return (BaseHealthRegen.Value + skillLevel * BaseHealthRegenPerLevel.Value) * Helper.GetHealingModifier(Owner);
        }

        public float GetHealthRegen()
        {
            return GetHealthRegen(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetMaxStamina(float skillLevel)
        {
            // Defaults at skill 100 give floor(75 + 100 * 1.5) = 225.
            return Mathf.Floor(BaseStamina.Value + skillLevel * BaseStaminaPerLevel.Value);
        }

        public float GetMaxStamina()
        {
            return GetMaxStamina(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetBodyArmor(float skillLevel)
        {
            // The level is floored first: 1.5 at level 33.7 gives floor(1.5 * 33) = floor(49.5) =
            // 49.
            return Mathf.Floor(BodyArmorPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetBodyArmor()
        {
            return GetBodyArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetAttackSpeedFactor()
        {
            // Returns a multiplier rather than a bonus, so 25% gives 1.25.
            return (BonusAttackSpeed.Value / 100f) + 1f;
        }
    }
}
