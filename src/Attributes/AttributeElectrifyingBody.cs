/*
 * Lightning-themed demigod attribute with three roles. Its getters turn admin-only config values
 * into eitr, armor and lightning damage factors and experience modifiers for other code. Update
 * runs one shared one-second timer that rolls for an energy point and for a short lightning visual
 * on the owner. Two hit hooks add effects: OnVictimDamage spreads part of each club hit as area
 * lightning damage around the victim, and OnOwnerHarmed reflects skill-scaled lightning onto an
 * enemy attacker and may stagger it. The single fxLightning reference is stopped on replacement,
 * death and destruction.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Attributes {
    public class AttributeElectrifyingBody : DemigodAttribute {
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRange;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusArmorOnHeavyArmor;
        private static ConfigEntry<int> BonusLightningDamageArrows;
        private static ConfigEntry<int> BonusLightningDamageMelee;
        private static ConfigEntry<int> BonusLightningDamageClubsH1;
        private static ConfigEntry<int> BonusLightningDamageClubsH2;
        private static ConfigEntry<int> BonusLightningDamageHimminafl;
        private static ConfigEntry<int> ChanceToRegenerateEnergy;
        private static ConfigEntry<float> DamageReflectedPerLevel;
        private static ConfigEntry<int> ReflectionStaggerChance;
        private static ConfigEntry<int> SkillClubsXpModifier;
        private static ConfigEntry<int> SkillHimminaflXpModifier;

        /// <summary>
        /// Shared by energy regeneration and the lightning visual, so each rolls once per elapsed
        /// second.
        /// </summary>
        private float updateTimer = 1f;
        /// <summary>
        /// Only the most recent LightningEffect is tracked.
        /// </summary>
        private LightningEffect fxLightning = null;

        private static void SetupConfigs(ConfigFile config, string category) {
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey(nameof(AoeDamageFactor), Configs.PercentageKey), 35,
                new ConfigDescription(
                    "Determines the fraction of the total damage caused with a hammer applied as area of effect (converted to pure lightning damage).",
                    new AcceptableValueRange<int>(20, 100),
                    Configs.IsAdminOnly
                )
            );
            // An integer from 1 to 3, passed directly to Helper.DoAreaDamage as the radius.
            AoeDamageRange = config.Bind(category, Configs.GenerateConfigKey(nameof(AoeDamageRange)), 2,
                new ConfigDescription(
                    "Determines the range of the area of effect damage caused with a hammer.",
                    new AcceptableValueRange<int>(1, 3),
                    Configs.IsAdminOnly
                )
            );
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseEitr)), 50,
                new ConfigDescription(
                    "Determines the amount of base max eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.",
                    new AcceptableValueRange<int>(10, 50),
                    Configs.IsAdminOnly
                )
            );
            BonusArmorOnHeavyArmor = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusArmorOnHeavyArmor)), 10,
                new ConfigDescription(
                    "Determines how much additional armor, in percentage, is given to the player per demigod's skill level when wearing full heavy armor. " +
                    "A value of '10%' would mean a total of 110 armor for a total base armor of 100.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
            BonusLightningDamageArrows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusLightningDamageArrows), Configs.PercentageKey), 10,
                new ConfigDescription(
                    "Additional damage, in percentage, a bow will cause as lightning damage (based on the total bow's or crossbow's base damage including the launched arrow). " +
                    "A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 11.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
            BonusLightningDamageMelee = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusLightningDamageMelee), Configs.PercentageKey), 5,
                new ConfigDescription(
                    "Additional damage, in percentage, melee weapons (except for knives and claws) will cause as lightning damage. Does not stack with other modifiers in this section.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
            BonusLightningDamageClubsH1 = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusLightningDamageClubsH1), Configs.PercentageKey), 10,
                new ConfigDescription(
                    "Additional damage, in percentage, one-handed clubs will cause as lightning damage. Does not stack with other modifiers in this section.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
            BonusLightningDamageClubsH2 = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusLightningDamageClubsH2), Configs.PercentageKey), 15,
                new ConfigDescription(
                    "Additional damage, in percentage, two-handed clubs will cause as lightning damage. Does not stack with other modifiers in this section.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
           );
            BonusLightningDamageHimminafl = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusLightningDamageHimminafl), Configs.PercentageKey), 15,
                new ConfigDescription(
                    "Additional damage, in percentage, Himminafl will cause as lightning damage.",
                    new AcceptableValueRange<int>(10, 30),
                    Configs.IsAdminOnly
                )
            );
           
            ChanceToRegenerateEnergy = config.Bind(category, Configs.GenerateConfigKey(nameof(ChanceToRegenerateEnergy), Configs.PercentagePerSecondKey), 10,
                new ConfigDescription(
                    "Chance, every second, to regenerate one energy point.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
           
            // A float, unlike most entries here, because it is multiplied by the skill level
            // instead of divided by 100.
            DamageReflectedPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(DamageReflectedPerLevel)), 0.25f,
                new ConfigDescription(
                    "Lightning damage per demigod's skill level, reflected on an enemy every time it hits the player.",
                    new AcceptableValueRange<float>(0.1f, 1f),
                    Configs.IsAdminOnly
                )
            );
            ReflectionStaggerChance = config.Bind(category, Configs.GenerateConfigKey(nameof(ReflectionStaggerChance), Configs.PercentageKey), 20,
                new ConfigDescription(
                    "Chance to stagger an enemy every time it hits the player.",
                    new AcceptableValueRange<int>(10, 100),
                    Configs.IsAdminOnly
                )
            );

            SkillClubsXpModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(SkillClubsXpModifier), Configs.PercentageKey), 150,
                new ConfigDescription(
                    "Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                    new AcceptableValueRange<int>(100, 200),
                    Configs.IsAdminOnly
                )
            );
            SkillHimminaflXpModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(SkillHimminaflXpModifier), Configs.PercentageKey), 300,
                new ConfigDescription(
                    "Multiplies the experience obtained with polearms skill by this amount when using Himminafl (applicable up to level 50 only).",
                    new AcceptableValueRange<int>(100, 300),
                    Configs.IsAdminOnly
                )
            );
        }

        public AttributeElectrifyingBody() : base() { }
        public AttributeElectrifyingBody(object properties) : base(properties) { }
        public AttributeElectrifyingBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip() {
            // Reflected damage per level is formatted with two decimals and the other nine values
            // are passed raw. All ten must stay in the order of the base tooltip's placeholders.
            return string.Format(base.GetTooltip(), DamageReflectedPerLevel.Value.ToString("0.00"), ReflectionStaggerChance.Value, BonusLightningDamageArrows.Value, BonusLightningDamageClubsH1.Value, BonusLightningDamageClubsH2.Value, BonusLightningDamageHimminafl.Value, BonusLightningDamageMelee.Value, AoeDamageFactor.Value, BonusArmorOnHeavyArmor.Value, ChanceToRegenerateEnergy.Value);
        }

        public override string GetStatusTooltip() {
            // "0%" formatting multiplies by 100, so a factor of 1.1 shows as 10%. Without heavy
            // armor the factor is 1, which shows 0% plus a translated note; otherwise the second
            // argument is empty.
            float armorFactor = GetArmorFactor();
            return string.Format(base.GetStatusTooltip(), (armorFactor - 1f).ToString("0%"), (armorFactor <= 1f) ? NorseDemigods.Localization.TryTranslate("$attribute_not_wearing_heavy_armor") : string.Empty);
        }

        public override void Update(float dt) {
            if (!Owner.IsDead()) {
                updateTimer -= dt;
                if (updateTimer <= 0f) {
                    // Chance to regenerate energy for Electrifying Body
                    if (ZNetScene.instance != null && Random.Range(0f, 1f) <= ChanceToRegenerateEnergy.Value / 100f) {
                        Demigod.DemigodStatusEffect.AddEnergy(1);
                    }
                    // The visual roll is independent of the energy roll: a 40% chance, skipped
                    // while sitting or crouching.
                    if (!Owner.IsSitting() && !Owner.IsCrouching() && Random.Range(0f, 1f) <= 0.4f) {
                        fxLightning?.Stop();
                        fxLightning = Owner.gameObject.AddComponent<LightningEffect>();
                        // Picks the online or offline prefab depending on ZNetScene.instance, with
                        // a count of 1 and a random value between 0.25 and 0.5.
                        fxLightning.CreateLightningEffects(ZNetScene.instance != null ? Cache.FxLightningWithoutSoundOnline : Cache.FxLightningWithoutSoundOffline, 1, Random.Range(0.25f, 0.5f));
                    }
                    // Adding instead of resetting keeps overshoot, so a frame ending at -0.1
                    // leaves 0.9 seconds until the next roll.
                    updateTimer += 1f;
                }
            }

            base.Update(dt);
        }

        /// <summary>
        /// The area effect needs the equipped weapon to be a club and the hit itself to be credited
        /// to Clubs. With no weapon, the first check stops it.
        /// </summary>
        public override void OnVictimDamage(Character victim, HitData hit) {
            // Hammer AoE
            if (Owner.GetCurrentWeapon() != null
                && Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Clubs
                && hit.m_skill == Skills.SkillType.Clubs) {

                // Transforms the hit into a duplicate with the configurated damage type for the area of effect (lightning)
                HitData aoeHit = hit.Clone();
                // Switching the skill away from Clubs makes the clone fail the Clubs check above
                // if it comes back through this hook, and credits the demigod skill instead.
                aoeHit.m_skill = NorseDemigods.Instance.SkillDemigod;
                // The new DamageTypes replaces all source damage with pure lightning: a 100-damage
                // club hit at the default 35 gives 35 lightning.
                aoeHit.m_damage = new HitData.DamageTypes() { m_lightning = hit.GetTotalDamage() * AoeDamageFactor.Value / 100f };

                // Does area of effect on the attacked character's position to prevent trigger on the player's position when missing at a long distance
                Helper.DoAreaDamage(aoeHit, AoeDamageRange.Value, true, false, false, false, victim);

                // Lightning effect
                Helper.DestroyFx(Object.Instantiate(Resources.FxLightningHit, hit.m_point, Quaternion.identity), false, false);
            }
            
            // Base handling runs for every hit, club or not.
            base.OnVictimDamage(victim, hit);
        }
        
        public override void OnPlayerDeath() {
            fxLightning?.Stop();
            base.OnPlayerDeath();
        }
        
        public override void OnDestroy() {
            fxLightning?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Ignores null attackers and non-enemies. The incoming hit is used only for its direction.
        /// </summary>
        public void OnOwnerHarmed(Character attacker, HitData hit) {
            if (attacker != null && BaseAI.IsEnemy(Owner, attacker)) {
                // A fresh HitData carries no damage of its own, so the reflection deals only the
                // lightning set next.
                HitData reflection = new HitData();
                // At skill level 40 and the default 0.25, the attacker takes 10 lightning damage.
                reflection.m_damage.m_lightning = GetReflectedDamage();
                reflection.m_point = attacker.GetCenterPoint();
                reflection.m_skill = NorseDemigods.Instance.SkillDemigod;
                // Setting the owner as attacker attributes the reflected damage to the player.
                reflection.SetAttacker(Owner);
                attacker.Damage(reflection);
                // Rolled independently of the damage; the default 20 gives a 0.2 chance.
                if (Random.Range(0f, 1f) <= ReflectionStaggerChance.Value / 100f) {
                    // Negating the hit direction pushes the attacker back along the line it struck
                    // from.
                    attacker.Stagger(hit.m_dir * -1);
                }
            }
        }

        public float GetBonusMaxEitr() {
            return BaseEitr.Value;
        }

        public float GetArmorFactor() {
            // Two or more heavy armor pieces earn the bonus: the default 10 gives 1.1, meaning 10%
            // more armor. Fewer pieces give 1.0, meaning no bonus.
            return (Helper.PlayerWearingHeavyArmorCount(Owner) >= 2) ? BonusArmorOnHeavyArmor.Value / 100f + 1f : 1f;
        }

        /// <summary>
        /// Linear in level with no cap here: level 100 at 0.25 gives 25.
        /// </summary>
        public float GetReflectedDamage(float skillLevel) {
            return DamageReflectedPerLevel.Value * skillLevel;
        }

        public float GetReflectedDamage() {
            // Uses the owner's current demigod skill level.
            return GetReflectedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// These return fractions only, without +1: 10 gives 0.1.
        /// </summary>
        public float GetBonusDamageFactorArrows() {
            return BonusLightningDamageArrows.Value / 100f;
        }

        public float GetBonusDamageFactorMeleeWeapons() {
            return BonusLightningDamageMelee.Value / 100f;
        }

        public float GetBonusDamageFactorClubsOneHanded() {
            return BonusLightningDamageClubsH1.Value / 100f;
        }

        public float GetBonusDamageFactorClubsTwoHanded() {
            return BonusLightningDamageClubsH2.Value / 100f;
        }

        public float GetBonusDamageFactorHimminafl() {
            return BonusLightningDamageHimminafl.Value / 100f;
        }

        public float GetSkillClubsExperienceModifier() {
            return SkillClubsXpModifier.Value / 100f;
        }

        /// <summary>
        /// The weapon is read from the player argument but the level check uses Owner. With the
        /// Himminafl equipped and polearms below 50, the default 300 gives 3.0. At level 50, with
        /// another weapon or with none, the result is 1.0.
        /// </summary>
        public float GetSkillHimminaflExperienceModifier(Player player) {
            var item = player.GetCurrentWeapon();
            return item != null && item.m_shared.m_name == "$item_atgeir_himminafl" && Owner.GetSkillLevel(Skills.SkillType.Polearms) < 50f ? SkillHimminaflXpModifier.Value / 100f : 1f;
        }
    }
}
