/*
 * When a victim's death is reported, this attribute may explode the corpse. It rolls a chance,
 * deals blunt and poison area damage that grows with the demigod skill level, plays effects and
 * sounds, makes noise and then starts a cooldown. Update counts the cooldown down each frame and
 * OnVictimDeath checks and resets it, so the two share that field.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeSoulReaper : DemigodAttribute
    {
        private static ConfigEntry<int> MaxRange;
        private static ConfigEntry<int> PassiveCooldown;
        private static ConfigEntry<int> TriggerChance;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;

        /// <summary>
        /// Starts below zero so the first report can trigger. Update only counts down while the
        /// value is positive, so it may end slightly below zero.
        /// </summary>
        private float cooldown = -1f;
        private UnityEngine.Vector3 explosionPoint;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            MaxRange = config.Bind(category, Configs.GenerateConfigKey("MaxRange"), 40, new ConfigDescription("Maximum distance from the victim a player can be in order to trigger the effect.", new AcceptableValueRange<int>(1, 80), Configs.IsAdminOnlyAndAdvanced));
            PassiveCooldown = config.Bind(category, Configs.GenerateConfigKey("PassiveCooldown"), 3, new ConfigDescription("Minimum time interval between corpse explosions.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            TriggerChance = config.Bind(category, Configs.GenerateConfigKey("TriggerChance", "%"), 50, new ConfigDescription("Chance, as a percentage, for the corpse of a killed enemy to explode.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 4, new ConfigDescription("Determines the radius within which nearby enemies will be struck with the area of effect damage.", new AcceptableValueRange<int>(1, 10), Configs.SetOrder(-1, true, true)));
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 2.5f, new ConfigDescription("Damage, per type (blunt, poison), per exploded corpse, at demigod skill level zero.", new AcceptableValueRange<float>(0, 500), Configs.SetOrder(-2, true, true)));
            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 0.35f, new ConfigDescription("Damage, per type (blunt, poison), per exploded corpse, per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.SetOrder(-3, true, true)));
        }

        public AttributeSoulReaper()
        {
        }

        public AttributeSoulReaper(object properties) : base(properties)
        {
        }

        public AttributeSoulReaper(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Doubled because the same damage is dealt twice, once as blunt and once as poison, so
            // with base 2.5 the tooltip shows 5 times the modifier.
            return Helper.SafeFormat(base.GetTooltip(),
                TriggerChance.Value,
                BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2f,
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2f,
                PassiveCooldown.Value
            );
        }

        public override void Update(float dt)
        {
            if (cooldown > 0)
            {
                cooldown -= dt;
            }

            base.Update(dt);
        }

        public override void OnVictimDeath(UnityEngine.Vector3 victimPosition)
        {
            // Unity's float Random.Range includes both ends and can return 0, which would pass a 0
            // ≤ 0 check. The explicit TriggerChance > 0 test keeps a zero chance from ever
            // triggering.
            if (cooldown <= 0
                && UnityEngine.Vector3.Distance(Owner.transform.position, victimPosition) <= MaxRange.Value
                && TriggerChance.Value > 0
                && UnityEngine.Random.Range(0f, 1f) <= TriggerChance.Value / 100f)
            {
                explosionPoint = victimPosition;

                HitData hitData = new HitData();
                hitData.SetAttacker(Owner);
                hitData.m_point = explosionPoint;
                // Each type gets the full GetDamage value. At skill 20 with the defaults, that is
                // 2.5 + 0.35 × 20 = 9.5 blunt and 9.5 poison before the modifier.
                hitData.m_damage.m_blunt = GetDamage();
                hitData.m_damage.m_poison = GetDamage();

                Helper.DoAreaDamage(hitData, AoeDamageRadius.Value, true, false, true);
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxCorpseExplosion, explosionPoint, Quaternion.identity));
                Helper.PlaySoundEffect(Resources.SfxHeavyImpact, explosionPoint);
                Helper.PlaySoundEffect(Resources.SfxBirdsFlapping, explosionPoint);
                Owner.AddNoise(60);
                // Set only after an explosion, so failed rolls and out-of-range deaths do not
                // start the cooldown.
                cooldown = PassiveCooldown.Value;
            }

            base.OnVictimDeath(victimPosition);
        }

        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + (DamagePerLevel.Value * skillLevel)) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            // Uses the owner's current demigod skill level without flooring it, so fractional
            // levels add fractional damage.
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
