/*
 * Turns an unarmed player into a brawler: it sets punch or claw damage, attack speed, block armor,
 * tree chopping and tool tier from the demigod and unarmed skill levels and a set of static
 * BepInEx config entries. ModifyWeaponSharedData rewrites the unarmed item's shared data, and any
 * other shared data passed to it, using the same formula helpers that the two tooltips read.
 * Update, the hit and block callbacks and the spawn, death and destroy callbacks manage energy
 * regeneration, the frost hit effect and the hand effects that are parented to the hand bones.
 * SetupConfigs must bind the static entries before any other member reads their Value, because all
 * instances share them.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;
using static ItemDrop.ItemData;

namespace NorseDemigods.Attributes
{
    public class AttributeTitanArms : DemigodAttribute
    {
        /// <summary>
        /// Holds the theme chosen at construction; the constructors cast the properties object to
        /// this type, so any other non-null type throws InvalidCastException.
        /// </summary>
        public AttributeProperty AbilityProperties;

        /// <summary>
        /// Binds every tunable to the given category; the order numbers only affect how the entries
        /// are listed. The range limits keep later divisions safe: PunchToolTierDivisor has a
        /// minimum of 1 and the speed multipliers a minimum of 1%.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            DisplayNaturalClawsWhenUnarmed = config.Bind(category, Configs.GenerateConfigKey("DisplayNaturalClawsWhenUnarmed"), true,
                new ConfigDescription("When unarmed, display as if 'Paws of the Bear' were equipped. Cosmetic only unless 'Replace Punching With Clawing' is also enabled.",
                null, Configs.SetOrder(4, isAdminOnly: false)));
            ReplacePunchingWithClawing = config.Bind(category, Configs.GenerateConfigKey("ReplacePunchingWithClawing"), true,
                new ConfigDescription("Replace the punching animation with a slash animation for fist weapons that inflict mainly slash damage or natural claws (if enabled).",
                null, Configs.SetOrder(3, isAdminOnly: false)));

            ForbidMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("ForbidMeleeWeapons"), true,
                new ConfigDescription("Forbid the use of melee weapons, except for fist weapons such as claws.",
                null, Configs.SetOrder(2, isAdminOnly: true)));
            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 35,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point when hitting or blocking an enemy.",
                new AcceptableValueRange<int>(0, 100), Configs.SetOrder(1, isAdminOnly: true)));

            BlockArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey("BlockArmorPerLevel"), 1.25f,
                new ConfigDescription("Determines how much damage the player will mitigate while unarmed and blocking (block armor) per demigod skill level.",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            // With the defaults a=2, b=0.23 and c=0.005, demigod level 100 and unarmed level 100
            // give (2 + 23) × (0.5 + 1) = 37.5 per damage type.
            PunchDamageBase = config.Bind(category, Configs.GenerateConfigKey("PunchDamageBase", "a"), 2f,
                new ConfigDescription("Variable in the equation that calculates the player's punch damage per damage type (blunt and frost) = a + (demigod_skill_level x b) x ((unarmed_skill_level x c) + 1)",
                new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            PunchDamagePerLevelAdder = config.Bind(category, Configs.GenerateConfigKey("PunchDamagePerLevelAdder", "b"), 0.23f,
                new ConfigDescription("Variable in the equation that calculates the player's punch damage per damage type (blunt and frost) = a + (demigod_skill_level x b) x ((unarmed_skill_level x c) + 1)",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));
            PunchDamagePerLevelMultiplier = config.Bind(category, Configs.GenerateConfigKey("PunchDamagePerLevelMultiplier", "c"), 0.005f,
                new ConfigDescription("Variable in the equation that calculates the player's punch damage per damage type (blunt and frost) = a + (demigod_skill_level x b) x ((unarmed_skill_level x c) + 1)",
                new AcceptableValueRange<float>(0, 0.05f), Configs.IsAdminOnlyAndAdvanced));
            PunchDamageToTreesBase = config.Bind(category, Configs.GenerateConfigKey("PunchDamageToTreesBase"), 7.5f,
                new ConfigDescription("Determines the damage, at unarmed skill level zero, the player will cause to trees with a punch.",
                new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            PunchDamageToTreesPerLevel = config.Bind(category, Configs.GenerateConfigKey("PunchDamageToTreesPerLevel"), 0.3f,
                new ConfigDescription("Determines the additional damage, per unarmed skill level, the player will cause to trees with a punch.",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            // The speed penalties below multiply this factor rather than subtract from it, so 200%
            // with a 15% penalty gives 170%.
            PunchSpeedMultiplier = config.Bind(category, Configs.GenerateConfigKey("PunchSpeedMultiplier", "%"), 200,
                new ConfigDescription("Modifier, as a percentage, to the speed at which the player will punch. Default game value = 100%.",
                new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
            PunchSpeedPenaltyOnHeavyArmor = config.Bind(category, Configs.GenerateConfigKey("PunchSpeedPenaltyOnHeavyArmor", "%"), 15,
                new ConfigDescription("Modifier, as a percentage, to the speed at which the player will punch when wearing heavy armor. A value of '15%' on a '200%' punch speed base would result in a final value of 170% speed.",
                new AcceptableValueRange<int>(0, 90), Configs.IsAdminOnlyAndAdvanced));

            // Integer division with the defaults gives tier 0 below unarmed level 5, tier 1 from
            // level 5, tier 2 from level 20, and a further tier every 15 levels.
            PunchToolTierBase = config.Bind(category, Configs.GenerateConfigKey("PunchToolTierBase", "a"), 10,
                new ConfigDescription("Variable in the equation that calculates the player's tool tier with a punch, which determines how hard of a tree can be taken down = (unarmed_skill_level + a) / b",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            PunchToolTierDivisor = config.Bind(category, Configs.GenerateConfigKey("PunchToolTierDivisor", "b"), 15,
                new ConfigDescription("Variable in the equation that calculates the player's tool tier with a punch, which determines how hard of a tree can be taken down = (unarmed_skill_level + a) / b",
                new AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));

            SlashDamageModifier = config.Bind(category, Configs.GenerateConfigKey("SlashDamageModifier", "%"), 100,
                new ConfigDescription("Modifier, as a percentage, to the damage inflicted by the player when using fist weapons that inflict mainly slash damage or natural claws (will only take effect if 'Replace Punching With Clawing' is enabled).",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            SlashSpeedMultiplier = config.Bind(category, Configs.GenerateConfigKey("SlashSpeedMultiplier", "%"), 150,
                new ConfigDescription("Modifier, as a percentage, to the speed at which the player will attack when using fist weapons that inflict mainly slash damage or natural claws (will only take effect if 'Replace Punching With Clawing' is enabled). A value of '150%' would land as many hits per second as punches with a modifier value of '200%'.",
                new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
            SlashSpeedPenaltyOnHeavyArmor = config.Bind(category, Configs.GenerateConfigKey("SlashSpeedPenaltyOnHeavyArmor", "%"), 20,
                new ConfigDescription("Modifier, as a percentage, to the speed at which the player will attack with fist weapons that inflict mainly slash damage or natural claws when wearing heavy armor. A value of '20%' on a '125%' attack speed base would result in a final value of 100% speed.",
                new AcceptableValueRange<int>(0, 90), Configs.IsAdminOnlyAndAdvanced));
            FistWeaponDamagePenalty = config.Bind(category, Configs.GenerateConfigKey("FistWeaponDamagePenalty", "%"), 50,
                new ConfigDescription("Damage reduction, as a percentage, when using a fist weapon.",
                new AcceptableValueRange<int>(0, 100), Configs.SetOrder(-1, isAdminOnly: true)));
        }

        /// <summary>
        /// Carries the per-demigod choice of theme, which decides the damage split, the hand and
        /// hit effects, and the extra weapon bans.
        /// </summary>
        public class AttributeProperty
        {
            public AttributeTheme AttributeTheme;
        }

        public enum AttributeTheme { FROST, ARCANE }

        /// <summary>
        /// The static entries are shared by every instance and stay null until SetupConfigs has
        /// bound them.
        /// </summary>
        private static ConfigEntry<bool> DisplayNaturalClawsWhenUnarmed;
        private static ConfigEntry<bool> ReplacePunchingWithClawing;

        private static ConfigEntry<bool> ForbidMeleeWeapons;
        private static ConfigEntry<int> EnergyRegenerationChance;

        private static ConfigEntry<float> BlockArmorPerLevel;

        private static ConfigEntry<float> PunchDamageBase;
        private static ConfigEntry<float> PunchDamagePerLevelAdder;
        private static ConfigEntry<float> PunchDamagePerLevelMultiplier;
        private static ConfigEntry<float> PunchDamageToTreesBase;
        private static ConfigEntry<float> PunchDamageToTreesPerLevel;
        private static ConfigEntry<int> PunchSpeedMultiplier;
        private static ConfigEntry<int> PunchSpeedPenaltyOnHeavyArmor;
        private static ConfigEntry<int> PunchToolTierBase;
        private static ConfigEntry<int> PunchToolTierDivisor;

        private static ConfigEntry<int> SlashDamageModifier;
        private static ConfigEntry<int> SlashSpeedMultiplier;
        private static ConfigEntry<int> SlashSpeedPenaltyOnHeavyArmor;
        private static ConfigEntry<int> FistWeaponDamagePenalty;

        /// <summary>
        /// Counts down to the next half-second tier check in Update; it starts at 0.5 so the first
        /// check happens half a second after creation.
        /// </summary>
        private float generalUpdateTimer = 0.5f;
        /// <summary>
        /// The highest unarmed tool tier announced so far; it is seeded on spawn and only rises, so
        /// a later drop in tier never resets it.
        /// </summary>
        private short previousUnarmedToolTier;
        /// <summary>
        /// Hand effect instances are created lazily in Update and torn down when the player is
        /// armed, dead or destroyed.
        /// </summary>
        private GameObject fxHandLeft;
        private GameObject fxHandRight;

        public AttributeTitanArms() : base() { }
        public AttributeTitanArms(object properties) : base(properties) => AbilityProperties = (AttributeProperty)properties;
        /// <summary>
        /// Only this constructor has an owner, so only it strips the camera shake from the owner's
        /// unarmed hit effects. That change edits the shared unarmed item data in place.
        /// </summary>
        public AttributeTitanArms(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
            AbilityProperties = (AttributeProperty)properties;
            RemoveCamShakeEffect();
        }

        /// <summary>
        /// Fills the base tooltip's placeholders in a fixed order, so this array must stay aligned
        /// with the localized format string. The damage entries are doubled because damage is split
        /// across two types. The level-100 examples are 25×2 and 37.5×2 with the defaults, scaled
        /// by the damage modifier. Divisor minus base (15 − 10 = 5) is the unarmed level at which
        /// tier 1 is reached.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), new object[]
            {
                GetAttackSpeedFactor(false, ShouldReplaceUnarmedAttackPunchingWithClawing()) * 100f,
                GetAttackSpeedFactor(true, ShouldReplaceUnarmedAttackPunchingWithClawing()) * 100f,

                GetUnarmedDamagePerDamageType(100f, 0f) * 2f,
                PunchDamagePerLevelMultiplier.Value * 100f,
                GetUnarmedDamagePerDamageType(100f, 100f) * 2f,

                BlockArmorPerLevel.Value,

                PunchToolTierDivisor.Value,
                PunchToolTierDivisor.Value - PunchToolTierBase.Value,

                EnergyRegenerationChance.Value,
                FistWeaponDamagePenalty.Value
            });
        }

        /// <summary>
        /// Maps the current tool tier to the hardest tree label it can fell. Tiers 0 to 4 each get
        /// one label and any higher tier shows the top label with a plus sign.
        /// </summary>
        public override string GetStatusTooltip()
        {
            short toolTier = GetToolTier();
            string toolTierMaterial;
            switch (toolTier)
            {
                case 0:
                    {
                        toolTierMaterial = NorseDemigods.Localization.TryTranslate("$prop_beech");
                        break;
                    }
                case 1:
                    {
                        toolTierMaterial = NorseDemigods.Localization.TryTranslate("$prop_pine");
                        break;
                    }
                case 2:
                    {
                        toolTierMaterial = NorseDemigods.Localization.TryTranslate("$prop_birch");
                        break;
                    }
                case 3:
                    {
                        toolTierMaterial = NorseDemigods.Localization.TryTranslate("$prop_oak");
                        break;
                    }
                case 4:
                    {
                        toolTierMaterial = NorseDemigods.Localization.TryTranslate("$prop_yggashoot");
                        break;
                    }
                default:
                    {
                        toolTierMaterial = NorseDemigods.Localization.TryTranslate("$prop_yggashoot") + " +";
                        break;
                    }
            }

            // Placeholder order is per-type damage × 2, damage per second, speed %, the heavy
            // armor note (empty when no heavy armor is worn), block armor, tier number and tree
            // label; it must match the localized string.
            return Helper.SafeFormat(base.GetStatusTooltip(), new object[]
            {
                (GetUnarmedDamagePerDamageType() * 2f).ToString("0.0"),
                GetUnarmedDamagePerSecond().ToString("0"),
                (GetAttackSpeedFactor() * 100f).ToString("0"),
                Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty,
                GetBlockPower().ToString("0"),
                toolTier,
                toolTierMaterial
            });
        }

        /// <summary>
        /// Runs every frame: a half-second timer checks whether the tool tier rose, and the hand
        /// effects are kept in sync with the unarmed and alive state before the base update runs.
        /// </summary>
        public override void Update(float dt)
        {
            generalUpdateTimer -= dt;
            if (generalUpdateTimer <= 0)
            {
                var toolTier = GetToolTier();
                if (previousUnarmedToolTier < toolTier)
                {
                    var message = NorseDemigods.Localization.TryTranslate("$attribute_titanarms_unarmed_tool_tier_level_up_message");
                    Owner.Message(MessageHud.MessageType.TopLeft, message, 0, null);
                    Owner.Message(MessageHud.MessageType.Center, message, 0, null);
                    previousUnarmedToolTier = toolTier;
                }

                // Adding the interval instead of resetting it keeps the checks on a steady
                // half-second cadence even when a frame overshoots.
                generalUpdateTimer += 0.5f;
            }

            if (!Owner.IsDead() && Helper.IsPlayerUnarmed(Owner))
            {
                // Unity's overloaded == reports destroyed objects as null, so a hand effect is
                // spawned again here once a destroyed one is gone. The two hands are checked
                // separately so each can be recreated on its own.
                if (fxHandLeft == null)
                {
                    var animSync = Owner.GetComponent<ZSyncAnimation>();
                    var animator = animSync.GetComponentInChildren<Animator>();
                    var handLeft = animator.GetBoneTransform(HumanBodyBones.LeftMiddleProximal);
                    fxHandLeft = CreateHandEffect(handLeft);
                }

                if (fxHandRight == null)
                {
                    var animSync = Owner.GetComponent<ZSyncAnimation>();
                    var animator = animSync.GetComponentInChildren<Animator>();
                    var handRight = animator.GetBoneTransform(HumanBodyBones.RightMiddleProximal);
                    fxHandRight = CreateHandEffect(handRight);
                }
            }
            else
            {
                // Arming yourself or dying removes both hand effects; they come back on the next
                // unarmed frame.
                Helper.DestroyFx(fxHandLeft, true, false);
                Helper.DestroyFx(fxHandRight, true, false);
            }

            base.Update(dt);
        }

        /// <summary>
        /// Blocking real damage while unarmed rolls for one energy point, but only while no
        /// draining ability is active.
        /// </summary>
        public override void OnBlocking(HitData hit)
        {
            // The Value > 0 check keeps a 0% setting from ever granting energy, since
            // Random.Range(0, 1) for floats can return exactly 0 and 0 <= 0 would pass. With 35, a
            // roll of 0.35 or lower succeeds.
            if (hit.GetTotalBlockableDamage() > 0f && Helper.IsPlayerUnarmed(Owner) && !Helper.IsAnyDrainingAbilityActive(Demigod))
                if (EnergyRegenerationChance.Value > 0 && UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
                    Demigod.DemigodStatusEffect.AddEnergy(1);
            base.OnBlocking(hit);
        }

        /// <summary>
        /// Only melee hits that use the unarmed skill and carry blockable damage are affected. Fist
        /// weapons use that skill too, which is why the penalty below checks which item is in hand.
        /// </summary>
        public override void OnVictimDamage(Character victim, HitData hit)
        {
            if (hit.GetTotalBlockableDamage() > 0f && hit.m_skill == Skills.SkillType.Unarmed && !hit.m_ranged)
            {
                if (Helper.IsPlayerUnarmed(Owner, true) && !Helper.IsAnyDrainingAbilityActive(Demigod))
                    if (EnergyRegenerationChance.Value > 0 && UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
                        Demigod.DemigodStatusEffect.AddEnergy(1);

                // Any item other than the built-in unarmed weapon counts as a fist weapon here.
                // With the default 50% penalty its hit damage is multiplied by 0.5.
                if (Owner.GetCurrentWeapon() != Owner.m_unarmedWeapon.m_itemData)
                    hit.ApplyModifier(GetFistWeaponDamageMultiplier());

                // The frost burst at the impact point appears for bare-handed hits only, not for
                // fist weapons.
                if (AbilityProperties.AttributeTheme == AttributeTheme.FROST && Helper.IsPlayerUnarmed(Owner))
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFrostHit, hit.m_point, Quaternion.identity), false, false);
            }

            base.OnVictimDamage(victim, hit);
        }

        /// <summary>
        /// Re-sending the current right item makes the visual equipment refresh, so the claw look
        /// shows right after spawning when that option is on.
        /// </summary>
        public override void OnPlayerSpawned()
        {
            if (ShouldDisplayNaturalClawsWhenUnarmed())
                Owner.m_visEquipment.SetRightItem(Owner.m_visEquipment.m_rightItem, 0);

            // Seeding the tier on spawn stops Update from announcing a "level up" for the tier the
            // player already had.
            previousUnarmedToolTier = GetToolTier();

            base.OnPlayerSpawned();
        }
        public override void OnPlayerDeath()
        {
            Helper.DestroyFx(fxHandLeft, true, false);
            Helper.DestroyFx(fxHandRight, true, false);

            base.OnPlayerDeath();
        }
        public override void OnDestroy()
        {
            Helper.DestroyFx(fxHandLeft, true, false);
            Helper.DestroyFx(fxHandRight, true, false);

            base.OnDestroy();
        }

        /// <summary>
        /// Called with a copy of the weapon's shared data that this method overwrites. Unarmed data
        /// gets the themed damage split. Any slash-heavy fist weapon, or the unarmed weapon with
        /// claws shown, gets the claw attack. Every data passed here also gets tree chopping damage
        /// and the unarmed tool tier.
        /// </summary>
        public void ModifyWeaponSharedData(SharedData modifiedData, in SharedData originalData)
        {
            if (modifiedData == Owner.m_unarmedWeapon.m_itemData.m_shared)
            {
                float damagePerDamageType = GetUnarmedDamagePerDamageType();
                if (AbilityProperties.AttributeTheme == AttributeTheme.FROST)
                {
                    // Both frost layouts total twice the per-type value. Punching uses d blunt and
                    // d frost; clawing uses 0.5d blunt, 0.5d slash and d frost.
                    if (!ShouldReplaceUnarmedAttackPunchingWithClawing())
                    {
                        modifiedData.m_damages.m_blunt = damagePerDamageType;
                        modifiedData.m_damages.m_frost = damagePerDamageType;
                    }
                    else
                    {
                        modifiedData.m_damages.m_blunt = damagePerDamageType * 0.5f;
                        modifiedData.m_damages.m_slash = damagePerDamageType * 0.5f;
                        modifiedData.m_damages.m_frost = damagePerDamageType * 1.0f;
                    }
                }
                else if (AbilityProperties.AttributeTheme == AttributeTheme.ARCANE)
                    modifiedData.m_damages.m_blunt = damagePerDamageType * 2f;

                modifiedData.m_attackForce = 20; // Setting the force to 20 makes the DoTs last around 2s, while setting to 10 makes it around 1s (this is not attackTTL but seems to be related to it).
            }

            if (ShouldReplacePunchingWithClawing(modifiedData))
            {
                // The unarmed weapon receives the shared cached claw Attack object. Other weapons
                // have their own Attack edited in place.
                if (modifiedData == Owner.m_unarmedWeapon.m_itemData.m_shared)
                    modifiedData.m_attack = GetCachedUnarmedClawAttack();
                else
                    ReplacePunchingAttackWithClawingAttack(modifiedData.m_attack);
            }

            // Marking hits as tree hits trained by woodcutting lets punches fell trees, using the
            // chop damage and tier below.
            modifiedData.m_attack.m_specialHitSkill = Skills.SkillType.WoodCutting;
            modifiedData.m_attack.m_specialHitType = DestructibleType.Tree;
            modifiedData.m_damages.m_chop = GetDamageToTrees();
            modifiedData.m_toolTier = GetToolTier();
        }

        /// <summary>
        /// Removes the camera shake entry from the unarmed hit effect list by building a new array
        /// without any prefab named "fx_hit_camshake". The null chain lets it do nothing when the
        /// owner or its unarmed weapon data is missing.
        /// </summary>
        private void RemoveCamShakeEffect()
        {
            if (Owner != null && Owner.m_unarmedWeapon != null && Owner.m_unarmedWeapon.m_itemData.m_shared != null && Owner.m_unarmedWeapon.m_itemData.m_shared.m_hitEffect != null && Owner.m_unarmedWeapon.m_itemData.m_shared.m_hitEffect.m_effectPrefabs != null)
            {
                var effectsToKeep = new List<EffectList.EffectData>();
                foreach (var effect in Owner.m_unarmedWeapon.m_itemData.m_shared.m_hitEffect.m_effectPrefabs)
                    if (effect.m_prefab.name != "fx_hit_camshake")
                        effectsToKeep.Add(effect);
                Owner.m_unarmedWeapon.m_itemData.m_shared.m_hitEffect.m_effectPrefabs = effectsToKeep.ToArray();
            }
        }

        /// <summary>
        /// Turns a punch into a slash by using the dual-axe animation and a four-step chain over a
        /// 90° arc at a fixed height. The height offsets are zeroed so nothing overrides that
        /// height.
        /// </summary>
        private void ReplacePunchingAttackWithClawingAttack(Attack modifiedAttack)
        {
            modifiedAttack.m_attackAnimation = "dualaxes";
            modifiedAttack.m_attackChainLevels = 4;
            modifiedAttack.m_attackAngle = 90f;
            modifiedAttack.m_attackHeight = 0.6f;
            modifiedAttack.m_attackHeightChar1 = 0f;
            modifiedAttack.m_attackHeightChar2 = 0f;
        }

        /// <summary>
        /// Builds the claw attack once and keeps it in the static cache for all later calls, so it
        /// is based on the first caller's unarmed attack. It clones that attack and copies the claw
        /// item's sounds, hit effect and trail.
        /// </summary>
        private Attack GetCachedUnarmedClawAttack()
        {
            if (Cache.UnarmedClawAttack == null)
            {
                var original = ZNetScene.instance.GetPrefab("FistBjornClaw").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack;
                Cache.UnarmedClawAttack = Owner.m_unarmedWeapon.m_itemData.m_shared.m_attack.Clone();
                Cache.UnarmedClawAttack.m_attackHitNoise = original.m_attackHitNoise;
                Cache.UnarmedClawAttack.m_attackStartNoise = original.m_attackStartNoise;
                Cache.UnarmedClawAttack.m_hitEffect = original.m_hitEffect;
                Cache.UnarmedClawAttack.m_trailStartEffect = original.m_trailStartEffect;
                // A new EffectList is built instead of editing the copied one, because the copied
                // reference still belongs to the claw item's prefab. Removing "vfx_HitSparks"
                // through it would change that item too.
                if (Cache.UnarmedClawAttack.m_hitEffect != null)
                {
                    var effectsToKeep = new List<EffectList.EffectData>();
                    foreach (var effect in Cache.UnarmedClawAttack.m_hitEffect.m_effectPrefabs)
                        if (effect.m_prefab.name != "vfx_HitSparks")
                            effectsToKeep.Add(effect);
                    Cache.UnarmedClawAttack.m_hitEffect = new EffectList { m_effectPrefabs = effectsToKeep.ToArray() };
                }
                ReplacePunchingAttackWithClawingAttack(Cache.UnarmedClawAttack);
            }
            return Cache.UnarmedClawAttack;
        }

        /// <summary>
        /// Spawns the themed hand effect at the bone's position and parents it to the bone, so it
        /// follows the hand animation.
        /// </summary>
        private GameObject CreateHandEffect(Transform transform)
        {
            GameObject fxHandSource = null;
            switch (AbilityProperties.AttributeTheme)
            {
                case AttributeTheme.FROST:
                    {
                        fxHandSource = Resources.FxFrostHand;
                        break;
                    }
                case AttributeTheme.ARCANE:
                    {
                        fxHandSource = Resources.FxArcaneHand;
                        break;
                    }
            }

            var fxHand = Helper.SpawnGameObject(fxHandSource, transform.position, Quaternion.identity);
            fxHand.transform.SetParent(transform);
            // The small local z offset is added after parenting, so it is measured along the
            // bone's own axes.
            fxHand.transform.localPosition += new Vector3(0f, 0f, 0.0005f);
            return fxHand;
        }

        /// <summary>
        /// Returns true for items this attribute bans. An item is checked only if it is a shield or
        /// a weapon with positive damage. The chitin spear, butcher knife and torch are always
        /// allowed by their shared names.
        /// </summary>
        public bool IsWeaponForbidden(ItemDrop.ItemData item)
        {
            if (ForbidMeleeWeapons.Value && (item.IsWeapon() && item.GetDamage().GetTotalDamage() > 0f || item.m_shared.m_itemType == ItemType.Shield))
                if (item.m_shared.m_name != "$item_spear_chitin" && item.m_shared.m_name != "$item_knife_butcher" && item.m_shared.m_name != "$item_torch")
                {
                    // Fist weapons use the unarmed skill, so they fall through to the default
                    // branch and stay allowed. So do tools and weapons of any skill not listed
                    // here.
                    switch (item.m_shared.m_skillType)
                    {
                        case Skills.SkillType.Axes:
                        case Skills.SkillType.Clubs:
                        case Skills.SkillType.Knives:
                        case Skills.SkillType.Polearms:
                        case Skills.SkillType.Spears:
                        case Skills.SkillType.Swords:
                        case Skills.SkillType.Blocking:
                            {
                                return true;
                            }
                        default:
                            {
                                // The arcane theme also bans bows, crossbows and both magic
                                // skills. For frost these skills fall through to false.
                                if (AbilityProperties.AttributeTheme == AttributeTheme.ARCANE)
                                {
                                    switch (item.m_shared.m_skillType)
                                    {
                                        case Skills.SkillType.Bows:
                                        case Skills.SkillType.Crossbows:
                                        case Skills.SkillType.BloodMagic:
                                        case Skills.SkillType.ElementalMagic:
                                            {
                                                return true;
                                            }
                                    }
                                }
                                break;
                            }
                    }
                }
            return false;
        }

        /// <summary>
        /// Picks the punch or slash multiplier and scales it by one minus the matching heavy armor
        /// penalty. Slash at 150% with a 20% penalty gives 1.5 × 0.8 = 1.2.
        /// </summary>
        public float GetAttackSpeedFactor(bool isWearingHeavyArmor, bool isClawAttack)
        {
            float speedFactor = (!isClawAttack ? PunchSpeedMultiplier.Value : SlashSpeedMultiplier.Value) / 100f;
            if (isWearingHeavyArmor)
                speedFactor *= 1f - ((!isClawAttack ? PunchSpeedPenaltyOnHeavyArmor.Value : SlashSpeedPenaltyOnHeavyArmor.Value) / 100f);
            return speedFactor;
        }

        public float GetAttackSpeedFactor()
        {
            // When the other attribute is present, the base punch factor without any armor penalty
            // is multiplied by that attribute's own factor, and heavy armor and the claw choice
            // are ignored here.
            if (Helper.TryGetDemigodAttribute<AttributeSaiyanBody>(Owner, out var attribute))
            {
                return GetAttackSpeedFactor(false, false) * attribute.GetAttackSpeedFactor();
            }
            else
            {
                return GetAttackSpeedFactor(Helper.PlayerWearingHeavyArmorCount(Owner) > 0, ShouldReplacePunchingWithClawing(Owner.GetCurrentWeapon().m_shared));
            }
        }

        /// <summary>
        /// Computes round((a + addLevel·b) × (mulLevel·c + 1) × clawModifier, to one decimal) × the
        /// owner's damage modifier. With the defaults at 100/100 while punching this gives 37.5
        /// before the damage modifier.
        /// </summary>
        public float GetUnarmedDamagePerDamageType(float additiveSkillLevel, float multiplicativeSkillLevel)
        {
            return Mathf.Round((PunchDamageBase.Value + additiveSkillLevel * PunchDamagePerLevelAdder.Value) * (multiplicativeSkillLevel * PunchDamagePerLevelMultiplier.Value + 1f) * GetUnarmedDamageMultiplier() * 10f) / 10f
                    * Helper.GetDamageModifier(Owner);
        }

        public float GetUnarmedDamagePerDamageType()
        {
            return GetUnarmedDamagePerDamageType(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod), Owner.GetSkillLevel(Skills.SkillType.Unarmed));
        }

        /// <summary>
        /// Per-type damage × attack speed × attacks per second (2 for claws, 1.5 for punches) × 2
        /// damage types. For example, 37.5 × 2.0 × 1.5 × 2 = 225.
        /// </summary>
        public float GetUnarmedDamagePerSecond()
        {
            return GetUnarmedDamagePerDamageType() * GetAttackSpeedFactor(Helper.PlayerWearingHeavyArmorCount(Owner) > 0, ShouldReplaceUnarmedAttackPunchingWithClawing()) * (ShouldReplaceUnarmedAttackPunchingWithClawing() ? 2f : 1.5f) * 2f;
        }

        /// <summary>
        /// Block armor grows linearly with demigod level and has a floor of 1. For example, level
        /// 40 × 1.25 = 50, while level 0 still gives 1.
        /// </summary>
        public float GetBlockPower(float skillLevel)
        {
            return Mathf.Max(skillLevel * BlockArmorPerLevel.Value, 1f);
        }

        /// <summary>
        /// Chop damage is (level × 0.3 + 7.5) with the defaults, so unarmed level 50 gives 22.5,
        /// which is then scaled by the claw damage modifier.
        /// </summary>
        public float GetDamageToTrees(float skillLevel)
        {
            return (skillLevel * PunchDamageToTreesPerLevel.Value + PunchDamageToTreesBase.Value) * GetUnarmedDamageMultiplier();
        }
        public float GetDamageToTrees()
        {
            return GetDamageToTrees(Owner.GetSkillLevel(Skills.SkillType.Unarmed));
        }

        public float GetBlockPower()
        {
            return GetBlockPower(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Floors level + base and integer-divides it by the divisor, so level 50 with 10 and 15
        /// gives 60 / 15 = 4. The divisor check returns tier 0 instead of dividing by zero. Another
        /// attribute, if present, adds its bonus tiers.
        /// </summary>
        public short GetToolTier(float skillLevel)
        {
            var toolTier = PunchToolTierDivisor.Value > 0 ? (short)(Mathf.FloorToInt(skillLevel + PunchToolTierBase.Value) / PunchToolTierDivisor.Value) : (short)0;

            if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out var attribute))
                toolTier += attribute.GetBonusToolTier();

            return toolTier;
        }

        public short GetToolTier()
        {
            return GetToolTier(Owner.GetSkillLevel(Skills.SkillType.Unarmed));
        }

        /// <summary>
        /// A 50% penalty gives 0.5, and a 100% penalty gives 0.
        /// </summary>
        public float GetFistWeaponDamageMultiplier() => 1f - FistWeaponDamagePenalty.Value / 100f;

        /// <summary>
        /// The slash damage modifier applies only when bare hands are turned into claws. Fist
        /// weapons and punches use 1.
        /// </summary>
        public float GetUnarmedDamageMultiplier() => ShouldReplaceUnarmedAttackPunchingWithClawing() ? SlashDamageModifier.Value / 100f : 1f;

        /// <summary>
        /// For the unarmed data this needs both the claw replacement and the claw display options.
        /// For any other data it needs the replacement option and a currently held weapon whose
        /// slash damage is more than half its blockable total, for example 30 slash out of 40. The
        /// check reads the held weapon's damage, not the damage in the data passed in.
        /// </summary>
        public bool ShouldReplacePunchingWithClawing(SharedData weaponSharedData)
        {
            return ReplacePunchingWithClawing.Value && (weaponSharedData != Owner.m_unarmedWeapon.m_itemData.m_shared || DisplayNaturalClawsWhenUnarmed.Value) && (weaponSharedData == Owner.m_unarmedWeapon.m_itemData.m_shared || Owner.GetCurrentWeapon().GetDamage().m_slash > Owner.GetCurrentWeapon().GetDamage().GetTotalBlockableDamage() / 2f);
        }
        /// <summary>
        /// Depends only on the two options, so tooltips can call it without asking which weapon is
        /// held.
        /// </summary>
        public static bool ShouldReplaceUnarmedAttackPunchingWithClawing() => ReplacePunchingWithClawing.Value && DisplayNaturalClawsWhenUnarmed.Value;

        public static bool ShouldDisplayNaturalClawsWhenUnarmed() => DisplayNaturalClawsWhenUnarmed.Value;

        /// <summary>
        /// Automatic equipping of picked-up weapons is blocked exactly when melee weapons are
        /// forbidden.
        /// </summary>
        public static bool ShouldPreventWeaponAutoEquipOnPickup() => ForbidMeleeWeapons.Value;
    }
}
