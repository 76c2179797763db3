/*
 * Holds the valkyrie demigod's shield and spear bonuses: block armor that grows with skill, energy
 * regain and a stagger chance on blocks, stronger and faster thrown spears that may regain energy
 * or stagger on hit, and spears that come back to their thrower. A thrown spear's item is stamped
 * with its owner in custom data and its projectile is tracked. Each Update recalls tracked spears
 * that are too far away or about to expire, or all of them on disconnect or teleport. It returns
 * them to the slot they were thrown from and tries to re-equip them. Spears that landed as item
 * drops come back through the static TryReturnSpear, which resolves the owner from the same custom
 * data.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeValkyrie : DemigodAttribute
    {
        /// <summary>
        /// Key in the item's custom data that holds the thrower's record. Its presence marks a
        /// spear as thrown, and it is removed once the spear is back.
        /// </summary>
        public const string CustomDataKey = "NorseDemigodProjectile";
        /// <summary>
        /// Version written with each record; LoadSpearData also reads the older version 1 layout.
        /// </summary>
        public const ushort DataVersion = 2;

        [System.NonSerialized]
        private ItemDrop.ItemData pendingEquipSpear;

        // configs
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

        private static void SetupConfigs(ConfigFile config, string category) {
            BlockEnergyRegenerationChance = config.Bind<int>(category, Configs.GenerateConfigKey("BlockEnergyRegenerationChance", unit: "%"), 70, new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point when blocking an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            BlockStaggerChance = config.Bind<int>(category, Configs.GenerateConfigKey("BlockStaggerChance", unit: "%"), 25, new ConfigDescription("Chance to stagger an enemy when blocking its attack with a tower shield.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            BonusBlockArmorShieldBase = config.Bind<float>(category, Configs.GenerateConfigKey("BonusBlockArmorShieldBase"), 5.0f, new ConfigDescription("Determines how much additional block armor is given to the player's shields at demigod skill level zero.", new AcceptableValueRange<float>(0f, 50f), Configs.IsAdminOnlyAndAdvanced));
            BonusBlockArmorShieldPerLevel = config.Bind<float>(category, Configs.GenerateConfigKey("BonusBlockArmorShieldPerLevel"), 0.1f, new ConfigDescription("Determines how much additional block armor is given to the player's shields per demigod skill level.", new AcceptableValueRange<float>(0f, 5f), Configs.IsAdminOnlyAndAdvanced));
            SkillBlockingXpModifier = config.Bind<int>(category, Configs.GenerateConfigKey("SkillBlockingXpModifier", unit: "%"), 300, new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));
            SkillSpearsXpModifier = config.Bind<int>(category, Configs.GenerateConfigKey("SkillSpearsXpModifier", unit: "%"), 150, new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));
            ThrowSpearBonusDamage = config.Bind<int>(category, Configs.GenerateConfigKey("ThrowSpearBonusDamage", unit: "%"), 70, new ConfigDescription("Bonus, as a percentage, to the damage caused by a thrown spear.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            ThrowSpearBonusSpeed = config.Bind<int>(category, Configs.GenerateConfigKey("ThrowSpearBonusSpeed", unit: "%"), 30, new ConfigDescription("Bonus, as a percentage, to the speed of a thrown spear.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            ThrowSpearEnergyRegChance = config.Bind<int>(category, Configs.GenerateConfigKey("ThrowSpearEnergyRegChance", unit: "%"), 70, new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever a thrown spear hits an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            ThrowSpearMaxRange = config.Bind<float>(category, Configs.GenerateConfigKey("ThrowSpearMaxRange"), 100f, new ConfigDescription("Maximum distance in meters from the player before a thrown spear returns to inventory. Set to 0 to disable distance-based returns.", new AcceptableValueRange<float>(0f, float.MaxValue), Configs.IsAdminOnlyAndAdvanced));
            ThrowSpearStaggerChance = config.Bind<int>(category, Configs.GenerateConfigKey("ThrowSpearStaggerChance", unit: "%"), 40, new ConfigDescription("Determines the chance, as a percentage, of staggering an enemy when throwing a spear at it.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        [System.NonSerialized]
        private readonly List<Projectile> thrownSpears = new List<Projectile>();

        public AttributeValkyrie() { }

        public AttributeValkyrie(object properties) : base(properties) { }

        public AttributeValkyrie(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip() {
            if (NorseDemigods.LocalizationVersion >= 130) {
                return Helper.SafeFormat(base.GetTooltip(), BonusBlockArmorShieldBase.Value, BonusBlockArmorShieldPerLevel.Value,
                    BlockEnergyRegenerationChance.Value, BlockStaggerChance.Value, ThrowSpearBonusDamage.Value * Helper.GetDamageModifier(),
                    ThrowSpearBonusSpeed.Value, ThrowSpearStaggerChance.Value, ThrowSpearEnergyRegChance.Value);
            }
            else {
                return Helper.SafeFormat(base.GetTooltip(), BonusBlockArmorShieldBase.Value, BonusBlockArmorShieldPerLevel.Value,
                    BlockEnergyRegenerationChance.Value, BlockStaggerChance.Value);
            }
        }

        public override string GetStatusTooltip() {
            // The bonus is floored before formatting, so "0" shows a whole number.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetBonusBlockArmor().ToString("0"));
        }

        public override void OnBlocking(HitData hit) {
            // Both effects need an attacker and something in the left hand, since the shield's
            // data is read below.
            if (hit.GetAttacker() != null && Owner.m_leftItem != null) {
                if (BlockEnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0f, 1f) <= BlockEnergyRegenerationChance.Value / 100f) {
                    Demigod.DemigodStatusEffect.AddEnergy(1);
                }

                // Stagger is limited to left-hand items with a timed block bonus of at most 1 and never
                // applies to bosses. The stagger direction is the reverse of the hit direction.
                if (Owner.m_leftItem.m_shared.m_timedBlockBonus <= 1f && !(hit.GetAttacker().IsBoss()) && UnityEngine.Random.Range(0f, 1f) <= BlockStaggerChance.Value / 100f) {
                    hit.GetAttacker().Stagger(hit.m_dir * -1);
                }
            }

            base.OnBlocking(hit);
        }

        /// <summary>
        /// Values are derived from the original data so they don't compound. A 70% damage bonus
        /// with damage modifier 1 gives a multiplier of 1.7, and a 30% speed bonus gives a
        /// projectile velocity of 1.3 times the original.
        /// </summary>
        public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData) {
            modifiedData.m_secondaryAttack.m_damageMultiplier = originalData.m_secondaryAttack.m_damageMultiplier * GetThrowSpearDamageModifier();
            modifiedData.m_secondaryAttack.m_projectileVel = originalData.m_secondaryAttack.m_projectileVel * GetThrowSpearSpeedModifier();
        }

        public void OnProjectileHitEnemy(Character victim, Vector3 hitPoint)
        {
            if (ThrowSpearEnergyRegChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0f, 1f) <= ThrowSpearEnergyRegChance.Value / 100f) {
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }

            // Bosses are never staggered. The direction points from the hit point to the victim's
            // center, so the victim is pushed along the line of impact.
            if (ThrowSpearStaggerChance.Value > 0 && !(victim.IsBoss()) && UnityEngine.Random.Range(0f, 1f) <= ThrowSpearStaggerChance.Value / 100f) {
                victim.Stagger((victim.GetCenterPoint() - hitPoint).normalized);
            }
        }

        public float GetThrowSpearDamageModifier() {
            return (ThrowSpearBonusDamage.Value / 100f * Helper.GetDamageModifier()) + 1f;
        }

        public float GetThrowSpearSpeedModifier() {
            return (ThrowSpearBonusSpeed.Value / 100f) + 1f;
        }

        public float GetBonusBlockArmor(float skillLevel) {
            // Base plus per-level bonus, floored: at skill 37 with the defaults, floor(5 + 0.1 ×
            // 37) = floor(8.7) = 8.
            return Mathf.Floor(BonusBlockArmorShieldBase.Value + (BonusBlockArmorShieldPerLevel.Value * skillLevel));
        }

        public float GetBonusBlockArmor() {
            return GetBonusBlockArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetSkillBlockingExperienceModifier() {
            return SkillBlockingXpModifier.Value / 100f;
        }

        public float GetSkillSpearsExperienceModifier() {
            return SkillSpearsXpModifier.Value / 100f;
        }

        public void TrackSpear(Projectile projectile) {
            // The item is stamped with the owner before the projectile is tracked, so a spear that
            // lands as a drop can still be matched to its thrower.
            SaveSpearData(projectile.m_spawnItem, Owner);
            thrownSpears.Add(projectile);
        }

        public override void Update(float dt) {
            // Recall comes first, so a spear returned this frame gets an immediate equip attempt.
            RecallSpears(false);
            TryEquipReturnedSpear();
        }

        public override void OnPlayerDisconnecting() {
            // Passing true recalls every owned spear whatever its range or remaining lifetime, so
            // none stay behind when the player leaves or teleports.
            RecallSpears(true);
        }

        public override void OnPlayerTeleporting() {
            RecallSpears(true);
        }

        private void RecallSpears(bool recallAll) {
            // Iterates backwards so RemoveAt doesn't shift entries not yet visited.
            for (int i = thrownSpears.Count - 1; i >= 0; i--) {
                Projectile projectile = thrownSpears[i];
                // Spears that hit something or no longer carry their item are dropped from
                // tracking and left to the game.
                if (projectile == null || projectile.m_didHit || projectile.m_spawnItem == null) {
                    thrownSpears.RemoveAt(i);
                    continue;
                }

                // Only the client that owns the projectile's network object may recall it; others
                // stay tracked and are checked again next frame.
                if (!projectile.m_nview.IsValid() || !projectile.m_nview.IsOwner()) {
                    continue;
                }

                // A max range of 0 turns off distance recall. Lifetime counts as about to expire
                // only when m_ttl is in (0, 1]: 0.5 qualifies, while 0 or 5 do not.
                bool outOfRange = ThrowSpearMaxRange.Value > 0f && Vector3.Distance(Owner.transform.position, projectile.transform.position) >= ThrowSpearMaxRange.Value;
                bool aboutToExpire = !(projectile.m_ttl <= 0f || projectile.m_ttl > 1f);
                if (!recallAll && !outOfRange && !aboutToExpire) {
                    continue;
                }

                ItemDrop.ItemData spear = projectile.m_spawnItem;
                // The slot is read before AddItem, which may place the spear elsewhere, so it can
                // be moved back to where it was thrown from.
                Vector2i thrownSlot = spear.m_gridPos;
                // Removing the key stops the spear from still counting as thrown once it is back.
                spear.m_customData.Remove(CustomDataKey);
                if (Owner.GetInventory().AddItem(spear)) {
                    MoveToThrownSlot(Owner.GetInventory(), spear, thrownSlot);
                    pendingEquipSpear = spear;
                    TryEquipReturnedSpear();
                }
                else {
                    // With no room in the inventory, the spear is dropped just above the owner
                    // instead of being lost.
                    ItemDrop.DropItem(spear, 1, Owner.transform.position + Vector3.up, Quaternion.identity);
                }

                // The projectile's reference to the spear is cleared before its object is
                // destroyed over the network and its tracking entry removed.
                projectile.m_spawnItem = null;
                ZNetScene.instance.Destroy(projectile.gameObject);
                thrownSpears.RemoveAt(i);
            }
        }

        private void TryEquipReturnedSpear() {
            if (pendingEquipSpear == null) {
                return;
            }

            // These cases can't be resolved by waiting, so the pending spear is given up: the
            // owner is dead, the spear has left the inventory or isn't a weapon, the right hand is
            // occupied (even hidden), or a two-handed item holds the left hand.
            if (Owner.IsDead()
                || !Owner.GetInventory().ContainsItem(pendingEquipSpear)
                || !pendingEquipSpear.IsWeapon()
                || Owner.m_rightItem != null
                || Owner.m_hiddenRightItem != null
                || (Owner.m_leftItem != null && Owner.m_leftItem.IsTwoHanded())
                || (Owner.m_hiddenLeftItem != null && Owner.m_hiddenLeftItem.IsTwoHanded())) {
                pendingEquipSpear = null;
                return;
            }

            // Attacks and dodges are temporary, so the spear stays pending and Update retries it.
            if (Owner.InAttack() || Owner.InDodge()) {
                return;
            }

            Owner.EquipItem(pendingEquipSpear, false);
            pendingEquipSpear = null;
        }

        public static void TryReturnSpear(ItemDrop item) {
            // Only spear item drops are considered.
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared.m_skillType != Skills.SkillType.Spears) {
                return;
            }

            Player player = LoadSpearData(item.m_itemData);
            // Only a spear owned by the local player is returned, and only when the whole stack
            // fits.
            if (player == null || player != Player.m_localPlayer || !player.GetInventory().CanAddItem(item.m_itemData, item.m_itemData.m_stack)) {
                return;
            }

            // A drop that can't be picked up yet requests network ownership and exits; a later
            // call can finish the return.
            if (!item.CanPickup()) {
                item.RequestOwn();
                return;
            }

            // The slot is captured before Pickup, which may place the item elsewhere.
            Vector2i thrownSlot = item.m_itemData.m_gridPos;
            if (player.Pickup(item.gameObject, autoequip: true, dragdrop: false)) {
                MoveToThrownSlot(player.GetInventory(), item.m_itemData, thrownSlot);
                item.m_itemData.m_customData.Remove(CustomDataKey);
                // Re-equipping goes through the player's valkyrie attribute, so it obeys the same
                // hand and attack rules as recalled spears.
                if (Helper.TryGetDemigodAttribute<AttributeValkyrie>(player, out AttributeValkyrie valkyrie)) {
                    valkyrie.pendingEquipSpear = item.m_itemData;
                    valkyrie.TryEquipReturnedSpear();
                }
            }
        }

        private static void MoveToThrownSlot(Inventory inventory, ItemDrop.ItemData item, Vector2i thrownSlot) {
            // The move is skipped if the item is already there, the slot is outside the grid, or
            // the slot is occupied. For example, a spear thrown from (3,0) that lands in (5,2)
            // moves back only while (3,0) is empty.
            if (item.m_gridPos == thrownSlot
                || thrownSlot.x < 0
                || thrownSlot.y < 0
                || thrownSlot.x >= inventory.GetWidth()
                || thrownSlot.y >= inventory.GetHeight()
                || inventory.GetItemAt(thrownSlot.x, thrownSlot.y) != null) {
                return;
            }

            item.m_gridPos = thrownSlot;
            // Changed() signals that the layout was edited, since the grid position was set
            // directly.
            inventory.Changed();
        }

        public static void SaveSpearData(ItemDrop.ItemData itemData, Player player) {
            // The version is written before the player ID; LoadSpearData reads them in this same
            // order.
            ZPackage package = new ZPackage();
            package.Write(DataVersion);
            package.Write(player.GetPlayerID());

            // An existing record is overwritten, so rethrowing the same spear replaces its owner
            // stamp.
            if (itemData.m_customData.ContainsKey(CustomDataKey)) {
                itemData.m_customData[CustomDataKey] = package.GetBase64();
            }
            else {
                itemData.m_customData.Add(CustomDataKey, package.GetBase64());
            }
        }

        public static Player LoadSpearData(ItemDrop.ItemData itemData) {
            if (itemData.m_customData.ContainsKey(CustomDataKey)) {
                ZPackage package = new ZPackage(itemData.m_customData[CustomDataKey]);
                ushort dataVersion = package.ReadUShort();
                // A version 2 record resolves only to the local player with a matching ID; any
                // other thrower gives null.
                if (dataVersion == DataVersion) {
                    long playerID = package.ReadLong();
                    Player localPlayer = Player.m_localPlayer;
                    if (localPlayer == null || localPlayer.GetPlayerID() != playerID) {
                        return null;
                    }

                    return localPlayer;
                }

                // A version 1 record stores a network object ID and resolves to whatever player
                // instance has it, not only the local one. Missing keys and unknown versions fall
                // through to null.
                if (dataVersion == 1) {
                    ZDOID characterID = package.ReadZDOID();
                    GameObject playerObject = ZNetScene.instance.FindInstance(characterID);
                    if (playerObject != null && playerObject.TryGetComponent(out Player playerComponent)) {
                        return playerComponent;
                    }
                }
            }

            return null;
        }
    }
}
