/*
 * Casts a ground-only blast that deals blunt damage to nearby enemies, pushes them and staggers
 * them. Execute records every character it hit and starts a one-second countdown. When the
 * countdown expires, Update clears the alert state and targets of those that are still alive and
 * run by MonsterAI. Cooldown, energy cost, range, damage and push come from static config entries
 * that every instance shares.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityTarBomb : DemigodAbility
{
    private const float ResetEnemiesTargetsDelay = 1.0f;

    private static ConfigEntry<int> AbilityCooldown;
    private static ConfigEntry<int> AbilityEnergyCost;
    private static ConfigEntry<int> AoeDamageRange;
    private static ConfigEntry<float> BaseDamage;
    private static ConfigEntry<float> BaseDamagePerLevel;
    private static ConfigEntry<int> PushForce;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", unit: "seconds"), 15,
            new ConfigDescription(
                "Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(5, 30), Configs.IsAdminOnly));

        AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 1,
            new ConfigDescription(
                "Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(1, 3), Configs.IsAdminOnly));

        AoeDamageRange = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRange"), 4,
            new ConfigDescription(
                "Determines the range by which nearby enemies will be struck with the area of effect damage.",
                new AcceptableValueRange<int>(3, 5), Configs.IsAdminOnly));

        BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 10f,
            new ConfigDescription(
                "Blunt damage at demigod's zero skill level.",
                new AcceptableValueRange<float>(2f, 20f), Configs.IsAdminOnly));

        BaseDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("BaseDamagePerLevel"), 1.4f,
            new ConfigDescription(
                "Additional blunt damage per demigod's skill level.",
                new AcceptableValueRange<float>(0.4f, 4f), Configs.IsAdminOnly));

        PushForce = config.Bind(category, Configs.GenerateConfigKey("PushForce"), 200,
            new ConfigDescription(
                "Determines the push force that will be applied by affected enemies.",
                new AcceptableValueRange<int>(100, 300), Configs.IsAdminOnly));
    }

    private readonly List<Character> recentlyDamagedEnemies = new();
    /// <summary>
    /// A value of -1 means idle; Update counts down only while the value is positive, so the target
    /// reset runs once per cast.
    /// </summary>
    private float resetEnemiesTargetsTimer = -1f;

    public AbilityTarBomb(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
    }

    public AbilityTarBomb(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod,
        abilityInfo)
    {
        // The ability icon is taken from the TrophyGrowth item prefab.
        Icon = ZNetScene.instance.GetPrefab("TrophyGrowth").GetComponent<ItemDrop>().m_itemData.GetIcon().texture;
        Cooldown = AbilityCooldown.Value;
        EnergyCost = AbilityEnergyCost.Value;
    }

    public override string GetTooltip()
    {
        return string.Format(base.GetTooltip(),
            BaseDamage.Value.ToString("0.0"),
            BaseDamagePerLevel.Value.ToString("0.0"));
    }

    public override string GetStatusTooltip()
    {
        return string.Format(base.GetStatusTooltip(), GetDamage().ToString("0"));
    }

    public override void Update(float dt)
    {
        // When the countdown reaches zero it stops, because Update skips values that are not
        // positive, until Execute sets it again.
        if (resetEnemiesTargetsTimer > 0f)
        {
            resetEnemiesTargetsTimer -= dt;
            if (resetEnemiesTargetsTimer <= 0f)
            {
                foreach (Character enemy in recentlyDamagedEnemies)
                {
                    // The Unity bool check also skips enemies whose objects were destroyed during
                    // the delay.
                    if (enemy && !enemy.IsDead())
                    {
                        MonsterAI baseAI = enemy.GetBaseAI() != null && enemy.GetBaseAI() is MonsterAI
                            ? enemy.GetBaseAI() as MonsterAI
                            : null;

                        if (baseAI)
                        {
                            // Drops alert and every stored target, zeroes the time since the last
                            // attack and sets the AI's target update timer to 5 seconds.
                            baseAI.SetAlerted(false);
                            baseAI.SetTargetInfo(ZDOID.None);
                            baseAI.m_targetCreature = null;
                            baseAI.m_targetStatic = null;
                            baseAI.m_timeSinceAttacking = 0f;
                            baseAI.m_updateTargetTimer = 5f;
                        }
                    }
                }
            }
        }

        base.Update(dt);
    }

    public override bool CanExecute(bool showMessage = true)
    {
        if (!Owner.IsOnGround()) return false;

        return base.CanExecute(showMessage);
    }

    public override void Execute()
    {
        HitData hitData = new HitData();
        hitData.m_damage.m_blunt = hitData.m_damage.m_blunt = GetDamage();
        hitData.m_skill = NorseDemigods.Instance.SkillDemigod;
        hitData.m_point = Owner.transform.position;
        hitData.m_pushForce = PushForce.Value;
        hitData.SetAttacker(Owner);
        // A new cast replaces the previous list and restarts the countdown, so only the latest
        // victims get reset.
        recentlyDamagedEnemies.Clear();
        List<Character> nearbyCharacters = new List<Character>();
        // Damage is centred on the owner's feet, and range comes from config (3–5).
        Character.GetCharactersInRange(hitData.m_point, AoeDamageRange.Value, nearbyCharacters);
        foreach (var character in nearbyCharacters)
        {
            if (BaseAI.IsEnemy(Owner, character))
            {
                // The single HitData object is reused, so the direction is rewritten per target,
                // pointing from the owner to that target's centre before it is damaged and
                // staggered.
                hitData.m_dir = (character.GetCenterPoint() - hitData.m_point).normalized;
                character.Damage(hitData);
                character.Stagger(hitData.m_dir);
                recentlyDamagedEnemies.Add(character);
            }
        }

        resetEnemiesTargetsTimer = ResetEnemiesTargetsDelay;
        // The tar hit effect is spawned twice at the owner's position.
        for (int i = 0; i < 2; i++)
        {
            Object.Instantiate(ZNetScene.instance.GetPrefab("fx_blobtar_tarball_hit"), Owner.transform.position,
                Quaternion.identity);
        }

        base.Execute();
    }

    /// <summary>
    /// The skill level is scaled linearly. For example, with base 10, 1.4 per level and skill 20,
    /// the damage is 10 + 28 = 38 blunt.
    /// </summary>
    public float GetDamage(float skillLevel) => BaseDamage.Value + BaseDamagePerLevel.Value * skillLevel;

    public float GetDamage() => GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
}
