/*
 * Teleports the owner forward along the look direction. CanExecute does the target search: after
 * the busy and base checks it probes for a landing spot from two heights and keeps those with a
 * clear line at head height. It stores the farthest one in teleportPosition and only then reports
 * success. Execute uses that stored point: it spawns effects at the origin, broadcasts a teleport
 * RPC to all peers, moves the owner's rigidbody and spawns effects again. The search distance
 * grows linearly with demigod skill between two configured ranges.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityWarp : DemigodAbility
    {
        // CONST: constants
        private const float MaxTeleportHeightDifference = 10f;


        // CONFIG: ability
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> TeleportRangeAtBaseLevel;
        private static ConfigEntry<int> TeleportRangeAtMaxLevel;
        /// <summary>
        /// Replaces Cooldown once abilities are infused; see CanExecute.
        /// </summary>
        private static ConfigEntry<int> InfusedAbilityCooldown;

        // VARIABLE: temporary variables
        private Vector3 teleportPosition;

        // CONFIG: setup
        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Cooldown and energy cost are copied into an instance when it is constructed. The
            // ranges and the infused cooldown are read on each use.
            AbilityCooldown = config.Bind(category,
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"),
                10,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600),
                Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, 
                Configs.GenerateConfigKey("AbilityEnergyCost"),
                0,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20),
                Configs.IsAdminOnlyAndAdvanced));

            // GetTeleportRange interpolates between the two ranges by skill level. If the
            // max-level value is set below the base value, range shrinks as skill rises.
            TeleportRangeAtBaseLevel = config.Bind(category, 
                Configs.GenerateConfigKey("TeleportRangeAtBaseLevel"),
                12,
                new ConfigDescription("Determines how far away the player will teleport at demigod skill level zero.",
                new AcceptableValueRange<int>(1, 50),
                Configs.IsAdminOnlyAndAdvanced));

            TeleportRangeAtMaxLevel = config.Bind(category,
                Configs.GenerateConfigKey("TeleportRangeAtMaxLevel"),
                18,
                new ConfigDescription("Determines how far away the player will teleport at the maximum demigod skill level.",
                new AcceptableValueRange<int>(1, 50),
                Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityCooldown = config.Bind(category,
                Configs.GenerateConfigKey("InfusedAbilityCooldown","seconds"),
                5,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 600),
                Configs.SetOrder(-1, true, true)));
        }

        // CONSTRUCTORS
        public AbilityWarp(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }
        public AbilityWarp(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilityWarp;
            
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
        }

        // TOOLTIP: base tooltip + teleport range at base and max level
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), TeleportRangeAtBaseLevel.Value, TeleportRangeAtMaxLevel.Value);
        }
        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value);
        }

        public override string GetStatusTooltip()
        {
            // Shows the current skill-based range rounded to a whole number.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetTeleportRange().ToString("0"));
        }

        // ABILITY: functions
        public override bool CanExecute(bool showMessage = true)
        {
            // Whenever abilities are infused and Cooldown differs, it is switched to the infused
            // value. This happens before any other check, on every call.
            if (this.Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
            {
                this.Cooldown = InfusedAbilityCooldown.Value;
            }

            if (!Helper.IsPlayerBusy(Owner, false, true, false) && !Owner.IsSitting())
            {
                if (base.CanExecute(showMessage))
                {
                    // Holds up to two candidates: one probed from 3.5 above the feet and one from
                    // head height, both along the horizontal look direction.
                    List<Vector3> spawnPoints = new List<Vector3>();


                    Vector3 spawnPoint;
                    // A candidate counts only if GetSpawnPoint finds a point within range and
                    // within the allowed height difference. A line at head height from the owner
                    // to that point must also hit nothing in the non-terrain environment mask.
                    if (Helper.GetSpawnPoint(Owner.transform.position + new Vector3(0f, 3.5f, 0f), Owner.GetLookYaw() * Vector3.forward, GetTeleportRange(), Owner.GetRadius(), MaxTeleportHeightDifference, out spawnPoint, false) && 
                        !Physics.Linecast(Owner.transform.position + new Vector3(0f, Owner.GetHeight(), 0f), spawnPoint + new Vector3(0f, Owner.GetHeight(), 0f), Cache.LayerMaskEnvNoTerrain))
                    {
                        spawnPoints.Add(spawnPoint);
                    }

                    if (Helper.GetSpawnPoint(Owner.transform.position + new Vector3(0f, Owner.GetHeight(), 0f), Owner.GetLookYaw() * Vector3.forward, GetTeleportRange(), Owner.GetRadius(), MaxTeleportHeightDifference, out spawnPoint, false) &&
                        !Physics.Linecast(Owner.transform.position + new Vector3(0f, Owner.GetHeight(), 0f), spawnPoint + new Vector3(0f, Owner.GetHeight(), 0f), Cache.LayerMaskEnvNoTerrain))
                    {
                        spawnPoints.Add(spawnPoint);
                    }

                    // If both probes fail, the ability cannot run, even when the base checks
                    // passed.
                    if (spawnPoints.Count > 0)
                    {
                        int farthestIndex = 0;
                        // Keeps the candidate farthest from the owner; on a tie the first probe,
                        // from the lower height, is kept.
                        for (int i = 1; i < spawnPoints.Count; i++)
                        {
                            if (Vector3.Distance(Owner.transform.position, spawnPoints[i]) > Vector3.Distance(Owner.transform.position, spawnPoints[farthestIndex]))
                            {
                                farthestIndex = i;
                            }
                        }
                        // Execute reads this field, so a successful CanExecute has to come right
                        // before each Execute.
                        teleportPosition = spawnPoints[farthestIndex];
                        return true;
                    }
                }
            }
            return false;
        }
        // EXECUTE: particles, zdo & rpc, modify position, end fx
        public override void Execute()
        {
            // Turns the owner to the look direction before departing.
            Owner.FaceLookDirection();

            Helper.SpawnGameObject(Resources.FxBloodExplosion, Owner.GetCenterPoint(), Quaternion.identity);
            Helper.SpawnGameObject(Resources.FxBloodBlast, Owner.transform.position, Quaternion.identity);

            // Every peer is told to move this character, identified by its ZDO id. The local
            // rigidbody is also moved directly on the next line.
            Owner.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-TeleportCharacter", Owner.GetZDOID(), teleportPosition);

            Owner.m_body.position = teleportPosition;

            Helper.SpawnGameObject(Resources.FxBloodExplosion, Owner.GetCenterPoint(), Quaternion.identity);
            Helper.SpawnGameObject(Resources.FxBloodBlast, Owner.transform.position, Quaternion.identity);
            Helper.PlaySoundEffect(Resources.SfxImpact2, Owner.transform.position);
            Helper.PlaySoundEffect(Resources.SfxBlood1, Owner.transform.position);
            
            base.Execute();
        }

        public float GetTeleportRange(float skillLevel)
        {
            // Linear over skill 0 to 100. With the defaults 12 and 18, level 50 gives 12 + 6 / 100
            // × 50 = 15.
            return (float)TeleportRangeAtBaseLevel.Value + ((float)TeleportRangeAtMaxLevel.Value - (float)TeleportRangeAtBaseLevel.Value) / 100f * skillLevel;
        }
        public float GetTeleportRange()
        {
            // Uses the owner's demigod skill level.
            return GetTeleportRange(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

    }
}
