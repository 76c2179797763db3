/*
 * Defines a demigod ability that casts an instant lightning beam from the owner's right hand
 * toward the camera's aim and deals area lightning damage where the beam stops. StartAttack does
 * the work: it finds the aim point, sphere-casts separately against environment and characters,
 * and ends the beam at the nearer hit. When abilities are infused, it may also chain a second beam
 * to the nearest eligible enemy. Beam visuals go out through an RPC to every peer, whose handler
 * RPC_CreateLightningBeamEffects spawns the bolts locally. The weapon data carries no damage of
 * its own; damage, energy regeneration and skill gain all come from StartAttack's area damage.
 */
using BepInEx.Configuration;
using DigitalRuby.LightningBolt;
using HarmonyLib;
using Jotunn.Managers;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityLightningStrike : DemigodAbility
{
    /// <summary>
    /// The environment cast uses a thinner sphere than the character cast, so characters are easier
    /// to hit than level geometry is to clip.
    /// </summary>
    private const float BeamRadiusWorld = 0.2f;
    private const float BeamRadiusCharacters = 0.5f;
    /// <summary>
    /// Lifetime in seconds of each spawned bolt and of the owner's lightning effect.
    /// </summary>
    private const float FxDuration = 0.4f;

    private static ConfigEntry<int> AbilityEitrCost;
    private static ConfigEntry<int> AoeExplosionDamageRange;
    private static ConfigEntry<float> BaseDamage;
    private static ConfigEntry<float> DamagePerLevel;
    private static ConfigEntry<int> EnergyRegenerationChance;
    private static ConfigEntry<int> LightningStrikeRange;
    private static ConfigEntry<int> InfusedAbilityEitrCostReduction;
    private static ConfigEntry<int> InfusedLightningStrikeChance;
    private static ConfigEntry<int> InfusedLightningStrikeRange;

    /// <summary>
    /// Built per owner from the SwordBronze prefab's secondary attack, then turned into a
    /// projectile attack that costs no stamina.
    /// </summary>
    private Attack attack;

    private new static void SetupConfigs(ConfigFile config, string category)
    {
        AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEitrCost"), 40,
            new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 200),
                Configs.IsAdminOnlyAndAdvanced));
        AoeExplosionDamageRange = config.Bind(category, Configs.GenerateConfigKey("AoeExplosionDamageRange"), 3,
            new ConfigDescription("Determines the range within which nearby enemies will be struck with the area of effect damage.",
                new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 10f,
            new ConfigDescription("Damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f),
                Configs.IsAdminOnlyAndAdvanced));
        DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 1.4f,
            new ConfigDescription("Damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f),
                Configs.IsAdminOnlyAndAdvanced));
        EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 70,
            new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point when casting the ability.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        LightningStrikeRange = config.Bind(category, Configs.GenerateConfigKey("LightningStrikeRange"), 80,
            new ConfigDescription("Determines how far away the lightning beam can travel.", new AcceptableValueRange<int>(1, 100),
                Configs.IsAdminOnlyAndAdvanced));
        InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 10,
            new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 200), Configs.SetOrder(-1, true, true)));
        InfusedLightningStrikeChance = config.Bind(category, Configs.GenerateConfigKey("InfusedLightningStrikeChance", "%"), 70,
            new ConfigDescription("Determines the chance, as a percentage, that a potential second (chained) lightning beam will be triggered if possible. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 100), Configs.SetOrder(-2, true, true)));
        InfusedLightningStrikeRange = config.Bind(category, Configs.GenerateConfigKey("InfusedLightningStrikeRange"), 15,
            new ConfigDescription("Determines how far away a potential second (chained) lightning beam can travel from the first hit target. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(1, 50), Configs.SetOrder(-3, true, true)));
    }

    public AbilityLightningStrike(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
    }

    public AbilityLightningStrike(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
    {
        attack = ZNetScene.instance.GetPrefab("SwordBronze").GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack.Clone();
        attack.m_attackType = Attack.AttackType.Projectile;
        attack.m_attackStamina = 0f;
        // Eitr is set here and again in ModifyWeaponSharedData, so the cost follows later changes
        // in infusion.
        attack.m_attackEitr = GetAbilityEitrCost();
    }

    public override string GetTooltip()
    {
        // Values are not doubled because the beam deals lightning damage only.
        return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(Owner), DamagePerLevel.Value * Helper.GetDamageModifier(Owner), EnergyRegenerationChance.Value);
    }

    public override string GetInfusedTooltip()
    {
        return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value, InfusedLightningStrikeChance.Value);
    }

    public override string GetStatusTooltip()
    {
        return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
    }

    public override bool CanExecute(bool showMessage = true)
    {
        // Refused whenever Helper.IsPlayerBusy reports the owner busy with all three flags set;
        // only otherwise do the base checks run.
        return Helper.IsPlayerBusy(Owner, true, true, true)
            ? false
            : base.CanExecute(showMessage);
    }

    public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
    {
        modifiedData.m_attack = attack;
        modifiedData.m_secondaryAttack = attack;
        // An empty damage set keeps the weapon itself from dealing damage; StartAttack applies the
        // lightning damage instead.
        modifiedData.m_damages = new HitData.DamageTypes();
        attack.m_attackEitr = GetAbilityEitrCost();
    }

    public void StartAttack(Attack attack)
    {
        Owner.FaceLookDirection();

        Vector3 targetPoint;
        // The aim point is whatever the camera's forward ray hits on any layer at any distance;
        // with no hit it falls back to a point LightningStrikeRange units along the camera's
        // forward direction.
        if (Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out RaycastHit raycastHit, float.MaxValue,
            Cache.LayerMaskEverything))
        {
            targetPoint = raycastHit.point;
        }
        else
        {
            targetPoint = GameCamera.instance.transform.position + (GameCamera.instance.transform.forward * LightningStrikeRange.Value);
        }

        Character hitCharacter = null;
        // The beam starts at the right-hand bone, nudged 0.05 units forward; its direction is
        // worked out from the hand to the aim point, not taken from the camera.
        Vector3 beamStartPoint = Owner.GetComponent<ZSyncAnimation>().GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.RightHand).position +
            (Owner.transform.forward * 0.05f);
        List<Vector3> hitTargetPoints = new();

        // Two casts of the same length: one against environment layers and one against character
        // layers with the wider radius.
        if (Physics.SphereCast(beamStartPoint, BeamRadiusWorld, (targetPoint - beamStartPoint).normalized, out RaycastHit hitInfoWorld,
            LightningStrikeRange.Value, Cache.LayerMaskEnvironment))
        {
            hitTargetPoints.Add(hitInfoWorld.point);
        }

        if (Physics.SphereCast(beamStartPoint, BeamRadiusCharacters, (targetPoint - beamStartPoint).normalized, out RaycastHit hitInfoCharacter,
            LightningStrikeRange.Value, Cache.LayerMaskCharacters))
        {
            hitTargetPoints.Add(hitInfoCharacter.point);
        }

        Vector3 beamEndPoint;
        // The beam ends at the nearer hit, so a wall in front of a character stops it; e.g. a wall
        // at 12 units and a character at 20 end the beam at 12.
        if (hitTargetPoints.Count > 1)
        {
            int minIndex = 0;

            for (int i = 1; i < hitTargetPoints.Count; i++)
            {
                if (Vector3.Distance(beamStartPoint, hitTargetPoints[i]) < Vector3.Distance(beamStartPoint, hitTargetPoints[minIndex]))
                {
                    minIndex = i;
                }
            }

            beamEndPoint = hitTargetPoints[minIndex];
        }
        else if (hitTargetPoints.Count == 1)
        {
            beamEndPoint = hitTargetPoints[0];
        }
        else
        {
            // With no hit at all, the beam runs its full range from the hand toward the aim point.
            beamEndPoint = beamStartPoint + ((targetPoint - beamStartPoint).normalized * LightningStrikeRange.Value);
        }

        // A character counts as struck only when the chosen end point is exactly the character hit
        // point, that is, when the character hit won the distance comparison.
        if (beamEndPoint == hitInfoCharacter.point)
        {
            Projectile.FindHitObject(hitInfoCharacter.collider).TryGetComponent(out hitCharacter);
        }

        Vector3? chainBeamEndPoint = null;
        // Chaining needs a struck character, infused abilities and a passing roll; at the default
        // 70%, a Random.Range(0,1) value of 0.7 or less succeeds.
        if (hitCharacter && Helper.AreAbilitiesInfused(Owner) && InfusedLightningStrikeChance.Value > 0 && UnityEngine.Random.Range(0f, 1f) <= (InfusedLightningStrikeChance.Value / 100f))
        {
            List<Vector3> chainHitTargetPoints = new();
            List<Character> chainHitCharacters = new();
            Character.GetCharactersInRange(beamEndPoint, InfusedLightningStrikeRange.Value, chainHitCharacters);

            foreach (Character chainHitCharacter in chainHitCharacters)
            {
                // A candidate must differ from the first target, be an enemy of the owner and
                // stand at least 1.5 times the area range from the first target (4.5 units at the
                // default range of 3).
                if (chainHitCharacter != hitCharacter && Vector3.Distance(chainHitCharacter.transform.position, hitCharacter.transform.position) >= AoeExplosionDamageRange.Value * 1.5f && Helper.AreCharactersEnemies(Owner, chainHitCharacter))
                {
                    chainHitTargetPoints.Add(chainHitCharacter.GetCenterPoint());
                }
            }

            // The candidate whose center is nearest the first beam's end is chosen; with no
            // candidates, chainBeamEndPoint stays null and no second beam, blast or damage
            // follows.
            if (chainHitTargetPoints.Count > 1)
            {
                int minIndex = 0;

                for (int i = 1; i < chainHitTargetPoints.Count; i++)
                {
                    if (Vector3.Distance(beamEndPoint, chainHitTargetPoints[i]) < Vector3.Distance(beamEndPoint, chainHitTargetPoints[minIndex]))
                    {
                        minIndex = i;
                    }
                }

                chainBeamEndPoint = chainHitTargetPoints[minIndex];
            }
            else if (chainHitTargetPoints.Count == 1)
            {
                chainBeamEndPoint = chainHitTargetPoints[0];
            }
        }

        // The chained beam starts where the first beam ended.
        CreateLightningBeamEffects(beamStartPoint, beamEndPoint);

        if (chainBeamEndPoint != null)
        {
            CreateLightningBeamEffects(beamEndPoint, (Vector3)chainBeamEndPoint);
        }

        // A small explosion effect, scaled to a quarter, marks the beam's start at the hand.
        GameObject fxSphere = Helper.SpawnGameObject(Resources.FxExplosion, beamStartPoint, Quaternion.identity);
        fxSphere.transform.localScale = Vector3.one * 0.25f;
        Helper.DestroyFx(fxSphere, false, false);

        HitData hitData = new();
        hitData.SetAttacker(Owner);
        hitData.m_backstabBonus = 2f;
        hitData.m_damage.m_lightning = GetDamage();
        hitData.m_point = beamEndPoint;
        // The first target is passed as characterToAdd so that it is included in the area damage
        // around the beam end.
        float damageDone = Helper.DoAreaDamage(hitData, AoeExplosionDamageRange.Value, characterToIgnore: null, characterToAdd: hitCharacter);

        if (chainBeamEndPoint != null)
        {
            // The same HitData is reused for the chained blast with only its point moved, so
            // damage and attacker stay the same, and the returned damage is added to the total.
            hitData.m_point = (Vector3)chainBeamEndPoint;
            damageDone += Helper.DoAreaDamage(hitData, AoeExplosionDamageRange.Value, characterToIgnore: null, characterToAdd: null);
        }

        // Energy and skill gains need some damage to have landed; the energy roll happens once per
        // cast, however many characters were hit.
        if (damageDone > 0f)
        {
            if (EnergyRegenerationChance.Value > 0 && Helper.IsAnyDrainingAbilityActive(Demigod) == false && UnityEngine.Random.Range(0f, 1f) <= (EnergyRegenerationChance.Value / 100f))
            {
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }

            if (Demigod is DemigodThor demigodThor)
            {
                // For a DemigodThor owner only, experience is proportional to total damage dealt,
                // e.g. 100 damage times the experience-per-point value.
                Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, damageDone * demigodThor.GetSkillDemigodExperiencePerAbilityDamagePoint());
            }
        }

        _ = Helper.SpawnGameObject("fx_shaman_fireball_expl", beamEndPoint, Quaternion.identity);

        if (chainBeamEndPoint != null)
        {
            _ = Helper.SpawnGameObject("fx_shaman_fireball_expl", (Vector3)chainBeamEndPoint, Quaternion.identity);
        }

        Owner.gameObject.AddComponent<LightningEffect>().CreateLightningEffects(Cache.FxLightningWithSoundOnline, 5, FxDuration);
        GameCamera.instance.AddShake(Owner.transform.position, 25f, 1.25f, false);
    }

    public float GetDamage(float skillLevel)
    {
        // With defaults, skill 50 gives 10 + 1.4 × 50 = 80 lightning damage, before the owner's
        // damage modifier.
        return (BaseDamage.Value + (DamagePerLevel.Value * skillLevel)) * Helper.GetDamageModifier(Owner);
    }

    public float GetDamage()
    {
        return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    public int GetAbilityEitrCost(bool infusedAbilities)
    {
        // Infused casts subtract the reduction and clamp at zero: defaults give 40 − 10 = 30 eitr.
        return Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
    }

    public int GetAbilityEitrCost()
    {
        return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
    }

    public static void CreateLightningBeamEffects(Vector3 startPoint, Vector3 endPoint)
    {
        // Sent through the local player's ZNetView to ZNetView.Everybody, so every peer, the
        // caster included, runs RPC_CreateLightningBeamEffects with the same two points.
        Player.m_localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-CreateLightningBeamEffects", startPoint, endPoint);
    }

    public static void RPC_CreateLightningBeamEffects(long sender, Vector3 startPoint, Vector3 endPoint)
    {
        // Four overlapping bolts are spawned, each with a random rotation about the X axis and a
        // random chaos factor, so the strands of a beam differ from one another.
        for (int i = 0; i < 4; i++)
        {
            GameObject objectLightning = Helper.SpawnGameObject(Resources.FxLightningBeamOffline, startPoint, Quaternion.identity);
            objectLightning.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0f, 360f), 0f, 0f);

            LightningBoltScript script = objectLightning.AddComponent<LightningBoltScript>();
            script.StartObject = objectLightning.transform.Find("LightningStart").gameObject;
            script.EndObject = objectLightning.transform.Find("LightningEnd").gameObject;
            script.Generations = 3;
            script.Duration = 0.03f;
            script.ChaosFactor = UnityEngine.Random.Range(0.015f, 0.025f);
            script.Rows = 8;
            script.Columns = 1;
            script.AnimationMode = LightningBoltAnimationMode.PingPong;
            // StartPosition zero and EndPosition as the start-to-end offset describe the bolt
            // relative to the object spawned at startPoint.
            script.StartPosition = Vector3.zero;
            script.EndPosition = endPoint - startPoint;

            // Each bolt object is destroyed after FxDuration seconds.
            _ = objectLightning.AddComponent<FxTimedDestroyer>().TimeOut = FxDuration;
        }
    }
}
