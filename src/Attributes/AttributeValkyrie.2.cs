/*
 * Covers shields and thrown spears. Blocking with a left-hand item may grant energy and may
 * stagger the attacker. The spear's secondary attack gets damage and velocity multipliers, and its
 * hits may grant energy and stagger non-boss victims. TrackSpear tags the spear item with the
 * owner's player ID and keeps the projectile in a per-instance list. Update then returns tracked
 * spears that are too far away or in their last second of life, and disconnecting or teleporting
 * returns all of them. TryReturnSpear handles spears that already lie as item drops, picking up
 * those tagged for the local player.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using static ItemDrop;
using static Skills;

namespace NorseDemigods.Attributes
{

    public class AttributeValkyrie : DemigodAttribute
    {
        /// <summary>
        /// Custom-data key under which SaveSpearData stores the owner tag. Every return path
        /// removes it once the spear is back.
        /// </summary>
        public const string CustomDataKey = "NorseDemigodProjectile";
        /// <summary>
        /// Version 2 stores the owner's player ID. LoadSpearData still reads version 1, which
        /// stored a ZDOID instead.
        /// </summary>
        public const ushort DataVersion = 2;
        private static ConfigEntry<int> BlockEnergyRegenerationChance;
        private static ConfigEntry<int> BlockStaggerChance;
        private static ConfigEntry<float> BonusBlockArmorShieldBase;
        private static ConfigEntry<float> BonusBlockArmorShieldPerLevel;
        private static ConfigEntry<int> SkillBlockingXpModifier;
        private static ConfigEntry<int> SkillSpearsXpModifier;
        private static ConfigEntry<int> ThrowSpearBonusDamage;
        private static ConfigEntry<int> ThrowSpearBonusSpeed;
        private static ConfigEntry<int> ThrowSpearEnergyRegChance;
        private static ConfigEntry<float> ThrowSpearMaxRange;
        private static ConfigEntry<int> ThrowSpearStaggerChance;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BlockEnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("BlockEnergyRegenerationChance", "%"), 70,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point when blocking an enemy.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BlockStaggerChance = config.Bind(category, Configs.GenerateConfigKey("BlockStaggerChance", "%"), 25,
                new ConfigDescription("Chance to stagger an enemy when blocking its attack with a tower shield.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusBlockArmorShieldBase = config.Bind(category, Configs.GenerateConfigKey("BonusBlockArmorShieldBase"), 5.0f,
                new ConfigDescription("Determines how much additional block armor is given to the player's shields at demigod skill level zero.",
                new AcceptableValueRange<float>(0.0f, 50.0f), Configs.IsAdminOnlyAndAdvanced));

            BonusBlockArmorShieldPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusBlockArmorShieldPerLevel"), 0.1f,
                new ConfigDescription("Determines how much additional block armor is given to the player's shields per demigod skill level.",
                new AcceptableValueRange<float>(0.0f, 5.0f), Configs.IsAdminOnlyAndAdvanced));

            SkillBlockingXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillBlockingXpModifier", "%"), 300,
                new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            SkillSpearsXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillSpearsXpModifier", "%"), 150,
                new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            ThrowSpearBonusDamage = config.Bind(category, Configs.GenerateConfigKey("ThrowSpearBonusDamage", "%"), 70,
                new ConfigDescription("Bonus, as a percentage, to the damage caused by a thrown spear.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            ThrowSpearBonusSpeed = config.Bind(category, Configs.GenerateConfigKey("ThrowSpearBonusSpeed", "%"), 30,
                new ConfigDescription("Bonus, as a percentage, to the speed of a thrown spear.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            ThrowSpearEnergyRegChance = config.Bind(category, Configs.GenerateConfigKey("ThrowSpearEnergyRegChance", "%"), 70,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever a thrown spear hits an enemy.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            ThrowSpearMaxRange = config.Bind(category, Configs.GenerateConfigKey("ThrowSpearMaxRange"), 100.0f,
                new ConfigDescription("Maximum distance in meters from the player before a thrown spear returns to inventory. Set to 0 to disable distance-based returns.",
                new AcceptableValueRange<float>(0.0f, float.MaxValue), Configs.IsAdminOnlyAndAdvanced));

            ThrowSpearStaggerChance = config.Bind(category, Configs.GenerateConfigKey("ThrowSpearStaggerChance", "%"), 40,
                new ConfigDescription("Determines the chance, as a percentage, of staggering an enemy when throwing a spear at it.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Marked non-serialized; holds only projectiles this instance has tracked. An entry is
        /// removed once it has hit, is gone, or has been returned.
        /// </summary>
        [NonSerialized]
        private readonly List<Projectile> thrownSpears = new();

        public AttributeValkyrie()
        {
        }

        public AttributeValkyrie(object properties) :
            base(properties)
        {
        }

        public AttributeValkyrie(Player owner, Demigod demigod, object properties) :
            base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            if (NorseDemigods.LocalizationVersion >= 130)
            {
                return Helper.SafeFormat(base.GetTooltip(),
                    BonusBlockArmorShieldBase.Value,
                    BonusBlockArmorShieldPerLevel.Value,
                    BlockEnergyRegenerationChance.Value,
                    BlockStaggerChance.Value,
                    ThrowSpearBonusDamage.Value * Helper.GetDamageModifier(),
                    ThrowSpearBonusSpeed.Value,
                    ThrowSpearStaggerChance.Value,
                    ThrowSpearEnergyRegChance.Value);
            }

            return Helper.SafeFormat(base.GetTooltip(),
                    BonusBlockArmorShieldBase.Value,
                    BonusBlockArmorShieldPerLevel.Value,
                    BlockEnergyRegenerationChance.Value,
                    BlockStaggerChance.Value);
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetBonusBlockArmor().ToString("0"));
        }

        public override void OnBlocking(HitData hit)
        {
            // Both checks are needed below: the attacker is what gets staggered, and the left
            // item's shared data is read for the stagger condition.
            if (hit.GetAttacker() != null &&
                Owner.m_leftItem != null)
            {
                // A chance of 0 skips the roll, and no energy is granted while a draining ability
                // is active. With 70 the roll passes when the random value is at most 0.7.
                if (BlockEnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0.0f, 1.0f) <= BlockEnergyRegenerationChance.Value / 100.0f)
                {
                    Demigod.DemigodStatusEffect.AddEnergy(1);
                }

                // The stagger roll runs only for left items whose timed block bonus is at most
                // 1.0. The attacker is staggered along the reversed hit direction.
                if (Owner.m_leftItem.m_shared.m_timedBlockBonus <= 1.0f && UnityEngine.Random.Range(0.0f, 1.0f) <= BlockStaggerChance.Value / 100.0f)
                {
                    hit.GetAttacker().Stagger(hit.m_dir * -1);
                }
            }
            base.OnBlocking(hit);
        }

        public void ModifyWeaponSharedData(ItemData.SharedData modifiedData, in ItemData.SharedData originalData)
        {
            // Both values are derived from originalData, so repeated calls do not stack. For
            // example, 70% bonus damage with a damage modifier of 1.0 makes the multiplier 1.7
            // times the original.
            modifiedData.m_secondaryAttack.m_damageMultiplier = originalData.m_secondaryAttack.m_damageMultiplier * GetThrowSpearDamageModifier();
            modifiedData.m_secondaryAttack.m_projectileVel = originalData.m_secondaryAttack.m_projectileVel * GetThrowSpearSpeedModifier();
        }

        public void OnProjectileHitEnemy(Character victim, UnityEngine.Vector3 hitPoint)
        {
            if (ThrowSpearEnergyRegChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0.0f, 1.0f) <= ThrowSpearEnergyRegChance.Value / 100.0f)
            {
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }

            // Bosses are never staggered. The push direction points from the hit point toward the
            // victim's center.
            if (ThrowSpearStaggerChance.Value > 0 && !victim.IsBoss() && UnityEngine.Random.Range(0.0f, 1.0f) <= ThrowSpearStaggerChance.Value / 100.0f)
            {
                victim.Stagger((victim.GetCenterPoint() - hitPoint).normalized);
            }
        }

        public float GetThrowSpearDamageModifier()
        {
            // Total multiplier, unlike the Hunter fractions: 70 with a damage modifier of 1.0
            // gives 0.7 + 1 = 1.7.
            return ThrowSpearBonusDamage.Value / 100.0f * Helper.GetDamageModifier() + 1.0f;
        }

        public float GetThrowSpearSpeedModifier()
        {
            // 30 gives a velocity multiplier of 1.3.
            return ThrowSpearBonusSpeed.Value / 100.0f + 1.0f;
        }

        public float GetBonusBlockArmor(float skillLevel)
        {
            // Worked example: a base of 5 plus 0.1 × level 37 gives 8.7, which is floored to 8.
            return UnityEngine.Mathf.Floor(BonusBlockArmorShieldBase.Value + BonusBlockArmorShieldPerLevel.Value * skillLevel);
        }

        public float GetBonusBlockArmor()
        {
            // Uses the owner's demigod skill level. Unlike the Wolf Fur armor there is no
            // heavy-armor check.
            return GetBonusBlockArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetSkillBlockingExperienceModifier()
        {
            return SkillBlockingXpModifier.Value / 100.0f;
        }

        public float GetSkillSpearsExperienceModifier()
        {
            return SkillSpearsXpModifier.Value / 100.0f;
        }

        public void TrackSpear(Projectile projectile)
        {
            // The item is tagged before tracking starts, so the owner ID travels with the item
            // even if it is later found as a drop rather than through this list.
            SaveSpearData(projectile.m_spawnItem, Owner);
            thrownSpears.Add(projectile);
        }

        public override void Update(float dt)
        {
            // Runs a non-forced recall pass on every update. dt is not used and base.Update is not
            // called.
            RecallSpears(false);
        }

        public override void OnPlayerDisconnecting()
        {
            RecallSpears(true);
        }

        public override void OnPlayerTeleporting()
        {
            RecallSpears(true);
        }

        /// <summary>
        /// Iterates backwards so that RemoveAt does not shift entries that have not been visited
        /// yet.
        /// </summary>
        private void RecallSpears(bool recallAll)
        {
            for (int i = thrownSpears.Count - 1; i >= 0; i -= 1)
            {
                Projectile spear = thrownSpears[i];
                // Spears that hit, no longer exist or lost their item are only dropped from
                // tracking; this loop does not return them.
                if (spear == null || spear.m_didHit || spear.m_spawnItem == null)
                {
                    thrownSpears.RemoveAt(i);
                    continue;
                }

                // Only the network owner of the projectile returns it. Other spears stay tracked
                // and are checked again on later passes.
                if (!spear.m_nview.IsValid() || !spear.m_nview.IsOwner())
                    continue;

                // A max range of 0 turns distance-based returns off completely.
                bool outOfRange = ThrowSpearMaxRange.Value > 0.0f && UnityEngine.Vector3.Distance(Owner.transform.position, spear.transform.position) >= ThrowSpearMaxRange.Value;
                // A non-forced pass returns a spear only when it is out of range or its ttl is in
                // (0, 1]. For example, a ttl of 0.5 returns the spear, while 3.0 waits; a ttl of 0
                // or less never triggers on its own.
                if (!recallAll && !outOfRange && (spear.m_ttl <= 0.0f || spear.m_ttl > 1.0f))
                    continue;

                ItemData itemData = spear.m_spawnItem;
                // The tag is removed first so that the spear, once in an inventory or on the
                // floor, is no longer treated as a thrown spear by TryReturnSpear.
                itemData.m_customData.Remove(CustomDataKey);
                if (Owner.GetInventory().AddItem(itemData))
                {
                    // Try to equip it again
                    if (itemData.IsWeapon() && 
                        Owner.m_rightItem == null && Owner.m_hiddenRightItem == null && 
                        (Owner.m_leftItem == null || !Owner.m_leftItem.IsTwoHanded()) &&
                        (Owner.m_hiddenLeftItem == null || !Owner.m_hiddenLeftItem.IsTwoHanded()))
                    {
                        // Re-equips only a weapon when both right slots, including the hidden one,
                        // are empty and neither left slot holds a two-handed item.
                        Owner.EquipItem(itemData, false);
                    }
                }
                else
                {
                    // No space in inventory, throw on floor
                    ItemDrop.DropItem(itemData, 1, Owner.transform.position + UnityEngine.Vector3.up, UnityEngine.Quaternion.identity);
                }

                // Destroy ownerless spear
                spear.m_spawnItem = null;
                // The spawn item is cleared before destruction so the destroyed projectile no
                // longer holds the item that was just returned or dropped.
                ZNetScene.instance.Destroy(spear.gameObject);

                thrownSpears.RemoveAt(i);
            }
        }

        /// <summary>
        /// Acts only on spear drops tagged for the local player, and only when the inventory can
        /// take the whole stack. Otherwise it leaves the drop untouched.
        /// </summary>
        public static void TryReturnSpear(ItemDrop item)
        {
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared.m_skillType != SkillType.Spears)
                return;

            Player player = LoadSpearData(item.m_itemData);
            if (player == null || player != Player.m_localPlayer || !player.GetInventory().CanAddItem(item.m_itemData, item.m_itemData.m_stack))
                return;

            // If the drop cannot be picked up yet, ownership is requested and the call ends; a
            // later call can then complete the pickup.
            if (!item.CanPickup(false))
            {
                item.RequestOwn();
                return;
            }

            // The tag is removed only after a successful pickup, so a failed pickup leaves the
            // drop eligible for another try.
            if (player.Pickup(item.gameObject, true, false))
            {
                item.m_itemData.m_customData.Remove(CustomDataKey);
            }
        }

        public static void SaveSpearData(ItemData itemData, Player player)
        {
            // Package layout is a ushort version followed by a long player ID, stored as Base64.
            // LoadSpearData reads the fields in the same order.
            ZPackage package = new();
            package.Write(DataVersion);
            package.Write(player.GetPlayerID());

            // An existing tag is overwritten, so a spear thrown again is retagged for the current
            // thrower.
            if (itemData.m_customData.ContainsKey(CustomDataKey))
                itemData.m_customData[CustomDataKey] = package.GetBase64();
            else
                itemData.m_customData.Add(CustomDataKey, package.GetBase64());
        }

        public static Player LoadSpearData(ItemData itemData)
        {
            if (itemData.m_customData.ContainsKey(CustomDataKey))
            {
                // Version 2 returns a player only when the stored ID matches the local player.
                // Version 1 resolves its ZDOID to any Player object in the scene. Any other
                // version, or no tag at all, yields null.
                ZPackage package = new(itemData.m_customData[CustomDataKey]);
                ushort version = package.ReadUShort();
                if (version == DataVersion)
                {
                    long playerId = package.ReadLong();
                    Player player = Player.m_localPlayer;
                    if (player != null && player.GetPlayerID() == playerId)
                    {
                        return player;
                    }
                }
                else if (version == 1)
                {
                    ZDOID playerZDOId = package.ReadZDOID();
                    UnityEngine.GameObject playerObj = ZNetScene.instance.FindInstance(playerZDOId);
                    if (playerObj != null && playerObj.TryGetComponent(out Player player))
                    {
                        return player;
                    }
                }
            }

            return null;
        }
    }
}
