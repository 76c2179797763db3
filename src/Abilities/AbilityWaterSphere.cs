/*
 * Fires a volley of water spheres that gather above the player and then launch one after another
 * at the nearest visible enemy, each dealing area damage where it lands. Execute fixes the shared
 * SpawnPosition and creates the spheres, and the ability's Update drives each sphere's own Update.
 * Each sphere removes itself from WaterSphereList when it hits or finds no target, and CanExecute
 * refuses a new cast while any sphere is still in the list. Stop destroys any remaining spheres.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace NorseDemigods.Abilities
{
    [UsedImplicitly]
    public class AbilityWaterSphere : DemigodAbility
    {

        /// <summary>
        /// Sphere travel speed in units per second. Example: a target 14 units from SpawnPosition
        /// is reached in 14 / 70 = 0.2 s.
        /// </summary>
        public const float Speed = 70.0f;
        public const float SpawnHeight = 3f;
        public const float WarmUpTime = 1.5f;
        public const float PauseBetweenLaunches = 0.5f;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage, DamagePerLevel;
        private static ConfigEntry<int> SphereCount;
        private static ConfigEntry<int> TargetMaxRange;

        private static ConfigEntry<int> InfusedSphereCount;

        public readonly List<WaterSphere> WaterSphereList = new List<WaterSphere>();
        /// <summary>
        /// Set once per cast, SpawnHeight above the player's feet; every sphere starts here, and
        /// FindTarget measures range and line of sight from this point.
        /// </summary>
        public Vector3 SpawnPosition;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 10,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600),
                    Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 1,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20),
                    Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 3,
                new ConfigDescription("Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.", new AcceptableValueRange<int>(1, 10),
                    Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 5f,
                new ConfigDescription("Damage at demigod skill level zero.", new AcceptableValueRange<float>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 0.7f,
                new ConfigDescription("Damage per demigod skill level.", new AcceptableValueRange<float>(0, 10),
                    Configs.IsAdminOnlyAndAdvanced));

            SphereCount = config.Bind(category, Configs.GenerateConfigKey("SphereCount"), 4,
                new ConfigDescription("Number of water spheres that will be spawned.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            TargetMaxRange = config.Bind(category, Configs.GenerateConfigKey("TargetMaxRange"), 15,
                new ConfigDescription("Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                    new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));

            InfusedSphereCount = config.Bind(category, Configs.GenerateConfigKey("InfusedSphereCount"), 6,
                new ConfigDescription("Number of water spheres that will be spawned. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10), Configs.SetOrder(-1, true, true)));
        }

        public AbilityWaterSphere(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityWaterSphere(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {

            Icon = Resources.IconWaterSphere;

            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;

        }

        /// <summary>
        /// Fills the base tooltip's placeholders with the sphere count and the base and per-level
        /// damage, both scaled by the owner's damage modifier.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), SphereCount.Value, BaseDamage.Value * Helper.GetDamageModifier(Owner), DamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedSphereCount.Value);
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
        }

        public override void Update(float dt)
        {
            // Iterates backwards because a sphere's Update can call Destroy, which removes it from
            // WaterSphereList during the loop.
            for (int i = WaterSphereList.Count - 1; i >= 0; i--)
            {
                WaterSphereList[i].Update(dt);
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {

            if (Helper.IsPlayerBusy(Owner)) return false;
            // Blocks recasting until every sphere from the previous cast has either hit or been
            // destroyed.
            if (WaterSphereList.Count > 0) return false;

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {

            SpawnPosition = Owner.transform.position + Vector3.up * SpawnHeight;

            // The sphere count depends on infusion, so 4 spheres by default, or 6 once infused.
            for (int i = 0; i < (Helper.AreAbilitiesInfused(Owner) ? InfusedSphereCount.Value : SphereCount.Value); i++)
            {

                WaterSphere waterSphere = new WaterSphere(this, i);
                WaterSphereList.Add(waterSphere);
            }

            SpawnWaterImpact(SpawnPosition);

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {

            for (int i = WaterSphereList.Count - 1; i >= 0; i--)
            {
                WaterSphereList[i].Destroy();
            }

            base.Stop(keyUp);
        }

        /// <summary>
        /// Keeps only the owner's enemies that have no environment geometry between SpawnPosition
        /// and their center point, then returns the closest one, or null if none remain. Several
        /// spheres can pick the same target.
        /// </summary>
        public Character FindTarget()
        {
            List<Character> characterList = new List<Character>();

            Character.GetCharactersInRange(SpawnPosition, TargetMaxRange.Value, characterList);

            for (int i = characterList.Count - 1; i >= 0; i--)
            {

                if (!Helper.AreCharactersEnemies(Owner, characterList[i]) || Physics.Raycast(SpawnPosition, (characterList[i].GetCenterPoint() - SpawnPosition).normalized, out _,
                        Vector3.Distance(characterList[i].GetCenterPoint(), SpawnPosition), Cache.LayerMaskEnvironment))
                {

                    characterList.RemoveAt(i);

                }

            }

            if (characterList.Count > 0)
            {

                characterList = characterList.OrderBy(x => Vector3.Distance(x.GetCenterPoint(), SpawnPosition)).ToList();

                return characterList[0];

            }

            return null;
        }

        public void SpawnWaterImpact(Vector3 spawnPoint)
        {

            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxWaterImpact, spawnPoint, Quaternion.identity));

            Helper.PlaySoundEffect(Resources.SfxWaterSplash, spawnPoint);

        }

        /// <summary>
        /// Linear in skill level. Example: with base 5 and 0.7 per level, skill 50 gives (5 + 35) ×
        /// modifier = 40 × modifier.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }


        /// <summary>
        /// One projectile in the volley. It waits for its staggered launch time, locks onto a
        /// target point once, moves in a straight line to that point, then deals damage and
        /// destroys itself.
        /// </summary>
        public class WaterSphere
        {

            public AbilityWaterSphere Ability;
            public Character TargetCharacter;

            private GameObject fxWaterSphere;
            /// <summary>
            /// Nullable, so it is captured only on the first launch frame; the sphere flies to
            /// where the target's center was then and does not follow the target afterwards.
            /// </summary>
            private Vector3? targetPoint;
            private float lifeTime;
            private float travelTime;
            private float standByTime;

            public WaterSphere(AbilityWaterSphere ability, int index)
            {

                Ability = ability;

                // Staggers the launches. Example: index 0 waits 1.5 s and index 3 waits 1.5 + 3 ×
                // 0.5 = 3.0 s.
                standByTime = WarmUpTime + PauseBetweenLaunches * index;

                fxWaterSphere = Helper.SpawnGameObject(Resources.FxWaterSphere, Ability.SpawnPosition, Quaternion.identity);

            }

            public void Update(float dt)
            {

                lifeTime += dt;

                if (lifeTime > standByTime)
                {

                    // Targets are chosen at launch time, not at cast time. A sphere that finds no
                    // enemy is removed without dealing damage.
                    if (TargetCharacter == null)
                    {

                        TargetCharacter = Ability.FindTarget();

                        if (TargetCharacter == null)
                        {

                            Destroy();
                            return;
                        }
                    }

                    if (targetPoint == null)
                    {
                        targetPoint = TargetCharacter.GetCenterPoint();
                    }

                    // A zero travel time means it has not been computed yet. If the target point
                    // coincides with SpawnPosition, it stays 0 and the hit condition below is met
                    // at once, so the Lerp division is never reached.
                    if (travelTime == 0f)
                    {
                        travelTime = Vector3.Distance(targetPoint.Value, Ability.SpawnPosition) / Speed;
                    }

                    if (lifeTime >= travelTime + standByTime)
                    {

                        DoAoeDamage();

                        Destroy(true);

                    }
                    else
                    {
                        // The interpolation fraction runs from 0 at launch to 1 on arrival.
                        // Example: with a 0.2 s flight, 0.1 s after launch the sphere is halfway.
                        fxWaterSphere.transform.position = Vector3.Lerp(Ability.SpawnPosition, targetPoint.Value,
                            (lifeTime - standByTime) / travelTime);
                    }

                }

            }

            /// <summary>
            /// Deals blunt damage equal to the ability's current damage, centred on the locked
            /// target point and directed from SpawnPosition towards it, within AoeDamageRadius;
            /// TargetCharacter is also passed to the area-damage helper.
            /// </summary>
            public void DoAoeDamage()
            {

                HitData hitData = new HitData();
                hitData.SetAttacker(Ability.Owner);
                hitData.m_point = targetPoint.Value;
                hitData.m_dir = (targetPoint.Value - Ability.SpawnPosition).normalized;
                hitData.m_damage.m_blunt = Ability.GetDamage();

                Helper.DoAreaDamage(hitData, AoeDamageRadius.Value, true, false, true, false, null, TargetCharacter);

            }

            /// <summary>
            /// Always plays the water impact effect at the sphere's current position; the extra
            /// impact sound plays only for a hit. Removing itself from WaterSphereList is what lets
            /// CanExecute allow the next cast.
            /// </summary>
            public void Destroy(bool impact = false)
            {

                Ability.SpawnWaterImpact(fxWaterSphere.gameObject.transform.position);

                if (impact)
                {
                    Helper.PlaySoundEffect(Resources.SfxImpact1, fxWaterSphere.gameObject.transform.position);
                }

                Helper.DestroyGameObject(fxWaterSphere);

                Ability.WaterSphereList.Remove(this);

            }

        }

    }
}
