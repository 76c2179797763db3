/*
 * Implements a blink ability that teleports the owner forward, either to the edge of an enemy
 * humanoid in the look direction or to the farthest valid ground point ahead, and hits nearby
 * enemies with lightning when it lands next to a target. CanExecute does the aiming and stores the
 * destination and any target in instance fields. Execute then reads them through Blink, so
 * CanExecute must succeed just before Execute. Range and damage scale linearly with the demigod
 * skill level. When abilities are infused, a timer in Update opens a short window for one extra
 * blink that skips both base.CanExecute and base.Execute.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityBlink : DemigodAbility
    {
        /// <summary>
        /// Destination chosen by the last successful CanExecute; Blink moves the owner here.
        /// </summary>
        private Vector3 teleportPosition;
        /// <summary>
        /// Enemy found by the box cast in CanExecute; Blink deals damage around it and then resets
        /// it to null.
        /// </summary>
        private Character teleportTarget;

        /// <summary>
        /// Used as the half-height of the box cast that looks for targets, which makes the box 20
        /// units tall, and as the largest height change allowed for a ground spawn point.
        /// </summary>
        private const float MaxTeleportHeightDifference = 10f;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<bool> StaggerEnemies;
        private static ConfigEntry<int> TeleportRangeAtBaseLevel;
        private static ConfigEntry<int> TeleportRangeAtMaxLevel;
        private static ConfigEntry<float> InfusedSecondBlinkDeadline;

        /// <summary>
        /// Seconds since the last paid blink; Update stops counting once the deadline passes.
        /// </summary>
        private float infusionTimer = 0f;
        /// <summary>
        /// True when no free follow-up blink is open. It is set when the timer reaches
        /// InfusedSecondBlinkDeadline or when the free blink is spent, and a paid blink in Execute
        /// clears it. It starts false, so the timer runs from construction.
        /// </summary>
        private bool infusionUsed = false;

        /// <summary>
        /// Binds every setting to the given config section; the value ranges keep, for example,
        /// both teleport ranges between 1 and 50 units.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 5, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 0, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 3, new ConfigDescription("Determines the radius within which nearby enemies will be struck with the area of effect damage.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 10f, new ConfigDescription("Lightning damage on impact at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));
            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 1.9f, new ConfigDescription("Lightning damage on impact per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            StaggerEnemies = config.Bind(category, Configs.GenerateConfigKey("StaggerEnemies"), true, new ConfigDescription("Stagger enemies upon colliding with them.", null, Configs.IsAdminOnlyAndAdvanced));
            TeleportRangeAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("TeleportRangeAtBaseLevel"), 12, new ConfigDescription("Determines how far away the player will teleport at demigod skill level zero.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            TeleportRangeAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("TeleportRangeAtMaxLevel"), 18, new ConfigDescription("Determines how far away the player will teleport at the maximum demigod skill level.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            InfusedSecondBlinkDeadline = config.Bind(category, Configs.GenerateConfigKey("InfusedSecondBlinkDeadline"), 1.5f, new ConfigDescription("Determines how many seconds the player has to teleport for a second time for free. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0.1f, 10f), Configs.SetOrder(-1, true)));
        }

        public AbilityBlink(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        /// <summary>
        /// Cooldown and energy cost take the config values when the ability is built, so later
        /// config changes do not reach these two fields on an existing instance.
        /// </summary>
        public AbilityBlink(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityDashPurple;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            // Fills the base tooltip placeholders with both range limits and with the damage
            // figures scaled by the owner's damage modifier, so the numbers shown match what
            // GetDamage would deal.
            return Helper.SafeFormat(base.GetTooltip(), TeleportRangeAtBaseLevel.Value, TeleportRangeAtMaxLevel.Value, BaseDamage.Value * Helper.GetDamageModifier(Owner), DamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedSecondBlinkDeadline.Value);
        }

        public override string GetStatusTooltip()
        {
            // Shows the range at the owner's current skill level, rounded to a whole number.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetTeleportRange().ToString("0"));
        }

        public override void Update(float dt)
        {
            // Counts time only while a free blink is still open. With the default 1.5 s deadline,
            // the second blink must come within 1.5 s of a paid one.
            if (!infusionUsed)
            {
                infusionTimer += dt;

                if (infusionTimer >= InfusedSecondBlinkDeadline.Value)
                    infusionUsed = true;
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // A free infused blink skips base.CanExecute, so it is allowed even when the normal
            // cooldown or energy check would refuse it.
            bool infusedCastAvailable = Helper.AreAbilitiesInfused(Owner) && !infusionUsed;

            if (!Helper.IsPlayerBusy(Owner, false, true) && !Owner.IsSitting())
            {
                if (infusedCastAvailable || base.CanExecute(showMessage))
                {
                    // Sweeps a 3 by 20 by 3 box along the look direction, starting one unit in
                    // front of the owner's center and running for range minus one units, against
                    // character colliders only. The tall box lets targets above or below the aim
                    // line count.
                    if (Physics.BoxCast(Owner.GetCenterPoint() + Owner.GetLookDir(), new Vector3(1.5f, MaxTeleportHeightDifference, 1.5f), Owner.GetLookDir(), out var hitData, Quaternion.identity, GetTeleportRange() - 1, Cache.LayerMaskCharacters))
                    {
                        GameObject root = Projectile.FindHitObject(hitData.collider);

                        if (root != null)
                        {
                            Character character = root.GetComponent<Character>();

                            // Only enemy humanoids count as targets; a hit on anything else falls
                            // through to the ground search below.
                            if (character != null && character is Humanoid && Helper.AreCharactersEnemies(Owner, character))
                            {
                                // Stops short of the target by its radius, so the owner lands at
                                // its edge and not inside it. A target 10 units away with radius 1
                                // puts the owner 9 units along the line between their positions,
                                // height difference included.
                                teleportPosition = Owner.transform.position + (character.transform.position - Owner.transform.position).normalized * (Vector3.Distance(character.transform.position, Owner.transform.position) - character.GetRadius());
                                teleportTarget = character;
                                return true;
                            }
                        }
                    }

                    // With no target, tries two ground probes along the horizontal look direction:
                    // one starts 3.5 units above the feet and one at head height. A found point is
                    // kept only if a line at head height from the owner to it crosses no
                    // non-terrain environment.
                    List<Vector3> spawnPoints = new List<Vector3>();

                    if (Helper.GetSpawnPoint(Owner.transform.position + new Vector3(0, 3.5f, 0), Owner.GetLookYaw() * Vector3.forward, GetTeleportRange(), Owner.GetRadius(), MaxTeleportHeightDifference, out Vector3 point1, false) && !Physics.Linecast(Owner.transform.position + new Vector3(0, Owner.GetHeight(), 0), point1 + new Vector3(0, Owner.GetHeight(), 0), Cache.LayerMaskEnvNoTerrain))
                        spawnPoints.Add(point1);

                    if (Helper.GetSpawnPoint(Owner.transform.position + new Vector3(0, Owner.GetHeight(), 0), Owner.GetLookYaw() * Vector3.forward, GetTeleportRange(), Owner.GetRadius(), MaxTeleportHeightDifference, out Vector3 point2, false) && !Physics.Linecast(Owner.transform.position + new Vector3(0, Owner.GetHeight(), 0), point2 + new Vector3(0, Owner.GetHeight(), 0), Cache.LayerMaskEnvNoTerrain))
                        spawnPoints.Add(point2);

                    // Picks whichever kept point lies farthest from the owner; if neither probe
                    // succeeded, the cast is refused.
                    if (spawnPoints.Count > 0)
                    {
                        int farthestIndex = 0;

                        for (int x = 1; x < spawnPoints.Count; x++)
                        {
                            if (Vector3.Distance(Owner.transform.position, spawnPoints[x]) > Vector3.Distance(Owner.transform.position, spawnPoints[farthestIndex]))
                                farthestIndex = x;
                        }

                        teleportPosition = spawnPoints[farthestIndex];
                        return true;
                    }
                }
            }

            return false;
        }

        public override void Execute()
        {
            Owner.FaceLookDirection();

            // Decides before moving whether this blink is paid or free. If the normal checks pass,
            // it is a paid blink and reopens the free-blink window by resetting the timer.
            // Otherwise it must be the free infused blink, which closes the window.
            if (base.CanExecute(false))
            {
                infusionUsed = false;
                infusionTimer = 0f;
            }
            else
                infusionUsed = true;

            Blink();

            // Only a paid blink goes through base.Execute, so the free follow-up does not trigger
            // what the base does on a normal cast.
            if (!infusionUsed)
                base.Execute();
        }

        private void Blink()
        {
            Helper.SpawnGameObject(Resources.FxBlink, Owner.transform.position, Quaternion.identity);

            // Teleports on every client through the RPC and also sets the rigidbody position
            // directly, so the local owner moves at once.
            Owner.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-TeleportCharacter", Owner.GetZDOID(), teleportPosition);
            Owner.m_body.position = teleportPosition;

            Helper.SpawnGameObject(Resources.FxBlink, Owner.transform);
            Helper.PlaySoundEffect(Resources.SfxBlink, Owner.transform);

            // The strike effects run only when CanExecute chose an enemy target.
            if (teleportTarget != null)
            {
                HitData hitData = new HitData();
                // Lightning damage from GetDamage, centred on the target and applied within
                // AoeDamageRadius, with stagger when StaggerEnemies is on.
                hitData.m_damage.m_lightning = GetDamage();
                hitData.m_point = teleportTarget.GetCenterPoint();
                hitData.SetAttacker(Owner);

                Helper.DoAreaDamage(hitData, AoeDamageRadius.Value, true, false, true, StaggerEnemies.Value);
                Helper.TriggerAnim(Owner, "unarmed_attack0", 2f);
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxBlinkImpact, Owner.GetComponent<ZSyncAnimation>().GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.RightMiddleProximal).position, Quaternion.identity));
                Helper.SpawnGameObject("fx_shaman_fireball_expl", Owner.GetComponent<ZSyncAnimation>().GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.RightMiddleProximal).position, Quaternion.identity);
                Helper.SpawnGameObject("sfx_sledge_iron_hit", Owner.transform.position, Quaternion.identity);
                Helper.PlaySoundEffect(Resources.SfxTexturedImpact, Owner.transform.position);
                // Shake reach grows with the teleport range; with default ranges at skill 50 it is
                // 25 + 15 = 40.
                GameCamera.instance.AddShake(Owner.transform.position, 25f + GetTeleportRange(), 1.5f);
                Owner.AddNoise(50f);

                // Cleared so the next Blink does not strike it again unless CanExecute picks it
                // anew.
                teleportTarget = null;
            }
        }

        public float GetTeleportRange(float skillLevel)
        {
            // Linear between the two configured ranges over skill 0 to 100. Defaults 12 and 18 at
            // skill 50 give 12 + 6 / 100 * 50 = 15 units. If the max is set below the base, the
            // range falls as skill rises.
            return TeleportRangeAtBaseLevel.Value + ((TeleportRangeAtMaxLevel.Value - TeleportRangeAtBaseLevel.Value) / 100f * skillLevel);
        }

        public float GetTeleportRange()
        {
            // Uses the owner's current demigod skill level.
            return GetTeleportRange(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetDamage(float skillLevel)
        {
            // Grows linearly with skill and is then scaled by the owner's damage modifier;
            // defaults at skill 50 give 10 + 1.9 * 50 = 105 before the modifier.
            return (BaseDamage.Value + (DamagePerLevel.Value * skillLevel)) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
