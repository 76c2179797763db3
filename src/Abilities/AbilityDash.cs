/*
 * Teleports the player a skill-scaled distance along their view, damages enemies crossed on the
 * way, and spawns themed lightning or nature effects. CanExecute picks and stores the destination
 * and whether it came from a downward look ray, and Execute acts on that stored choice, so
 * CanExecute has to run first. Execute damages along the path before moving the body, then sends
 * teleport and trail RPCs to every peer, where the static RPC_CreateDashEffect draws the trail.
 * Update runs a timer that, once abilities are infused, opens a short window in which a second
 * dash skips the base checks.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using JetBrains.Annotations;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityDash : DemigodAbility
{
    /// <summary>
    /// Caps the height change allowed when searching for a ground destination; it is also the upper
    /// bound of two config ranges below.
    /// </summary>
    private const float MaxTeleportHeightDifference = 10f;

    /// <summary>
    /// Bound by SetupConfigs and shared by every instance; most are read at use time, but the
    /// constructor copies cooldown and energy cost once.
    /// </summary>
    private static ConfigEntry<int> AbilityCooldown = null!;
    private static ConfigEntry<int> AbilityEnergyCost = null!;
    private static ConfigEntry<float> HitEnemiesBaseDamage = null!;
    private static ConfigEntry<float> HitEnemiesDamagePerLevel = null!;
    private static ConfigEntry<int> TeleportRangeAtBaseLevel = null!;
    private static ConfigEntry<int> TeleportRangeAtMaxLevel = null!;
    private static ConfigEntry<float> InfusedSecondDashDeadline = null!;

    public AbilityProperty AbilityProperties;

    /// <summary>
    /// Destination set by the latest successful CanExecute and read by Execute,
    /// DamageEnemiesOnTheWay and Dash.
    /// </summary>
    private Vector3 teleportPosition;
    /// <summary>
    /// True when the destination came from the downward raycast rather than the ground search; Dash
    /// uses it to trigger the Titan Legs landing.
    /// </summary>
    private bool teleportingToLookDirection;
    /// <summary>
    /// Seconds since the last paid dash; infusionUsed closes the free window once this passes the
    /// deadline or a free dash is spent.
    /// </summary>
    private float infusionTimer;
    private bool infusionUsed;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 3, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
        AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
        HitEnemiesBaseDamage = config.Bind(category, Configs.GenerateConfigKey("HitEnemiesBaseDamage"), 10f, new ConfigDescription("Damage at demigod skill level zero caused to enemies on the way.", new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        HitEnemiesDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("HitEnemiesDamagePerLevel"), 1.4f, new ConfigDescription("Damage per demigod skill level caused to enemies on the way.", new AcceptableValueRange<float>(0, MaxTeleportHeightDifference), Configs.IsAdminOnlyAndAdvanced));
        TeleportRangeAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("TeleportRangeAtBaseLevel"), 12, new ConfigDescription("Determines how far away the player will teleport at demigod skill level zero.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
        TeleportRangeAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("TeleportRangeAtMaxLevel"), 18, new ConfigDescription("Determines how far away the player will teleport at the maximum demigod skill level.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
        InfusedSecondDashDeadline = config.Bind(category, Configs.GenerateConfigKey("InfusedSecondDashDeadline"), 1.5f, new ConfigDescription("Determines how many seconds the player has to teleport for a second time for free. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0.1f, MaxTeleportHeightDifference), Configs.SetOrder(-1, true, true)));
    }

    public AbilityDash(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
        AbilityProperties = (AbilityProperty)abilityInfo.Properties;
    }

    /// <summary>
    /// Picks an icon per theme and copies cooldown and energy cost, so later config changes do not
    /// reach an existing instance.
    /// </summary>
    public AbilityDash(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
    {
        AbilityProperties = (AbilityProperty)abilityInfo.Properties;

        switch (AbilityProperties.AbilityTheme)
        {
            case AbilityTheme.LIGHTNING:
                Icon = Resources.IconAbilityDashBlue;
                break;
            case AbilityTheme.NATURE:
                Icon = Resources.IconAbilityDashGreen;
                break;
        }

        Cooldown = AbilityCooldown.Value;
        EnergyCost = AbilityEnergyCost.Value;
    }

    /// <summary>
    /// Arguments in order: range at skill zero, range at max skill, then base and per-level damage
    /// scaled by the owner's damage modifier.
    /// </summary>
    public override string GetTooltip()
    {
        return Helper.SafeFormat(base.GetTooltip(AbilityProperties.AbilityTheme.ToString().ToLowerInvariant()), TeleportRangeAtBaseLevel.Value, TeleportRangeAtMaxLevel.Value, HitEnemiesBaseDamage.Value * Helper.GetDamageModifier(Owner), HitEnemiesDamagePerLevel.Value * Helper.GetDamageModifier(Owner));
    }

    public override string GetInfusedTooltip()
    {
        return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedSecondDashDeadline.Value);
    }

    public override string GetStatusTooltip()
    {
        return Helper.SafeFormat(base.GetStatusTooltip(), GetTeleportRange().ToString("0"));
    }

    /// <summary>
    /// Advances the free-dash window only while it is open; at the deadline (1.5 s by default) it
    /// stays closed until a paid dash in Execute resets it.
    /// </summary>
    public override void Update(float dt)
    {
        if (!infusionUsed)
        {
            infusionTimer += dt;

            if (infusionTimer >= InfusedSecondDashDeadline.Value)
                infusionUsed = true;
        }

        base.Update(dt);
    }

    public override bool CanExecute(bool showMessage = true)
    {
        // A dash is free when abilities are infused and the window opened by the last paid dash is
        // still open; that bypasses base.CanExecute.
        bool isPlayerFree = Helper.AreAbilitiesInfused(Owner) && !infusionUsed;

        if (Helper.IsPlayerBusy(Owner, ignoreFlying: true) || Owner.IsSitting())
            return false;

        if (isPlayerFree || base.CanExecute())
        {
            // Lightning only: when airborne and looking down (look y at or below -0.3), cast along
            // the view up to the range and land on the hit point if it is at least two heights
            // away, e.g. 4 m for a 2 m player.
            if (AbilityProperties.AbilityTheme == AbilityTheme.LIGHTNING && !Owner.IsOnGround() && Owner.GetLookDir().y <= -0.3f && Physics.Raycast(Owner.transform.position, Owner.GetLookDir(), out var hitInfo, GetTeleportRange(), Cache.LayerMaskEnvironment) && hitInfo.distance >= Owner.GetHeight() * 2)
            {
                teleportPosition = hitInfo.point;
                teleportingToLookDirection = true;

                return true;
            }

            // Otherwise search for ground along the horizontal look yaw from two start heights,
            // 3.5 up and head height, keeping each result only if a head-height line to it is not
            // blocked by non-terrain environment.
            var spawnPoints = new List<Vector3>();

            if (Helper.GetSpawnPoint(Owner.transform.position + new Vector3(0, 3.5f, 0), Owner.GetLookYaw() * Vector3.forward, GetTeleportRange(), Owner.GetRadius(), MaxTeleportHeightDifference, out var spawnPoint) && !Physics.Linecast(Owner.transform.position + new Vector3(0, Owner.GetHeight(), 0), spawnPoint + new Vector3(0, Owner.GetHeight(), 0), Cache.LayerMaskEnvNoTerrain))
                spawnPoints.Add(spawnPoint);

            if (Helper.GetSpawnPoint(Owner.transform.position + new Vector3(0, Owner.GetHeight(), 0), Owner.GetLookYaw() * Vector3.forward, GetTeleportRange(), Owner.GetRadius(), MaxTeleportHeightDifference, out spawnPoint) && !Physics.Linecast(Owner.transform.position + new Vector3(0, Owner.GetHeight(), 0), spawnPoint + new Vector3(0, Owner.GetHeight(), 0), Cache.LayerMaskEnvNoTerrain))
                spawnPoints.Add(spawnPoint);

            if (spawnPoints.Count > 0)
            {
                var index = 0;

                // Keeps the candidate farthest from the player; with a single candidate the loop
                // does not run and index 0 is used.
                for (var i = 1; i < spawnPoints.Count; i++)
                {
                    var diff1 = Vector3.Distance(Owner.transform.position, spawnPoints[i]);
                    var diff2 = Vector3.Distance(Owner.transform.position, spawnPoints[index]);

                    if (diff1 > diff2)
                        index = i;
                }

                teleportPosition = spawnPoints[index];
                teleportingToLookDirection = false;

                return true;
            }
        }

        return false;
    }

    public override void Execute()
    {
        Owner.FaceLookDirection();

        // Passing the base checks marks a paid dash and restarts the free window from zero;
        // otherwise this is the free dash CanExecute allowed, so the window closes.
        if (base.CanExecute(false))
        {
            infusionUsed = false;
            infusionTimer = 0;
        }
        else
            infusionUsed = true;

        // Damage runs before Dash because the capsule starts at the owner's current center point;
        // after the move it would start at the destination.
        DamageEnemiesOnTheWay();
        Dash();

        // Only a paid dash reaches base.Execute.
        if (!infusionUsed)
            base.Execute();
    }

    private void Dash()
    {
        var startPoint = Owner.transform.position;

        // The RPC tells every peer to teleport this character, while the local rigidbody is moved
        // at once.
        Owner.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-TeleportCharacter", Owner.GetZDOID(), teleportPosition);
        Owner.m_body.position = teleportPosition;

        // The Titan Legs landing and camera shake happen only for the downward look-ray dash.
        if (Helper.TryGetDemigodAttribute<AttributeTitanLegs>(Owner, out var attributeTitanLegs) && teleportingToLookDirection)
        {
            attributeTitanLegs.OnLanded(1f);

            GameCamera.instance.AddShake(Owner.transform.position, 25f, 2.5f, false);
        }

        // Sent through the local player's view with the theme as an int, which
        // RPC_CreateDashEffect casts back.
        Player.m_localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-CreateDashEffect", (int)AbilityProperties.AbilityTheme, startPoint, teleportPosition);

        switch (AbilityProperties.AbilityTheme)
        {
            case AbilityTheme.LIGHTNING:
                for (var i = 0; i < 4; i++)
                    Owner.gameObject.AddComponent<LightningEffect>().CreateLightningEffects(Cache.FxLightningWithoutSoundOnline, 2, UnityEngine.Random.Range(0.25f, 0.35f));

                Helper.PlaySoundEffect(Resources.SfxDash1, Owner.transform);

                break;
            case AbilityTheme.NATURE:
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxPoisonCapsulle, teleportPosition + Vector3.up * Owner.GetHeight() / 2, Quaternion.identity));

                Helper.PlaySoundEffect(Resources.SfxDash2, Owner.transform);

                break;
        }
    }

    /// <summary>
    /// Hits each enemy inside a radius-1 capsule from the owner's center to the destination,
    /// reusing one HitData whose damage type, lightning or poison, depends on the theme.
    /// </summary>
    private void DamageEnemiesOnTheWay()
    {
        var hit = new HitData();

        switch (AbilityProperties.AbilityTheme)
        {
            case AbilityTheme.LIGHTNING:
                hit.m_damage.m_lightning = GetDamage();
                break;
            case AbilityTheme.NATURE:
                hit.m_damage.m_poison = GetDamage();
                break;
        }

        hit.m_hitType = HitData.HitType.PlayerHit;
        hit.SetAttacker(Owner);

        var totalDamage = 0f;
        var affectedGameObjects = new HashSet<GameObject>();

        foreach (var collider in Physics.OverlapCapsule(Owner.GetCenterPoint(), teleportPosition, 1f, Cache.LayerMaskCharacters))
        {
            // Several colliders can resolve to one object, so the set makes each character take
            // damage once per dash.
            var gameObject = Projectile.FindHitObject(collider);

            if (gameObject != null && !affectedGameObjects.Contains(gameObject))
            {
                var character = gameObject.GetComponent<Character>();

                if (character != null && Helper.AreCharactersEnemies(Owner, character))
                {
                    hit.m_point = collider.transform.position;
                    hit.m_dir = (hit.m_point - Owner.GetCenterPoint()).normalized;

                    character.Damage(hit);

                    // Total is read from the hit after Character.Damage and only feeds skill
                    // experience.
                    totalDamage += hit.GetTotalDamage();

                    affectedGameObjects.Add(gameObject);
                }
            }
        }

        // Experience is granted only if something was hit and the owner's demigod is DemigodThor:
        // total damage times its experience per damage point.
        if (totalDamage > 0 && Helper.TryGetDemigod<DemigodThor>(Owner, out var demigod))
            demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * demigod.GetSkillDemigodExperiencePerAbilityDamagePoint());
    }

    /// <summary>
    /// With defaults at skill 50: 10 + 1.4 × 50 = 80, then times the owner's damage modifier.
    /// </summary>
    public float GetDamage(float skillLevel)
    {
        return (HitEnemiesBaseDamage.Value + HitEnemiesDamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
    }

    public float GetDamage()
    {
        return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    /// <summary>
    /// Linear from base range at skill 0 to max range at skill 100; the float cast matters because
    /// integer 6 / 100 would be 0. Defaults at skill 50: 12 + 0.06 × 50 = 15.
    /// </summary>
    public float GetTeleportRange(float skillLevel)
    {
        return TeleportRangeAtBaseLevel.Value + (TeleportRangeAtMaxLevel.Value - (float)TeleportRangeAtBaseLevel.Value) / 100 * skillLevel;
    }

    public float GetTeleportRange()
    {
        return GetTeleportRange(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    /// <summary>
    /// Runs on each receiving peer: spawns the theme's trail at startPoint and starts a
    /// DashTeleporter toward endPoint; an unknown theme spawns nothing, and the null-conditional
    /// skips the component.
    /// </summary>
    [UsedImplicitly]
    public static void RPC_CreateDashEffect(long sender, int abilityTheme, Vector3 startPoint, Vector3 endPoint)
    {
        GameObject gameObject = null;

        switch ((AbilityTheme)abilityTheme)
        {
            case AbilityTheme.LIGHTNING:
                gameObject = Helper.SpawnGameObject(Resources.FxDashTrailBlueOffline, startPoint, Quaternion.identity);
                break;
            case AbilityTheme.NATURE:
                gameObject = Helper.SpawnGameObject(Resources.FxDashTrailGreenOffline, startPoint, Quaternion.identity);
                break;
        }
        gameObject?.AddComponent<DashTeleporter>().StartDashEffect(endPoint);
    }

    /// <summary>
    /// Cast from AbilityParametersStruct.Properties; the theme chooses icon, damage type, effects
    /// and whether the look-ray dash is possible.
    /// </summary>
    public class AbilityProperty
    {
        public AbilityTheme AbilityTheme;
    }

    public enum AbilityTheme
    {
        LIGHTNING,
        NATURE
    }
}
