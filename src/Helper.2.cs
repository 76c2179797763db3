/*
 * Static helpers for the demigod mod's gameplay code, built around one lookup. TryGetDemigod finds
 * a player's Demigod component, reusing and refreshing Cache.MyDemigod for the local player. The
 * attribute, property, ability, status-effect and modifier helpers all go through that lookup.
 * Area helpers apply one shared HitData to characters, destructibles and rock areas in a radius,
 * changing its point and direction for each target, while the crosshair, surface and spawn-point
 * helpers build on Unity physics casts. Spawning and destroying use networked calls when
 * ZNetScene.instance exists and plain Unity calls when it doesn't, and DestroyFx pairs with
 * RPC_DestroyFx so every client runs the same cleanup.
 */
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods
{
    public static class Helper
    {
        /// <summary>
        /// Returns the player's Demigod component as T. For the local player, Cache.MyDemigod is
        /// returned directly when its runtime type is T or derives from T. Otherwise the component
        /// is fetched, and if it is found for the local player it is stored in the cache so later
        /// calls skip the lookup. A null player gives false with demigod null.
        /// </summary>
        public static bool TryGetDemigod<T>(Player player, out T demigod) where T : Demigod
        {
            demigod = null;
            if (player != null)
            {
                // check if it's already cached in memory
                if (player == Player.m_localPlayer && Cache.MyDemigod != null)
                {
                    // Both checks are needed because IsSubclassOf is false when the two types are
                    // equal. Together they accept T and any subclass, so asking for the base
                    // Demigod always matches the cached value.
                    if (Cache.MyDemigod.GetType() == typeof(T) || Cache.MyDemigod.GetType().IsSubclassOf(typeof(T)))
                    {
                        demigod = (T)Cache.MyDemigod;
                        return true;
                    }
                }
                // otherwise fetches the component reference and updates the cache
                if (player.TryGetComponent(out demigod) && player == Player.m_localPlayer)
                {
                    Cache.MyDemigod = demigod;
                }
            }
            return demigod != null;
        }
        /// <summary>
        /// Looks for the player's status effect of type T in two steps. It first checks the
        /// demigod's own DemigodStatusEffect, accepting T or a subclass, and then falls back to the
        /// player's SEMan, looked up by key.
        /// </summary>
        public static bool TryGetDemigodStatusEffect<T>(Player player, out T demigodStatusEffect) where T : SE_Demigod
        {
            // try from the demigod first
            if (TryGetDemigod(player, out Demigod demigod))
            {
                if (demigod.DemigodStatusEffect != null && (demigod.DemigodStatusEffect.GetType() == typeof(T) || demigod.DemigodStatusEffect.GetType().IsSubclassOf(typeof(T))))
                {
                    demigodStatusEffect = (T)demigod.DemigodStatusEffect;
                    return true;
                }
            }
            // try from this player
            if (player != null && !player.IsDead() && player.GetSEMan() != null)
            {
                // The key is the stable hash of T's class name, so this fallback only finds
                // effects registered under exactly that name. A subclass stored under its own name
                // is not found when asking for the base type.
                int seKey = typeof(T).Name.GetStableHashCode();
                if (player.GetSEMan().HaveStatusEffect(seKey))
                {
                    demigodStatusEffect = (T)player.GetSEMan().GetStatusEffect(seKey);
                    return demigodStatusEffect != null;
                }
            }
            demigodStatusEffect = null;
            return false;
        }
        /// <summary>
        /// Default attributes are searched before dynamic ones, so when both dictionaries hold the
        /// same type the default entry wins. Keys are exact types, so asking for a base attribute
        /// type does not find a derived attribute stored under its own type. A missing demigod or
        /// dictionary gives false with attribute null.
        /// </summary>
        public static bool TryGetDemigodAttribute<T>(Player player, out T attribute) where T : DemigodAttribute
        {
            if (TryGetDemigod(player, out Demigod demigod))
            {
                if (demigod.DefaultAttributes != null && demigod.DefaultAttributes.TryGetValue(typeof(T), out DemigodAttribute defaultAttribue))
                {
                    attribute = (T)defaultAttribue;
                    return true;
                }
                if (demigod.DynamicAttributes != null && demigod.DynamicAttributes.TryGetValue(typeof(T), out DemigodAttribute dynamicAttribute))
                {
                    attribute = (T)dynamicAttribute;
                    return true;
                }
            }
            attribute = null;
            return false;
        }
        /// <summary>
        /// Same lookup order as the generic overload, but keyed by a runtime Type. IsSubclassOf
        /// rejects DemigodAttribute itself and any unrelated type before the demigod is fetched.
        /// </summary>
        public static bool TryGetDemigodAttribute(Player player, Type attributeType, out DemigodAttribute attribute)
        {
            if (attributeType.IsSubclassOf(typeof(DemigodAttribute)) && TryGetDemigod(player, out Demigod demigod))
            {
                if (demigod.DefaultAttributes != null && demigod.DefaultAttributes.TryGetValue(attributeType, out DemigodAttribute defaultAttribue))
                {
                    attribute = defaultAttribue;
                    return true;
                }
                if (demigod.DynamicAttributes != null && demigod.DynamicAttributes.TryGetValue(attributeType, out DemigodAttribute dynamicAttribute))
                {
                    attribute = dynamicAttribute;
                    return true;
                }
            }
            attribute = null;
            return false;
        }
        /// <summary>
        /// Looks up a data property keyed by exactly typeof(T). Gives false when the player has no
        /// demigod, no property dictionary or no matching entry.
        /// </summary>
        public static bool TryGetDemigodProperty<T>(Player player, out T property) where T : DemigodDataProperty
        {
            if (TryGetDemigod(player, out Demigod demigod) && demigod.Properties != null && demigod.Properties.TryGetValue(typeof(T), out DemigodDataProperty prop))
            {
                property = (T)prop;
                return true;
            }
            property = null;
            return false;
        }
        /// <summary>
        /// Same pattern for abilities: an exact-type key in demigod.Abilities, with false on any
        /// missing step.
        /// </summary>
        public static bool TryGetDemigodAbility<T>(Player player, out T ability) where T : DemigodAbility
        {
            if (TryGetDemigod(player, out Demigod demigod) && demigod.Abilities != null && demigod.Abilities.TryGetValue(typeof(T), out DemigodAbility abl))
            {
                ability = (T)abl;
                return true;
            }
            ability = null;
            return false;
        }
        /// <summary>
        /// Chooses which special attack stands in for the secondary attack of the given weapon
        /// skill. Nothing is chosen while the configured ignore hotkey's main key is held or its
        /// shortcut reports pressed. The order of preference is the air attack, then the blocking
        /// attack, then the regular one, and each later search runs only if the earlier ones found
        /// nothing.
        /// </summary>
        public static bool TryGetSecondaryAttackAbility(Player player, Skills.SkillType skillType, out DemigodAbility ability)
        {
            ability = null;
            if (TryGetDemigod(player, out Demigod demigod))
            {
                if (!Input.GetKey(Configs.HotkeyIgnoreSpecialAttack.Value.MainKey) && !Configs.HotkeyIgnoreSpecialAttack.Value.IsPressed())
                {
                    if (IsPlayerAirborne(player))
                    {
                        // The air attack is matched on ability type alone, with no skill filter,
                        // so any weapon can trigger it. The blocking and regular searches also
                        // require skillType to be in the ability's SkillTypes. When several
                        // abilities match, FirstOrDefault takes the first in the dictionary's
                        // enumeration order.
                        ability = demigod.Abilities.Values.FirstOrDefault(x => x.AbilityParameters.AbilityType == DemigodAbility.AbilityType.SPECIAL_ATTACK_AIR);
                    }
                    if (ability == null && player.IsBlocking())
                    {
                        ability = demigod.Abilities.Values.FirstOrDefault(x => x.AbilityParameters.AbilityType == DemigodAbility.AbilityType.SPECIAL_ATTACK_BLOCKING && x.AbilityParameters.SkillTypes.Contains(skillType));
                    }
                    if (ability == null)
                    {
                        ability = demigod.Abilities.Values.FirstOrDefault(x => x.AbilityParameters.AbilityType == DemigodAbility.AbilityType.SPECIAL_ATTACK && x.AbilityParameters.SkillTypes.Contains(skillType));
                    }
                }
            }
            return ability != null;
        }
        /// <summary>
        /// Finds the nearest player within radius of point who has attribute T. Characters are
        /// sorted by distance from point, so the first match is the closest, and non-player
        /// characters are skipped. Example: a player at 3 m without T and a player at 5 m with T
        /// yields the one at 5 m.
        /// </summary>
        public static bool FindClosestPlayerWithAttribute<T>(Vector3 point, float radius, out Player player, out T attribute) where T : DemigodAttribute
        {
            List<Character> charactersNearby = [];
            Character.GetCharactersInRange(point, radius, charactersNearby);
            charactersNearby = charactersNearby.OrderBy(x => Vector3.Distance(point, x.transform.position)).ToList();
            foreach (var character in charactersNearby)
            {
                if (character is Player p && TryGetDemigodAttribute(p, out T t))
                {
                    player = p;
                    attribute = t;
                    return true;
                }
            }
            player = null;
            attribute = default;
            return false;
        }
        /// <summary>
        /// Derives the entity's names from its runtime class name. At most one leading "Attribute"
        /// or "Ability" is stripped, checked in that order. Example: AttributeInfusedAbilities
        /// gives ConfigName "infusedabilities" and, when GetName() returns null or empty,
        /// DisplayName Configs.GenerateConfigKey("InfusedAbilities"). A class with neither prefix
        /// keeps its full name, lowercased, as ConfigName.
        /// </summary>
        public static void SetupDemigodEntity(IDemigodEntity entity)
        {
            entity.ClassName = entity.GetType().Name;
            var prefixLength = 0;
            foreach (var prefix in new[] { "Attribute", "Ability" })
            {
                if (entity.ClassName.StartsWith(prefix))
                {
                    prefixLength = prefix.Length;
                    break;
                }
            }
            entity.ConfigName = entity.ClassName.Remove(0, prefixLength).ToLowerInvariant();
            var name = entity.GetName();
            entity.DisplayName = !string.IsNullOrEmpty(name) ? name : Configs.GenerateConfigKey(entity.GetType().Name.Remove(0, prefixLength));
        }
        /// <summary>
        /// True when the demigod holds AttributeInfusedAbilities among its dynamic attributes or is
        /// a DemigodSaiyan. With no demigod, the &amp;&amp; short-circuits and both checks are
        /// skipped.
        /// </summary>
        public static bool AreAbilitiesInfused(Player player)
        {
            TryGetDemigod(player, out Demigod demigod);
            return demigod != null && (demigod.DynamicAttributes.ContainsKey(typeof(AttributeInfusedAbilities)) || demigod is DemigodSaiyan);
        }
        /// <summary>
        /// Returns true as soon as one ability is both active and energy-draining; an empty ability
        /// set gives false.
        /// </summary>
        public static bool IsAnyDrainingAbilityActive(Demigod demigod)
        {
            foreach (var ability in demigod.Abilities.Values)
            {
                if (ability.IsActive && ability.DrainsEnergy)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether the demigod skill has reached the cap for the player's progress tier.
        /// Tiers are scanned from the last index down to 1, and the highest-index tier whose trophy
        /// the player owns decides alone; a cap of 0 or less means that tier has no cap. Example:
        /// with tiers 0 to 3, owning only tier 2's trophy with a cap of 30, level 35 returns true.
        /// With that cap at 0 it returns false, and tier 0 is not consulted.
        /// </summary>
        public static bool IsDemigodSkillCapped(Player player)
        {
            if (Configs.EnableSkillDemigodCap.Value)
            {
                var trophies = player.GetTrophies();
                var demigodLevel = player.GetSkillLevel(NorseDemigods.Instance.SkillDemigod);
                var isMatched = false;
                // The loop stops at i > 0, so the base tier is never matched by trophy; it is
                // handled after the loop as the fallback.
                for (var i = Configs.SkillDemigodCapSettings.Length - 1; i > 0; i--)
                {
                    if (trophies.Contains(Configs.SkillDemigodCapSettings[i].TrophyName))
                    {
                        if (Configs.SkillDemigodCap[i].Value > 0 && demigodLevel >= Configs.SkillDemigodCap[i].Value)
                        {
                            return true;
                        }
                        isMatched = true;
                        break;
                    }
                }
                if (!isMatched && Configs.SkillDemigodCap[0].Value > 0 && demigodLevel >= Configs.SkillDemigodCap[0].Value)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True if any listed state keeps the player from acting. Encumbrance is ignored by
        /// default, while being off the ground and swimming count unless their ignore flags are
        /// set.
        /// </summary>
        public static bool IsPlayerBusy(Player player, bool ignoreEncumbered = true, bool ignoreFlying = false, bool ignoreSwimming = false)
        {
            return player.InAttack() || player.InDodge() || (!ignoreSwimming && player.IsSwimming()) || player.IsKnockedBack() || player.IsStaggering() || player.InMinorAction() || !player.CanMove()
                   || (!ignoreEncumbered && player.IsEncumbered()) || (!ignoreFlying && !player.IsOnGround());
        }
        /// <summary>
        /// True while any of five elemental damage-over-time status effects is present.
        /// </summary>
        public static bool IsPlayerTakingActiveDamage(Player player)
        {
            return player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectBurning)
                || player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFrost)
                || player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectLightning)
                || player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison)
                || player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFreezing);
        }
        /// <summary>
        /// Requires the player to be off the ground and not sitting, plus one of three conditions:
        /// at least 1 unit above the last ground point, m_lastGroundTouch at 1 or more, or falling
        /// faster than 5 units per second with m_lastGroundTouch at 0.2 or more. The last case lets
        /// a fast fall count before the other thresholds are reached.
        /// </summary>
        public static bool IsPlayerAirborne(Player player)
        {
            return (!player.IsOnGround() && !player.IsSitting()
                    && (player.transform.position.y >= (player.m_lastGroundPoint.y + 1f) || player.m_lastGroundTouch >= 1f || (player.m_body.linearVelocity.y <= -5f && player.m_lastGroundTouch >= 0.2f)));
        }
        /// <summary>
        /// True when the right hand holds the player's built-in unarmed weapon, or with
        /// includeFistWeapons any weapon using the Unarmed skill, and the left hand is empty. With
        /// includeShields any left-hand item is accepted, not only shields. Having no current
        /// weapon gives false.
        /// </summary>
        public static bool IsPlayerUnarmed(Player player, bool includeFistWeapons = false, bool includeShields = false)
        {
            if (player.GetCurrentWeapon() != null)
            {
                var rightItem = player.GetCurrentWeapon();
                var leftItem = player.m_leftItem;
                if (rightItem != null)
                {
                    if (rightItem == player.m_unarmedWeapon.m_itemData || (includeFistWeapons && rightItem.m_shared.m_skillType == Skills.SkillType.Unarmed))
                    {
                        if (leftItem == null || includeShields)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// One-handed weapons, both two-handed types and torches count as melee; every other item
        /// type returns false.
        /// </summary>
        public static bool IsPlayerUsingMeleeWeapon(Player player)
        {
            return player.GetCurrentWeapon().m_shared.m_itemType switch
            {
                ItemDrop.ItemData.ItemType.OneHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft or ItemDrop.ItemData.ItemType.Torch => true,
                _ => false,
            };
        }
        /// <summary>
        /// Counts the helmet, chest and leg pieces whose movement modifier is below -0.045, giving
        /// 0 to 3. Example: a chest piece at -0.05 counts, a helmet at -0.04 does not.
        /// </summary>
        public static int PlayerWearingHeavyArmorCount(Player player)
        {
            const float condition = 0.045f;
            var count = 0;
            if (player.m_helmetItem != null && player.m_helmetItem.m_shared.m_movementModifier < -condition) count++;
            if (player.m_chestItem != null && player.m_chestItem.m_shared.m_movementModifier < -condition) count++;
            if (player.m_legItem != null && player.m_legItem.m_shared.m_movementModifier < -condition) count++;
            return count;
        }
        /// <summary>
        /// Null inputs give false, and a character is never its own enemy. Beyond the game's own
        /// hostility check, two players who both have PvP on count as enemies only when
        /// EnablePvpForAbilities is on.
        /// </summary>
        public static bool AreCharactersEnemies(Character attacker, Character victim)
        {
            return attacker != null && victim != null && attacker != victim
                   && (BaseAI.IsEnemy(attacker, victim)
                       || (Configs.EnablePvpForAbilities.Value && attacker.IsPlayer() && attacker.IsPVPEnabled() && victim.IsPlayer() && victim.IsPVPEnabled()));
        }
        public static float ApplyDamageModifiers(float damage)
        {
            return damage;
        }
        /// <summary>
        /// Speed is only written when it differs from 1, so a call with the default leaves whatever
        /// animator speed was set before.
        /// </summary>
        public static void TriggerAnim(Humanoid humanoid, string anim, float speed = 1.0f)
        {
            humanoid.m_currentAttack = null;
            humanoid.m_zanim.StopAllCoroutines();
            humanoid.m_zanim.SetTrigger(anim);
            if (speed != 1.0f)
            {
                humanoid.m_zanim.SetSpeed(speed);
            }
        }
        /// <summary>
        /// Restores weapons hidden by HideWeaponsWithoutAnim; callers pass back the items they
        /// saved. Both hidden slots are cleared even when only one item is given. The left item is
        /// equipped before the right, and the visual equipment is refreshed once at the end.
        /// Passing two nulls returns without touching the hidden slots.
        /// </summary>
        public static void ReEquipWeaponsWithoutAnim(Player player, ItemDrop.ItemData leftItem, ItemDrop.ItemData rightItem)
        {
            if (leftItem == null && rightItem == null) return;
            // cleanup cached hidden weapons
            player.m_hiddenLeftItem = null;
            player.m_hiddenRightItem = null;
            // re-equip actual weapons if any
            // EquipItem() will always run the equipping animation, so we do this other trick to bypass it
            if (leftItem != null)
            {
                player.EquipItem(leftItem, true);
            }
            if (rightItem != null)
            {
                player.EquipItem(rightItem, true);
            }
            player.SetupVisEquipment(player.m_visEquipment, false);
        }
        /// <summary>
        /// Unequips both hands, parks each item in the matching hidden slot, then refreshes the
        /// visuals once. Each item is read into a local before UnequipItem, so the hidden slot
        /// receives the item that was being held. Pairs with ReEquipWeaponsWithoutAnim.
        /// </summary>
        public static void HideWeaponsWithoutAnim(Player player)
        {
            // EquipItem() and UnequipItem() will always run the equipping/unequipping animations, so we do this trick to bypass it
            if (player.m_leftItem != null)
            {
                var leftItem = player.m_leftItem;
                player.UnequipItem(player.m_leftItem, true);
                player.m_hiddenLeftItem = leftItem;
            }
            if (player.m_rightItem != null)
            {
                var rightItem = player.m_rightItem;
                player.UnequipItem(player.m_rightItem, true);
                player.m_hiddenRightItem = rightItem;
            }
            player.SetupVisEquipment(player.m_visEquipment, false);
        }
        /// <summary>
        /// Applies one HitData to every hostile target within radius of its m_point and returns the
        /// summed blockable damage dealt to characters; destructibles and birds add nothing to the
        /// total. The HitData is shared and changed during the call (hit type, point, direction and
        /// collider), so callers shouldn't rely on those values afterwards.
        /// </summary>
        public static float DoAreaDamage(HitData hitData, float radius, bool includeCharacters = true, bool includeDestructibles = false, bool includeBirds = false,
                                         bool staggerEnemies = false, Character characterToIgnore = null, Character characterToAdd = null)
        {
            // hitPoint is captured here because m_point is overwritten with each target's position
            // below. Every distance and direction uses this original centre.
            var source = hitData.GetAttacker();
            var hitPoint = hitData.m_point;
            if (source != null)
            {
                if (source is Player)
                {
                    // players cannot hurt other players in AoE unless is custom PvP
                    hitData.m_hitType = HitData.HitType.PlayerHit;
                }
                else
                {
                    // monsters cannot hurt players in AoE unless is custom PvP
                    hitData.m_hitType = HitData.HitType.EnemyHit;
                }
            }
            var totalDamageDealt = 0f;
            if (includeCharacters)
            {
                List<Character> charactersNearby = [];
                Character.GetCharactersInRange(hitPoint, radius, charactersNearby);
                // With no attacker, every character other than characterToIgnore is hit, players
                // included. With an attacker, only characters that AreCharactersEnemies accepts
                // are hit.
                var isEnemyCharacter = new Func<Character, bool>(character => character != characterToIgnore && (hitData.GetAttacker() == null || AreCharactersEnemies(hitData.GetAttacker(), character)));
                // characterToAdd lets a target outside the radius be hit. The Contains check keeps
                // it from being hit twice when it is already in range.
                if (characterToAdd != null && !charactersNearby.Contains(characterToAdd))
                {
                    charactersNearby.Add(characterToAdd);
                }
                foreach (var character in charactersNearby)
                {
                    if (isEnemyCharacter(character))
                    {
                        // The direction points from the blast centre to each target's centre, so
                        // knockback and stagger push outward.
                        hitData.m_dir = (character.GetCenterPoint() - hitPoint).normalized;
                        hitData.m_point = character.GetCenterPoint();
                        character.Damage(hitData);
                        if (staggerEnemies && !character.IsBoss()) character.Stagger(hitData.m_dir);
                        // Read from the shared HitData after Damage, so the total sums whatever
                        // the HitData holds after each hit.
                        totalDamageDealt += hitData.GetTotalBlockableDamage();
                    }
                }
            }
            if (includeDestructibles || includeBirds)
            {
                HashSet<GameObject> processedObjects = [];
                foreach (var hitCollider in Physics.OverlapSphere(hitPoint, radius, Cache.LayerMaskDestructibles, QueryTriggerInteraction.UseGlobal))
                {
                    // Colliders whose top lies below the terrain height are skipped, so buried
                    // objects are not hit through the ground.
                    Heightmap.GetHeight(hitCollider.bounds.max, out float groundHeight);
                    if (hitCollider.bounds.max.y >= groundHeight)
                    {
                        var go = Projectile.FindHitObject(hitCollider);
                        // FindHitObject maps a collider to its hit object, and processedObjects
                        // keeps an object with several colliders from being damaged more than
                        // once.
                        if (go != null && !processedObjects.Contains(go))
                        {
                            var destructible = go.GetComponent<IDestructible>();
                            // Pickables and ships are excluded even though they implement
                            // IDestructible.
                            if (destructible != null && !go.TryGetComponent<Pickable>(out _) && !go.TryGetComponent<Ship>(out _))
                            {
                                var randomBird = go.GetComponent<RandomFlyingBird>();
                                // Birds and other destructibles are enabled separately, by
                                // includeBirds and includeDestructibles.
                                if ((randomBird == null && includeDestructibles) || (randomBird != null && includeBirds))
                                {
                                    hitData.m_dir = (go.transform.position - hitPoint).normalized;
                                    hitData.m_point = hitCollider.bounds.center;
                                    hitData.m_hitCollider = hitCollider;
                                    destructible.Damage(hitData);
                                    processedObjects.Add(go);
                                }
                            }
                        }
                    }
                }
            }
            return totalDamageDealt;
        }
        /// <summary>
        /// Damages rocks in two passes and returns how many MineRock5 hit areas were struck. The
        /// first pass hits each destructible that spawns a MineRock5 when destroyed, and the second
        /// hits individual areas of MineRock5 objects. processedObjects ensures each object is
        /// handled at most once across both passes.
        /// </summary>
        public static int DoRockDamage(HitData hitData, float radius)
        {
            var hitPoint = hitData.m_point;
            HashSet<GameObject> processedObjects = [];
            // process prioritized rock destructible
            foreach (var hitCollider in Physics.OverlapSphere(hitPoint, radius, Cache.LayerMaskDestructibles, QueryTriggerInteraction.UseGlobal))
            {
                var go = Projectile.FindHitObject(hitCollider);
                if (go != null && !processedObjects.Contains(go))
                {
                    var destructible = go.GetComponent<Destructible>();
                    if (destructible != null && destructible.m_spawnWhenDestroyed != null && destructible.m_spawnWhenDestroyed.GetComponent<MineRock5>() != null)
                    {
                        hitData.m_hitCollider = hitCollider;
                        hitData.m_point = hitCollider.bounds.center;
                        hitData.m_dir = (go.transform.position - hitPoint).normalized;
                        destructible.Damage(hitData);
                        processedObjects.Add(go);
                    }
                }
            }
            var damagedCount = 0;
            // process rest of the destructibles
            foreach (var hitCollider in Physics.OverlapSphere(hitPoint, radius, Cache.LayerMaskDestructibles, QueryTriggerInteraction.UseGlobal))
            {
                var go = Projectile.FindHitObject(hitCollider);
                if (go != null && !processedObjects.Contains(go))
                {
                    var mineRock = go.GetComponent<MineRock5>();
                    if (mineRock != null)
                    {
                        // Areas are only damaged when the hit's tool tier meets the rock's minimum
                        // tool tier.
                        if (mineRock.m_hitAreas != null && hitData.m_toolTier >= (int)mineRock.m_minToolTier)
                        {
                            for (var j = 0; j < mineRock.m_hitAreas.Count; j++)
                            {
                                if (mineRock.m_hitAreas[j].m_health > 0f && mineRock.m_hitAreas[j].m_collider != null)
                                {
                                    // For each living area, the first mesh vertex that is within
                                    // radius and above ground decides the hit, and the break
                                    // limits each area to one hit. Example: an area with a vertex
                                    // 2 units from hitPoint, radius 3, above ground, takes one hit
                                    // and adds 1 to the count.
                                    var vertices = (mineRock.m_hitAreas[j].m_collider as MeshCollider).sharedMesh.vertices;
                                    for (var i = 0; i < vertices.Length; i++)
                                    {
                                        var worldPoint = mineRock.m_hitAreas[j].m_collider.transform.TransformPoint(vertices[i]);
                                        if (Vector3.Distance(hitPoint, worldPoint) <= radius)
                                        {
                                            Heightmap.GetHeight(worldPoint, out float groundHeight);
                                            if (worldPoint.y > groundHeight)
                                            {
                                                hitData.m_hitCollider = hitCollider;
                                                // m_point stays at the blast centre here, unlike the
                                                // first pass, which uses the collider's centre.
                                                hitData.m_point = hitPoint;
                                                hitData.m_dir = (worldPoint - hitPoint).normalized;
                                                mineRock.DamageArea(j, hitData);
                                                damagedCount++;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The object is marked processed whether or not it was a MineRock5 or took
                    // damage.
                    processedObjects.Add(go);
                }
            }
            return damagedCount;
        }
        /// <summary>
        /// Heals every non-enemy in radius by healAmount. That includes the caster, since a
        /// character is never its own enemy, and with a null caster it includes every character in
        /// range. The return is healAmount times the number healed, not the health actually
        /// restored: three allies healed for 20 give 60 even if some were already at full health.
        /// </summary>
        public static float DoAreaHealing(Character caster, Vector3 center, float radius, float healAmount)
        {
            var totalHealedAmount = 0f;
            List<Character> charactersNearby = [];
            Character.GetCharactersInRange(center, radius, charactersNearby);
            foreach (var character in charactersNearby)
            {
                if (!AreCharactersEnemies(caster, character))
                {
                    character.Heal(healAmount);
                    totalHealedAmount += healAmount;
                }
            }
            return totalHealedAmount;
        }
        /// <summary>
        /// Config values are percentages: 150 becomes 1.5.
        /// </summary>
        public static float GetDamageModifier()
        {
            return (Configs.SpecialDamageModifier.Value / 100f);
        }
        public static float GetDamageModifier(Player owner)
        {
            // Multiplies the global modifier by the owner's AttributeInfusedLiquidFrost damage
            // modifier, or by 1 without that attribute. Example: a config of 120 and an attribute
            // value of 1.5 give 1.8.
            return GetDamageModifier() * (TryGetDemigodAttribute(owner, out AttributeInfusedLiquidFrost fogridAttr) ? fogridAttr.GetDamageModifier() : 1f);
        }
        public static float GetHealingModifier(Player owner)
        {
            // Same pattern as the damage modifier, using the attribute's healing modifier.
            return GetHealingModifier() * (TryGetDemigodAttribute(owner, out AttributeInfusedLiquidFrost fogridAttr) ? fogridAttr.GetHealingModifier() : 1f);
        }
        public static float GetHealingModifier()
        {
            return ((float)Configs.SpecialHealingModifier.Value / 100f);
        }
        public static float GetMovementSpeedModifier()
        {
            return ((float)Configs.SpecialMovementSpeedModifier.Value / 100f);
        }
        public static float GetJumpForceModifier()
        {
            return ((float)Configs.SpecialJumpForceModifier.Value / 100f);
        }
        public static float GetAttackSpeedModifier()
        {
            return ((float)Configs.SpecialAttackSpeedModifier.Value / 100f);
        }
        /// <summary>
        /// Summon damage stacks three factors: the global config, AttributeInfusedLiquidFrost and
        /// AttributeInfusedMorgenHeart, each counting as 1 when absent.
        /// </summary>
        public static float GetSummonDamageModifier(Player owner)
        {
            return GetDamageModifier(owner) * (TryGetDemigodAttribute(owner, out AttributeInfusedMorgenHeart morgenAttr) ? morgenAttr.GetDamageModifier() : 1f);
        }
        /// <summary>
        /// Unlike summon damage, summon health ignores the global config and uses only the
        /// AttributeInfusedMorgenHeart modifier.
        /// </summary>
        public static float GetSummonHealthModifier(Player owner)
        {
            return TryGetDemigodAttribute(owner, out AttributeInfusedMorgenHeart morgenAttr) ? morgenAttr.GetHealthModifier() : 1f;
        }
        /// <summary>
        /// A multiplier applied only when a non-player attacker hits a player; every other pairing
        /// returns 1. Bosses use the larger table: on "Expert" a regular monster gives 1.75 and a
        /// boss 2.5. A null attacker with a player victim uses the regular table, and a difficulty
        /// string not listed leaves the value at 1.
        /// </summary>
        public static float GetDifficultyDamageModifier(Character attacker, Character victim)
        {
            var damageModifier = 1f;
            if (attacker is not Player && victim is Player)
            {
                if (attacker == null || !attacker.IsBoss())
                {
                    switch (Configs.Difficulty.Value)
                    {
                        case "Novice": damageModifier = 1.25f; break;
                        case "Adept": damageModifier = 1.5f; break;
                        case "Expert": damageModifier = 1.75f; break;
                        case "Elite": damageModifier = 2f; break; // keeps showing red text
                        case "Hardcore": damageModifier = 2f; break; // keeps showing red text
                        case "Insane": damageModifier = 2f; break; // keeps showing red text
                    }
                }
                else
                {
                    switch (Configs.Difficulty.Value)
                    {
                        case "Novice": damageModifier = 1.5f; break;
                        case "Adept": damageModifier = 2f; break;
                        case "Expert": damageModifier = 2.5f; break;
                        case "Elite": damageModifier = 3f; break; // keeps showing red text
                        case "Hardcore": damageModifier = 3f; break; // keeps showing red text
                        case "Insane": damageModifier = 3f; break; // keeps showing red text
                    }
                }
            }
            return damageModifier;
        }
        /// <summary>
        /// Aims from the camera along its forward axis. The centre raycast must hit something
        /// within maxRange; otherwise the result is false with a zero point and null collider.
        /// After that, world hits from a thin sphere cast and character hits from a wider one
        /// compete, and the one closest to the camera wins. With no sphere-cast hits, the exact ray
        /// point is used with a null collider.
        /// </summary>
        public static bool FindCrosshairTarget(Player player, float maxRange, out HitInfo hitInfo, float radiusWorld = 0.2f, float radiusCharacters = 0.5f)
        {
            // direct hit
            if (Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out var centeredHit, maxRange, Cache.LayerMaskEverything))
            {
                var exactHit = centeredHit.point;
                List<HitInfo> hits = [];
                // world projection, better aim
                if (radiusWorld > 0f)
                {
                    foreach (var hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusWorld, GameCamera.instance.transform.forward, maxRange,
                                                              Cache.LayerMaskEnvironment))
                    {
                        hits.Add(new HitInfo(hit.point, hit.collider));
                    }
                }
                // characters projection, lock on
                if (radiusCharacters > 0f)
                {
                    foreach (var hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusCharacters, GameCamera.instance.transform.forward, maxRange,
                                                              Cache.LayerMaskCharacters))
                    {
                        var go = Projectile.FindHitObject(hit.collider);
                        // The player's own object is left out, so the aim never locks onto the
                        // caster.
                        if (go != null && go != player.gameObject)
                        {
                            hits.Add(new HitInfo(hit.point, hit.collider));
                        }
                    }
                }
                // if we have more than one, keep the closest one
                if (hits.Count > 1)
                {
                    var closestIndex = 0;
                    // Only a strictly closer hit replaces the current choice, so ties keep the
                    // earlier entry, and world hits come before character hits.
                    for (var i = 1; i < hits.Count; i++)
                    {
                        if (Vector3.Distance(GameCamera.instance.transform.position, hits[i].Target) < Vector3.Distance(GameCamera.instance.transform.position, hits[closestIndex].Target))
                        {
                            closestIndex = i;
                        }
                    }
                    hitInfo = hits[closestIndex];
                }
                else if (hits.Count == 1)
                {
                    hitInfo = hits[0];
                }
                else
                {
                    hitInfo = new HitInfo(exactHit, null);
                }
                return true;
            }
            hitInfo = new HitInfo(Vector3.zero, null);
            return false;
        }
        /// <summary>
        /// Runs the same casts as FindCrosshairTarget but returns every hit, world hits first and
        /// then characters, unsorted. Returns true only when at least one sphere-cast hit exists,
        /// since a centre-ray hit alone is not enough. The list is always assigned, even on false.
        /// </summary>
        public static bool FindCrosshairTargets(Player player, float maxRange, out List<HitInfo> hitInfoList, float radiusWorld = 0.2f, float radiusCharacters = 0.5f)
        {
            hitInfoList = [];
            // direct hit
            if (Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out _, maxRange, Cache.LayerMaskEverything))
            {
                // world projection, better aim
                if (radiusWorld > 0f)
                {
                    foreach (var hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusWorld, GameCamera.instance.transform.forward, maxRange,
                                                              Cache.LayerMaskEnvironment))
                    {
                        hitInfoList.Add(new HitInfo(hit.point, hit.collider));
                    }
                }
                // characters projection, lock on
                if (radiusCharacters > 0f)
                {
                    foreach (var hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusCharacters, GameCamera.instance.transform.forward, maxRange,
                                                              Cache.LayerMaskCharacters))
                    {
                        var go = Projectile.FindHitObject(hit.collider);
                        if (go != null && go != player.gameObject)
                        {
                            hitInfoList.Add(new HitInfo(hit.point, hit.collider));
                        }
                    }
                }
                if (hitInfoList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Pairs a world point with the collider that produced it. Collider is null when the point
        /// comes from the centre ray alone or when no target was found.
        /// </summary>
        public struct HitInfo
        {
            public Vector3 Target { get; set; }
            public Collider Collider { get; set; }
            public HitInfo(Vector3 target, Collider collider)
            {
                Target = target;
                Collider = collider;
            }
        }
        /// <summary>
        /// Decides whether a special attack should spare resources because combat is nearby. It
        /// only applies outdoors when ProtectResourcesFromCollateralDamage is on. Characters are
        /// gathered within the larger of the two radii around origin. An enemy within
        /// radiusFromOrigin of origin triggers protection; one within radiusFromPlayer of the
        /// player does so only if it is a MonsterAI targeting that player.
        /// </summary>
        public static bool PreventSpecialDamageToResources(Player player, Vector3 origin, float radiusFromOrigin = 10f, float radiusFromPlayer = 6f)
        {
            if (Configs.ProtectResourcesFromCollateralDamage.Value && !player.InInterior())
            {
                List<Character> charactersNearby = [];
                Character.GetCharactersInRange(origin, Mathf.Max(radiusFromOrigin, radiusFromPlayer), charactersNearby);
                foreach (var character in charactersNearby)
                {
                    if (AreCharactersEnemies(player, character))
                    {
                        var distanceFromOrigin = Vector3.Distance(character.transform.position, origin);
                        var distanceFromPlayer = Vector3.Distance(character.transform.position, player.transform.position);
                        if (distanceFromOrigin <= radiusFromOrigin)
                        {
                            return true;
                        }
                        if (distanceFromPlayer <= radiusFromPlayer)
                        {
                            if (character.GetBaseAI() is MonsterAI monsterAi && monsterAi.m_targetCreature == player)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        public static void RemoveTarget(MonsterAI monsterAI)
        {
            // The synced target id and both local target references are cleared together, so
            // neither keeps the old target.
            monsterAI.SetTargetInfo(ZDOID.None);
            monsterAI.m_targetCreature = null;
            monsterAI.m_targetStatic = null;
            monsterAI.m_timeSinceAttacking = 0f;
            monsterAI.m_updateTargetTimer = 5f;
        }
        /// <summary>
        /// Replaces a named child model inside an item prefab in ObjectDB. GetComponentsInChildren
        /// returns the root first, so the loop starts at 1 to skip it. Only the first child with
        /// the matching name is replaced, by a new instance under the same parent. Returns false
        /// when no prefab or child matches.
        /// </summary>
        public static bool ReplaceItemDropModel(string itemDropPrefab, string objectToBeReplaced, GameObject modelPrefab)
        {
            foreach (var prefab in ObjectDB.instance.m_items)
            {
                if (prefab != null && prefab.name == itemDropPrefab)
                {
                    var components = prefab.transform.GetComponentsInChildren<Transform>(true);
                    for (var i = 1; i < components.Length; i++)
                    {
                        var child = components[i];
                        if (child != null && child.gameObject.name == objectToBeReplaced)
                        {
                            // for items JVLmodels isn't working unless destroy and spawn it again
                            DestroyGameObject(child.gameObject);
                            UnityEngine.Object.Instantiate(modelPrefab, child.parent);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Tries each name in order with transform.Find and returns the first child that exists and
        /// is itself active; an inactive match is skipped in favour of later names. A null parent
        /// gives null.
        /// </summary>
        public static GameObject FindChild(GameObject parent, string[] possibleNames)
        {
            if (parent != null)
            {
                for (var i = 0; i < possibleNames.Length; i++)
                {
                    var child = parent.transform.Find(possibleNames[i]);
                    if (child != null && child.gameObject.activeSelf)
                    {
                        return child.gameObject;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Casts straight down from referencePosition for up to maxHeight units, which defaults to
        /// unlimited, so only a surface below is found. Water counts only when requested. On a
        /// miss, closestPoint is zero and the result is false.
        /// </summary>
        public static bool FindSurface(Vector3 referencePosition, out Vector3 closestPoint, bool includeWater = false, float maxHeight = float.PositiveInfinity)
        {
            if (Physics.Raycast(referencePosition, Vector3.down, out var hit, maxHeight, includeWater ? Cache.LayerMaskEnvWithWater : Cache.LayerMaskEnvironment))
            {
                closestPoint = hit.point;
                return true;
            }
            closestPoint = Vector3.zero;
            return false;
        }
        /// <summary>
        /// Exponential ease-out between start and target. Progress is (1 - e^(-s·t)) / (1 -
        /// e^(-s)), which is 0 at t = 0 and exactly 1 at t = 1. Example with sharpness 6 at the
        /// halfway point: 0.950 / 0.998 ≈ 0.953, so about 95% of the distance is covered in half
        /// the time. Elapsed time past travelTime stays at the target, and a travelTime of 0 or
        /// less jumps straight there.
        /// </summary>
        public static Vector3 GetEaseOutPosition(Vector3 start, Vector3 target, float elapsedTime, float travelTime, float sharpness = 6f)
        {
            if (travelTime <= 0f) return target;
            var t = Mathf.Clamp01(elapsedTime / travelTime);
            var normalizer = 1f - Mathf.Exp(-sharpness);
            var easedProgress = (1f - Mathf.Exp(-sharpness * t)) / normalizer;
            return Vector3.Lerp(start, target, easedProgress);
        }
        /// <summary>
        /// The time derivative of GetEaseOutPosition's curve. With sharpness 6, it starts at about
        /// 6.02 times (target - start) / travelTime and decays to about 0.015 times that at the
        /// end. Because t is clamped, it keeps that end value after travelTime rather than dropping
        /// to zero. A travelTime of 0 or less gives zero.
        /// </summary>
        public static Vector3 GetEaseOutVelocity(Vector3 start, Vector3 target, float elapsedTime, float travelTime, float sharpness = 6f)
        {
            if (travelTime <= 0f) return Vector3.zero;
            var t = Mathf.Clamp01(elapsedTime / travelTime);
            var normalizer = 1f - Mathf.Exp(-sharpness);
            var easedVelocity = sharpness * Mathf.Exp(-sharpness * t) / normalizer;
            return (target - start) * (easedVelocity / travelTime);
        }
        /// <summary>
        /// Places a spawn point along direction from referencePosition. If the ray hits the
        /// environment within range, the point is pulled back from the hit by half of
        /// spawnObjectRadius; otherwise it sits at full range. Example: range 10, a hit at 8 and a
        /// radius of 1 give 7.5 units along direction. direction should be a unit vector, because
        /// the hit distance is multiplied by it.
        /// </summary>
        public static bool GetSpawnPoint(Vector3 referencePosition, Vector3 direction, float range, float spawnObjectRadius, float maxSpawnHeightDifference,
                                         out Vector3 spawnPoint, bool includeWater = false)
        {
            var foundCollider = Physics.Raycast(referencePosition, direction, out var finalHit, range, includeWater ? Cache.LayerMaskEnvWithWater : Cache.LayerMaskEnvironment);
            spawnPoint = referencePosition + direction * (foundCollider ? finalHit.distance - spawnObjectRadius / 2f : range);
            // With a positive height limit, the point is dropped onto ground found within that
            // distance below it. If no ground is found the result is false, though spawnPoint
            // still holds the position before the drop. A limit of 0 or less skips this step and
            // always succeeds.
            if (maxSpawnHeightDifference > 0f)
            {
                if (Physics.Raycast(spawnPoint, Vector3.down, out var groundHit, maxSpawnHeightDifference, includeWater ? Cache.LayerMaskEnvWithWater : Cache.LayerMaskEnvironment))
                {
                    spawnPoint = new Vector3(spawnPoint.x, groundHit.point.y, spawnPoint.z);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// With a network scene present, the prefab is instantiated directly. Without one, a prefab
        /// carrying a ZNetView is swapped for a cached copy stripped of its networking components.
        /// </summary>
        public static GameObject SpawnGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject spawnedObject = null;
            if (ZNetScene.instance != null)
            {
                spawnedObject = UnityEngine.Object.Instantiate(prefab, position, rotation);
            }
            else
            {
                if (prefab.TryGetComponent(typeof(ZNetView), out _))
                {
                    spawnedObject = UnityEngine.Object.Instantiate(GetOfflinePrefab(prefab), position, rotation);
                }
                else
                {
                    spawnedObject = UnityEngine.Object.Instantiate(prefab, position, rotation);
                }
            }
            return spawnedObject;
        }
        /// <summary>
        /// Spawns at the parent's world position and rotation, then parents the new object; its
        /// world position and rotation are kept.
        /// </summary>
        public static GameObject SpawnGameObject(GameObject prefab, Transform parent)
        {
            var gameObject = SpawnGameObject(prefab, parent.transform.position, parent.transform.rotation);
            gameObject.transform.SetParent(parent);
            return gameObject;
        }
        /// <summary>
        /// The string overloads resolve the prefab through ZNetScene.instance, so they need a
        /// network scene.
        /// </summary>
        public static GameObject SpawnGameObject(string prefab, Vector3 position, Quaternion rotation)
        {
            return SpawnGameObject(ZNetScene.instance.GetPrefab(prefab), position, rotation);
        }
        public static GameObject SpawnGameObject(string prefab, Transform parent)
        {
            var gameObject = SpawnGameObject(prefab, parent.transform.position, parent.transform.rotation);
            gameObject.transform.SetParent(parent);
            return gameObject;
        }
        public static AudioPlayer PlaySoundEffect(AudioClip audioClip, Vector3 position)
        {
            // The sound object is looked up in Resources.AudioClips for the clip, and the spawned
            // object's AudioPlayer is returned.
            return SpawnGameObject(GetSFXGameObject(audioClip), position, Quaternion.identity).GetComponent<AudioPlayer>();
        }
        public static AudioPlayer PlaySoundEffect(AudioClip audioClip, Transform parent)
        {
            return SpawnGameObject(GetSFXGameObject(audioClip), parent).GetComponent<AudioPlayer>();
        }
        /// <summary>
        /// Null is ignored. When a scene exists the object is destroyed through ZNetScene;
        /// otherwise plain Unity destruction is used.
        /// </summary>
        public static void DestroyGameObject(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }
            if (ZNetScene.instance != null)
            {
                ZNetScene.instance.Destroy(gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
        /// <summary>
        /// Starts removing an effect unless it already carries an FxDestroyer, which marks it as
        /// already being destroyed. A networked effect with a valid view is handled by an RPC sent
        /// to everybody through the local player's view, so each client runs RPC_DestroyFx on its
        /// own copy. Otherwise the cleanup runs locally.
        /// </summary>
        public static void DestroyFx(GameObject fx, bool forceStop = true, bool destroyParent = false)
        {
            if (fx != null && !fx.TryGetComponent<FxDestroyer>(out _))
            {
                var fxNetView = fx.GetComponent<ZNetView>();
                if (fxNetView != null && fxNetView.IsValid() && Player.m_localPlayer != null && Player.m_localPlayer.m_nview != null && Player.m_localPlayer.m_nview.IsValid())
                {
                    Player.m_localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-DestroyFx", fxNetView.GetZDO().m_uid, forceStop, destroyParent);
                }
                else
                {
                    ProcessDestroyFx(fx, forceStop, destroyParent);
                }
            }
        }
        /// <summary>
        /// Lights are destroyed at once, and the rest of the effect is handed to an FxDestroyer
        /// with the given flags. Adding that component also marks the object, so DestroyFx and
        /// RPC_DestroyFx skip it afterwards.
        /// </summary>
        public static void ProcessDestroyFx(GameObject fx, bool forceStop, bool destroyParent)
        {
            foreach (var light in fx.GetComponentsInChildren<Light>())
            {
                DestroyGameObject(light.gameObject);
            }
            var destroyer = fx.AddComponent<FxDestroyer>();
            destroyer.ForceStop = forceStop;
            destroyer.DestroyParent = destroyParent;
        }
        /// <summary>
        /// Returns a cached offline clone of the prefab, keyed by the stable hash of its name, so
        /// each prefab is cloned at most once. The clone gets an "_offline" suffix and has its
        /// ZNetView and ZSyncTransform removed.
        /// </summary>
        public static GameObject GetOfflinePrefab(GameObject prefab)
        {
            var prefabHash = prefab.name.GetStableHashCode();
            if (Cache.OfflinePrefabs.ContainsKey(prefabHash))
            {
                return Cache.OfflinePrefabs[prefabHash];
            }
            var cloneGameObject = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(prefab.name + "_offline", prefab);
            if (cloneGameObject.TryGetComponent<ZNetView>(out var netView))
            {
                UnityEngine.Object.Destroy(netView);
            }
            if (cloneGameObject.TryGetComponent<ZSyncTransform>(out var syncTransform))
            {
                UnityEngine.Object.Destroy(syncTransform);
            }
            Cache.OfflinePrefabs.Add(prefabHash, cloneGameObject);
            return cloneGameObject;
        }

        public static GameObject GetSFXGameObject(AudioClip audioClip)
        {
            // Returns null when the clip has no registered sound object.
            return Resources.AudioClips.Keys.Contains(audioClip) ? Resources.AudioClips[audioClip] : null;
        }
        /// <summary>
        /// Returns the modifiable SharedData for an item under a given ability, creating it on the
        /// first request. The first SharedData seen for each item name is kept for later
        /// restoration. Each name-and-ability key gets its own clone, created once, so changes made
        /// to it persist across calls and stay separate from the item's own SharedData object.
        /// </summary>
        public static ItemDrop.ItemData.SharedData GetCachedModifiedItemSharedData(ItemDrop.ItemData itemData, Type ability)
        {
            var key = Cache.GetCachedItemDataKey(itemData.m_shared.m_name, ability);
            if (!Cache.OriginalItemSharedDataDictionary.ContainsKey(itemData.m_shared.m_name))
            {
                // cache a copy as a reference for future restorations
                Cache.OriginalItemSharedDataDictionary.Add(itemData.m_shared.m_name, itemData.m_shared);
            }
            if (!Cache.ModifiedItemSharedDataDictionary.ContainsKey(key))
            {
                // cache a copy to be modified
                Cache.ModifiedItemSharedDataDictionary.Add(key, CloneItemSharedData(itemData.m_shared));
            }
            return Cache.ModifiedItemSharedDataDictionary[key];
        }
        /// <summary>
        /// The reflection copy is shallow, so reference fields would still point at the original's
        /// objects. m_attack and m_secondaryAttack are replaced with their own clones, so attack
        /// changes stay on the copy; other reference-typed fields remain shared.
        /// </summary>
        public static ItemDrop.ItemData.SharedData CloneItemSharedData(ItemDrop.ItemData.SharedData originalItemSharedData)
        {
            // cloning fields and properties recursively
            var clonedItemSharedData = CloneClassObject(originalItemSharedData);
            // manually cloning the member classes
            clonedItemSharedData.m_attack = originalItemSharedData.m_attack.Clone();
            clonedItemSharedData.m_secondaryAttack = originalItemSharedData.m_secondaryAttack.Clone();
            return clonedItemSharedData;
        }
        /// <summary>
        /// Creates a new T through its parameterless constructor, then copies every instance field,
        /// public and non-public, and every writable property. Values are copied as they are, so
        /// reference fields end up shared between the original and the clone.
        /// </summary>
        public static T CloneClassObject<T>(T originalObject) where T : class
        {
            var clonedObject = Activator.CreateInstance(typeof(T));
            foreach (var fieldInfo in originalObject.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                fieldInfo.SetValue(clonedObject, fieldInfo.GetValue(originalObject));
            }
            foreach (var propertyInfo in originalObject.GetType().GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(clonedObject, propertyInfo.GetValue(originalObject));
                }
            }
            return clonedObject as T;
        }
        /// <summary>
        /// Adds a component of the original's runtime type to destination. It copies only the
        /// fields and properties whose type is, or derives from, one of elementTypesToCopy, and
        /// everything else keeps the new component's defaults. Example: passing typeof(float)
        /// copies every float member and nothing else.
        /// </summary>
        public static T CopyComponent<T>(T original, GameObject destination, params Type[] elementTypesToCopy) where T : Component
        {
            var type = original.GetType();
            var copy = destination.AddComponent(type);
            foreach (var elem in type.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                foreach (var elemType in elementTypesToCopy)
                {
                    if (Jotunn.Utils.ReflectionHelper.IsSameOrSubclass(elem.FieldType, elemType))
                    {
                        elem.SetValue(copy, elem.GetValue(original));
                        break;
                    }
                }
            }
            foreach (var elem in type.GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                foreach (var elemType in elementTypesToCopy)
                {
                    if (Jotunn.Utils.ReflectionHelper.IsSameOrSubclass(elem.PropertyType, elemType))
                    {
                        elem.SetValue(copy, elem.GetValue(original));
                        break;
                    }
                }
            }
            return copy as T;
        }
        /// <summary>
        /// Never throws on a bad format: null or empty gives a placeholder, and a format error
        /// returns the raw format. Example: "{0} of {1}" with one argument is returned unchanged.
        /// </summary>
        public static string SafeFormat(string format, params object[] args)
        {
            try
            {
                if (string.IsNullOrEmpty(format))
                {
                    return "[Missing Format String]";
                }
                return string.Format(format, args);
            }
            catch
            {
                return format;
            }
        }
        /// <summary>
        /// Splits on commas and drops empty entries, but does not trim: "a,,b" gives [a, b] and "a,
        /// b" gives [a, " b"]. Only null fails; an empty string gives an empty list and true.
        /// </summary>
        public static bool StringToList(string stringToParse, ref List<string> result)
        {
            result = null;
            if (stringToParse != null)
            {
                result = stringToParse.Split([','], StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return result != null;
        }
        /// <summary>
        /// Parses comma-separated unsigned integers that must be strictly increasing. Entries that
        /// don't parse are skipped silently, but any value not greater than the previous one
        /// discards the whole result. Examples: "1, 5, 10" gives [1, 5, 10], "1,x,3" gives [1, 3]
        /// and "1,5,5" gives false. Null or empty input gives false.
        /// </summary>
        public static bool StringToUIntegersInSequence(string stringToParse, ref List<uint> result)
        {
            result = null;
            if (!string.IsNullOrEmpty(stringToParse))
            {
                var split = stringToParse.Split(',');
                result = [];
                for (var i = 0; i < split.Length; i++)
                {
                    if (uint.TryParse(split[i].Trim(), out var integer))
                    {
                        if (result.Count == 0 || integer > result[result.Count - 1])
                        {
                            result.Add(integer);
                        }
                        else
                        {
                            result = null;
                            break;
                        }
                    }
                }
            }
            return result != null;
        }
        /// <summary>
        /// Parses "name:quantity" pairs such as "Wood:10, Stone:5" into a dictionary. A malformed
        /// pair, empty name, repeated name or quantity below 1 discards everything and returns
        /// false. A trailing comma also fails, because the empty last entry has no colon.
        /// </summary>
        public static bool StringToRecipe(string stringToParse, ref Dictionary<string, int> result)
        {
            result = null;
            if (!string.IsNullOrEmpty(stringToParse))
            {
                var split = stringToParse.Split(',');
                result = [];
                for (var i = 0; i < split.Length; i++)
                {
                    var split2 = split[i].Split(':');
                    if (split2.Length == 2)
                    {
                        var item = split2[0].Trim();
                        if (!string.IsNullOrEmpty(item) && !result.ContainsKey(item) && int.TryParse(split2[1].Trim(), out var quantity) && quantity > 0)
                        {
                            result.Add(item, quantity);
                        }
                        else
                        {
                            result = null;
                            break;
                        }
                    }
                    else
                    {
                        result = null;
                        break;
                    }
                }
            }
            return result != null;
        }
        /// <summary>
        /// Searches the plugin folder and its subfolders for NorseDemigods.dll and returns the
        /// directory of the first match. Returns null if the plugin path is unset or doesn't exist,
        /// or if no such file is found.
        /// </summary>
        public static string GetModFolder()
        {
            return BepInEx.Paths.PluginPath == null ? null : new System.IO.DirectoryInfo(BepInEx.Paths.PluginPath) is var directory && directory.Exists
                      ? System.IO.Directory.GetFiles(directory.FullName, $"NorseDemigods.dll", System.IO.SearchOption.AllDirectories).FirstOrDefault() is var file && file != null
                      ? System.IO.Path.GetDirectoryName(file) is var modFolderPath && !string.IsNullOrEmpty(modFolderPath)
                      ? modFolderPath
                      : null : null : null;
        }
        public static void RPC_OnCharacterDeath(long sender, string characterToken, Vector3 characterLastPosition)
        {
            // Forwards a character-death notice to the local player's demigod; it is ignored when
            // there is no local player or demigod.
            if (Player.m_localPlayer != null && TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
            {
                demigod.OnCharacterDeath(characterToken, characterLastPosition);
            }
        }
        /// <summary>
        /// Applies a faction, sent as an int, to the character with the given id. For monster AIs
        /// it also turns off attacking player-built objects. Ids not present in this client's scene
        /// are ignored.
        /// </summary>
        public static void RPC_SetFaction(long sender, ZDOID characterId, int faction)
        {
            var gameObject = ZNetScene.instance.FindInstance(characterId);
            if (gameObject != null && gameObject.TryGetComponent<Character>(out var character))
            {
                character.m_faction = (Character.Faction)faction;
                if (character.GetBaseAI() is BaseAI baseAI)
                {
                    if (baseAI is MonsterAI monsterAI)
                    {
                        monsterAI.m_attackPlayerObjects = false;
                    }
                }
            }
        }
        /// <summary>
        /// Moves the object to the new position. For characters, the rigidbody velocity is zeroed
        /// and ground contact refreshed, so the old velocity doesn't carry over to the new spot.
        /// </summary>
        public static void RPC_TeleportCharacter(long sender, ZDOID characterId, Vector3 teleportPosition)
        {
            var gameObject = ZNetScene.instance.FindInstance(characterId);
            if (gameObject != null)
            {
                gameObject.transform.position = teleportPosition;
                if (gameObject.TryGetComponent<Character>(out var character))
                {
                    character.m_body.linearVelocity = Vector3.zero;
                    character.UpdateGroundContact(0f);
                }
            }
        }
        /// <summary>
        /// Receiving end of DestroyFx: it finds the effect by its ZDO id and runs the same local
        /// cleanup. Objects already being destroyed, or not present on this client, are skipped.
        /// </summary>
        public static void RPC_DestroyFx(long sender, ZDOID gameObjectId, bool forceStop, bool destroyParent)
        {
            var gameObject = ZNetScene.instance.FindInstance(gameObjectId);
            if (gameObject != null && !gameObject.TryGetComponent<FxDestroyer>(out _))
            {
                ProcessDestroyFx(gameObject, forceStop, destroyParent);
            }
        }
    }
}
