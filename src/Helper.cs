/*
 * Static helpers for a demigod plugin: lookups of a player's demigod and its status effect,
 * attributes, properties and abilities; area damage, mining, healing and damage modifiers;
 * crosshair and surface raycasts; spawning and destroying objects with or without a network scene;
 * and config string parsers. Most lookups go through TryGetDemigod, which caches the local
 * player's demigod. Ownership handbacks are queued by TakeOwnership and ReturnOwnershipLater and
 * applied only when UpdateOwnershipReturns is polled. Resistance pierces are recorded by the
 * victim owner's RPC handler and consumed once per hit by ConsumePiercedDamageTypes.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ItemDrop;
using static ItemDrop.ItemData;

namespace NorseDemigods
{
    /// <summary>
    /// All state lives in static fields, so the pending ownership and pierce lists are shared by
    /// every caller in the process.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Measured in seconds, the same unit as the delay that ReturnOwnershipLater adds to
        /// Time.time.
        /// </summary>
        public const float OwnershipReturnDelay = 5f;
        /// <summary>
        /// DestroyFx sends its destroy RPC only to other players within this many units of the
        /// effect; players further away are skipped.
        /// </summary>
        public const float DestroyFxEventRange = 150f;
        /// <summary>
        /// Seconds a recorded pierce stays usable; ConsumePiercedDamageTypes ignores entries past
        /// their ExpireTime and RPC_PierceDamageResistance prunes them.
        /// </summary>
        public const float PendingPierceDuration = 5f;
        /// <summary>
        /// ZDO key written by MarkPassiveEffect and read by HidePassiveEffectIfDisabled; a stable
        /// hash gives the same key on every client.
        /// </summary>
        private static readonly int PassiveEffectHash = StringExtensionMethods.GetStableHashCode("NorseDemigods_PassiveEffect");
        /// <summary>
        /// Filled by ReturnOwnershipLater, drained by UpdateOwnershipReturns, and an entry for a
        /// view is cancelled when TakeOwnership is called on that view again.
        /// </summary>
        private static readonly List<PendingOwnershipReturn> PendingOwnershipReturns = new List<PendingOwnershipReturn>();
        /// <summary>
        /// Holds at most one entry per victim and attacker pair, because RPC_PierceDamageResistance
        /// merges into an existing entry before adding.
        /// </summary>
        private static readonly List<PendingPierce> PendingPierces = new List<PendingPierce>();

        /// <summary>
        /// Answers from Cache.MyDemigod when possible to skip a component lookup, and falls back to
        /// the player's components otherwise. The cache is used only for the local player, only
        /// when the cached instance belongs to that player, and only when its type is T or derives
        /// from T.
        /// </summary>
        public static bool TryGetDemigod<T>
        (
            Player player,
            out T demigod
        )
        where T : Demigod
        {
            // Starting at null lets the component fallback below run whenever the cache could not
            // answer.
            demigod = null;

            if (player != null)
            {
                if (player == Player.m_localPlayer && Cache.MyDemigod != null && Cache.MyDemigod.Owner == player)
                {
                    // The exact-type or subclass test stops a cast that would fail when the cached
                    // demigod is of an unrelated type.
                    if (Cache.MyDemigod.GetType() == typeof(T) || Cache.MyDemigod.GetType().IsSubclassOf(typeof(T)))
                    {
                        demigod = (T)Cache.MyDemigod;
                    }
                }

                if (demigod == null)
                {
                    // TryGetComponent finds T or any subclass of it, so asking for the base
                    // Demigod type returns whatever demigod is attached.
                    player.TryGetComponent<T>(out demigod);
                }

                // Refreshes the cache with the found demigod for the local player; a miss leaves
                // the cache untouched because demigod is still null here.
                if (demigod != null && player == Player.m_localPlayer)
                {
                    Cache.MyDemigod = demigod;
                }
            }

            return demigod != null;
        }

        /// <summary>
        /// Prefers the status effect held by the demigod, then falls back to the status effect
        /// manager keyed by the hash of T's class name, so the fallback only finds effects
        /// registered under exactly that name.
        /// </summary>
        public static bool TryGetDemigodStatusEffect<T>
        (
            Player player,
            out T demigodStatusEffect
        )
        where T : SE_Demigod
        {
            if (TryGetDemigod(player, out Demigod demigod))
            {
                // The same exact-type or subclass test as TryGetDemigod guards the cast below.
                if (demigod.DemigodStatusEffect != null && (demigod.DemigodStatusEffect.GetType() == typeof(T) || demigod.DemigodStatusEffect.GetType().IsSubclassOf(typeof(T))))
                {
                    demigodStatusEffect = (T)demigod.DemigodStatusEffect;

                    return true;
                }
            }

            // The fallback is skipped for dead players and for players without a status effect
            // manager.
            if (player != null && !player.IsDead() && player.GetSEMan() != null)
            {
                int seNameHash = StringExtensionMethods.GetStableHashCode(typeof(T).Name);

                if (player.GetSEMan().HaveStatusEffect(seNameHash))
                {
                    // Returns true only if the manager hands back a non-null effect for that name
                    // hash.
                    demigodStatusEffect = (T)player.GetSEMan().GetStatusEffect(seNameHash);

                    return demigodStatusEffect != null;
                }
            }

            demigodStatusEffect = null;

            return false;
        }

        /// <summary>
        /// Looks the attribute up by its exact Type key, default attributes first and dynamic ones
        /// second, so a type present in both returns the default entry. A subclass of T stored
        /// under its own type is not found by asking for T.
        /// </summary>
        public static bool TryGetDemigodAttribute<T>
        (
            Player player,
            out T attribute
        )
        where T : DemigodAttribute
        {
            if (TryGetDemigod(player, out Demigod demigod))
            {
                if
                (
                    demigod.DefaultAttributes != null &&
                    demigod.DefaultAttributes.TryGetValue(typeof(T), out DemigodAttribute defaultAttribute)
                )
                {
                    attribute = (T)defaultAttribute;

                    return true;
                }

                if
                (
                    demigod.DynamicAttributes != null &&
                    demigod.DynamicAttributes.TryGetValue(typeof(T), out DemigodAttribute dynamicAttribute)
                )
                {
                    attribute = (T)dynamicAttribute;

                    return true;
                }
            }

            attribute = null;

            return false;
        }

        /// <summary>
        /// Runtime-type twin of the generic lookup for callers that only hold a Type. Only strict
        /// subclasses of DemigodAttribute pass the first check, so passing DemigodAttribute itself
        /// returns false without touching the dictionaries.
        /// </summary>
        public static bool TryGetDemigodAttribute(Player player, Type attributeType, out DemigodAttribute attribute)
        {
            if (attributeType.IsSubclassOf(typeof(DemigodAttribute)) && TryGetDemigod(player, out Demigod demigod))
            {
                if
                (
                    demigod.DefaultAttributes != null &&
                    demigod.DefaultAttributes.TryGetValue(attributeType, out DemigodAttribute defaultAttribute)
                )
                {
                    attribute = defaultAttribute;

                    return true;
                }

                if
                (
                    demigod.DynamicAttributes != null &&
                    demigod.DynamicAttributes.TryGetValue(attributeType, out DemigodAttribute dynamicAttribute)
                )
                {
                    attribute = dynamicAttribute;

                    return true;
                }
            }

            attribute = null;

            return false;
        }

        /// <summary>
        /// Same exact-Type dictionary lookup as the attribute helpers, against the demigod's
        /// Properties; a player without a demigod gives false.
        /// </summary>
        public static bool TryGetDemigodProperty<T>
        (
            Player player,
            out T property
        )
        where T : DemigodDataProperty
        {
            if (TryGetDemigod(player, out Demigod demigod))
            {
                if
                (
                    demigod.Properties != null &&
                    demigod.Properties.TryGetValue(typeof(T), out DemigodDataProperty demigodProperty)
                )
                {
                    property = (T)demigodProperty;

                    return true;
                }
            }

            property = null;

            return false;
        }

        /// <summary>
        /// Same exact-Type dictionary lookup against the demigod's Abilities; a player without a
        /// demigod gives false.
        /// </summary>
        public static bool TryGetDemigodAbility<T>
        (
            Player player,
            out T ability
        )
        where T : DemigodAbility
        {
            if (TryGetDemigod(player, out Demigod demigod))
            {
                if
                (
                    demigod.Abilities != null &&
                    demigod.Abilities.TryGetValue(typeof(T), out DemigodAbility demigodAbility)
                )
                {
                    ability = (T)demigodAbility;

                    return true;
                }
            }

            ability = null;

            return false;
        }

        /// <summary>
        /// Chooses the special attack for the given weapon skill in priority order: an air attack
        /// while airborne, then a blocking attack listing the skill while blocking, then a plain
        /// special attack listing the skill. The air attack matches regardless of skill type.
        /// Holding the configured ignore hotkey suppresses every special attack. Within a category,
        /// whichever matching ability the dictionary enumerates first is returned.
        /// </summary>
        public static bool TryGetSecondaryAttackAbility
        (
            Player player,
            Skills.SkillType skillType,
            out DemigodAbility ability
        )
        {
            ability = null;

            // Two hotkey checks: GetKey reacts to the main key on its own, IsPressed to the
            // configured shortcut as a whole; either one being held cancels the search.
            if
            (
                TryGetDemigod(player, out Demigod demigod) &&
                !Input.GetKey(Configs.HotkeyIgnoreSpecialAttack.Value.MainKey) &&
                !Configs.HotkeyIgnoreSpecialAttack.Value.IsPressed()
            )
            {
                if (IsPlayerAirborne(player))
                {
                    ability = demigod.Abilities.Values.FirstOrDefault(x => x.AbilityParameters.AbilityType == DemigodAbility.AbilityType.SPECIAL_ATTACK_AIR);
                }

                // Reached also when airborne if no air attack exists, so an airborne blocking
                // player can still fall through to the blocking attack.
                if (ability == null && player.IsBlocking())
                {
                    ability = demigod.Abilities.Values.FirstOrDefault
                    (
                        x =>
                            x.AbilityParameters.AbilityType == DemigodAbility.AbilityType.SPECIAL_ATTACK_BLOCKING &&
                            x.AbilityParameters.SkillTypes.Contains(skillType)
                    );
                }

                if (ability == null)
                {
                    ability = demigod.Abilities.Values.FirstOrDefault
                    (
                        x =>
                            x.AbilityParameters.AbilityType == DemigodAbility.AbilityType.SPECIAL_ATTACK &&
                            x.AbilityParameters.SkillTypes.Contains(skillType)
                    );
                }
            }

            return ability != null;
        }

        /// <summary>
        /// Returns the nearest player in the radius that has attribute T. With qualifying players
        /// at 3 and 7 units from point, the one at 3 wins; non-player characters are skipped. Both
        /// outs are null when nobody qualifies.
        /// </summary>
        public static bool FindClosestPlayerWithAttribute<T>
        (
            Vector3 point,
            float radius,
            out Player player,
            out T attribute
        )
        where T : DemigodAttribute
        {
            List<Character> characters = new List<Character>();
            Character.GetCharactersInRange(point, radius, characters);
            // Sorting by distance first is what makes the first match in the loop the closest one.
            characters = characters.OrderBy(x => Vector3.Distance(point, x.transform.position)).ToList();

            foreach (Character character in characters)
            {
                if (character is Player otherPlayer)
                {
                    if
                    (
                        TryGetDemigodAttribute(otherPlayer, out T otherPlayerAttribute)
                    )
                    {
                        player = otherPlayer;
                        attribute = otherPlayerAttribute;

                        return true;
                    }
                }
            }

            player = null;
            attribute = null;

            return false;
        }

        /// <summary>
        /// Derives ClassName, ConfigName and DisplayName from the runtime type name. A leading
        /// "Attribute" or "Ability" prefix is stripped for the config and generated display names,
        /// so a type named AttributeInfusedAbilities gets ConfigName "infusedabilities". GetName
        /// wins for DisplayName whenever it returns non-empty text.
        /// </summary>
        public static void SetupDemigodEntity(IDemigodEntity entity)
        {
            entity.ClassName = entity.GetType().Name;

            int subStrIdx = 0;
            string[] demigodEntityTypes =
            {
                "Attribute",
                "Ability"
            };

            foreach (string str in demigodEntityTypes)
            {
                // Only the first matching prefix is removed; a name with neither prefix keeps
                // subStrIdx at 0 and is used whole.
                if (entity.ClassName.StartsWith(str))
                {
                    subStrIdx = str.Length;
                    break;
                }
            }

            entity.ConfigName = entity.ClassName.Remove(0, subStrIdx).ToLowerInvariant();

            string name = entity.GetName();

            // ClassName is the same type name, so the fallback strips the same prefix before
            // Configs.GenerateConfigKey builds the display name.
            entity.DisplayName = !string.IsNullOrEmpty(name) ? name : Configs.GenerateConfigKey(entity.GetType().Name.Remove(0, subStrIdx));
        }

        /// <summary>
        /// True when the demigod holds AttributeInfusedAbilities among its dynamic attributes, or
        /// is a DemigodSaiyan whatever its attributes. The returned bool of TryGetDemigod is
        /// ignored; the null check below covers a player without a demigod.
        /// </summary>
        public static bool AreAbilitiesInfused(Player player)
        {
            TryGetDemigod(player, out Demigod demigod);

            return demigod != null && (demigod.DynamicAttributes.ContainsKey(typeof(AttributeInfusedAbilities)) || demigod is DemigodSaiyan);
        }

        /// <summary>
        /// Stops at the first ability that is both active and energy-draining; a demigod with no
        /// abilities gives false. The demigod must not be null.
        /// </summary>
        public static bool IsAnyDrainingAbilityActive(Demigod demigod)
        {
            foreach (DemigodAbility demigodAbility in demigod.Abilities.Values)
            {
                if (demigodAbility.IsActive && demigodAbility.DrainsEnergy)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the cap for the highest trophy tier the player owns by scanning
        /// SkillDemigodCapSettings from the last index down to 1, then compares the demigod skill
        /// level against that tier's cap. Index 0 is the cap used when no higher-tier trophy is
        /// owned, and a cap of 0 or less means that tier is uncapped. SkillDemigodCap must have an
        /// entry for every settings index.
        /// </summary>
        public static bool IsDemigodSkillCapped(Player player)
        {
            if (Configs.EnableSkillDemigodCap.Value)
            {
                HashSet<string> playerTrophies = player.m_trophies;
                float playerDemigodSkillLevel = player.GetSkillLevel(NorseDemigods.Instance.SkillDemigod);
                bool isTrophyInitialized = false;

                for (int a = Configs.SkillDemigodCapSettings.Length - 1; a > 0; a--)
                {
                    // The first owned trophy from the top ends the search even when its cap is
                    // disabled. Example: trophies for tiers 1 and 3 owned, tier 3 cap 0: not
                    // capped, and tier 1 is never consulted.
                    if (playerTrophies.Contains(Configs.SkillDemigodCapSettings[a].TrophyName))
                    {
                        if (Configs.SkillDemigodCap[a].Value > 0 && playerDemigodSkillLevel >= Configs.SkillDemigodCap[a].Value)
                        {
                            return true;
                        }

                        isTrophyInitialized = true;
                        break;
                    }
                }

                // Reached with isTrophyInitialized false only when no tier from 1 upward matched;
                // then the base cap applies, so a cap of 20 and a skill of 25 gives true.
                if (!isTrophyInitialized && Configs.SkillDemigodCap[0].Value > 0 && playerDemigodSkillLevel >= Configs.SkillDemigodCap[0].Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Busy if any listed state holds. By default encumbrance is ignored, while swimming and
        /// being off the ground count as busy unless ignoreSwimming or ignoreFlying is set.
        /// </summary>
        public static bool IsPlayerBusy(Player player, bool ignoreEncumbered = true, bool ignoreFlying = false, bool ignoreSwimming = false)
        {
            return player.InAttack() ||
                   player.InDodge() ||
                   (!ignoreSwimming && player.IsSwimming()) ||
                   player.IsKnockedBack() ||
                   player.IsStaggering() ||
                   player.InMinorAction() ||
                   !player.CanMove() ||
                   (!ignoreEncumbered && player.IsEncumbered()) ||
                   (!ignoreFlying && !player.IsOnGround());
        }

        /// <summary>
        /// True while any of these five status effects is on the player; other effects do not
        /// count.
        /// </summary>
        public static bool IsPlayerTakingActiveDamage(Player player)
        {
            return
                player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectBurning) ||
                player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFrost) ||
                player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectLightning) ||
                player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison) ||
                player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFreezing);
        }

        /// <summary>
        /// Requires the player to be off the ground, not sitting and not swimming, plus one of: at
        /// least one unit above the last ground point, m_lastGroundTouch of 1 or more, or a
        /// downward velocity of at least 5 with m_lastGroundTouch of 0.2 or more. Example: 0.4
        /// units up, m_lastGroundTouch 0.3 and rising at 2 fails all three, so a short hop is not
        /// airborne.
        /// </summary>
        public static bool IsPlayerAirborne(Player player)
        {
            return
                !player.IsOnGround() &&
                !player.IsSitting() &&
                !player.IsSwimming() &&
                (
                  player.transform.position.y >= (player.m_lastGroundPoint.y + 1) ||
                  player.m_lastGroundTouch >= 1 ||
                  (player.m_body.linearVelocity.y <= -5 && player.m_lastGroundTouch >= 0.2f)
                );
        }

        /// <summary>
        /// True when the right hand holds the built-in unarmed weapon, or with includeFistWeapons
        /// any item using the Unarmed skill, and the left hand is empty unless includeShields
        /// allows anything there. A null current weapon gives false.
        /// </summary>
        public static bool IsPlayerUnarmed(Player player, bool includeFistWeapons = false, bool includeShields = false)
        {
            if (player.GetCurrentWeapon() != null)
            {
                ItemData rightItem = player.GetCurrentWeapon();
                ItemData leftItem = player.m_leftItem;

                if (rightItem != null)
                {
                    // The unarmed weapon is matched by reference to the player's own
                    // m_unarmedWeapon data, not by skill type, unless includeFistWeapons widens
                    // it.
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

        public static bool IsPlayerUsingMeleeWeapon(Player player)
        {
            // Expects the player to have a current weapon. One-handed, two-handed, left-hand
            // two-handed items and torches count as melee; every other item type returns false.
            ItemData.ItemType itemType = player.GetCurrentWeapon().m_shared.m_itemType;

            return
                itemType == ItemData.ItemType.OneHandedWeapon ||
                itemType == ItemData.ItemType.TwoHandedWeapon ||
                itemType == ItemData.ItemType.TwoHandedWeaponLeft ||
                itemType == ItemData.ItemType.Torch;
        }

        /// <summary>
        /// Counts helmet, chest and leg pieces whose movement modifier is below -0.045, so a piece
        /// at -0.05 counts and one at -0.04 does not. The result ranges from 0 to 3.
        /// </summary>
        public static int PlayerWearingHeavyArmorCount(Player player)
        {
            int count = 0;

            if (player.m_helmetItem != null && player.m_helmetItem.m_shared.m_movementModifier < -0.045f) count++;
            if (player.m_chestItem != null && player.m_chestItem.m_shared.m_movementModifier < -0.045f) count++;
            if (player.m_legItem != null && player.m_legItem.m_shared.m_movementModifier < -0.045f) count++;

            return count;
        }

        /// <summary>
        /// False for a null side or when both are the same character. Otherwise enemies by
        /// BaseAI.IsEnemy, or, when ability PvP is enabled in config, two players who both have PvP
        /// on. Area damage, healing and resource protection all use this to decide who is hit and
        /// who is healed.
        /// </summary>
        public static bool AreCharactersEnemies(Character attacker, Character victim)
        {
            return
                attacker != null &&
                victim != null &&
                attacker != victim &&
                (
                    BaseAI.IsEnemy(attacker, victim) ||
                    (
                        Configs.EnablePvpForAbilities.Value &&
                        attacker.IsPlayer() && attacker.IsPVPEnabled() &&
                        victim.IsPlayer() && victim.IsPVPEnabled()
                    )
                );
        }

        /// <summary>
        /// Returns its input unchanged.
        /// </summary>
        public static float ApplyDamageModifiers(float damage)
        {
            return damage;
        }

        /// <summary>
        /// Clears the current attack and stops the animator's running coroutines before setting the
        /// trigger, so neither keeps driving the animation afterwards. Speed is set only when it
        /// differs from 1, leaving the current animator speed as it was otherwise.
        /// </summary>
        public static void TriggerAnim(Humanoid humanoid, string anim, float speed = 1f)
        {
            humanoid.m_currentAttack = null;
            humanoid.m_zanim.StopAllCoroutines();
            humanoid.m_zanim.SetTrigger(anim);

            if (speed != 1f)
            {
                humanoid.m_zanim.SetSpeed(speed);
            }
        }

        /// <summary>
        /// Puts the given items back in the hands and refreshes the visible equipment. Nothing
        /// happens when both items are null.
        /// </summary>
        public static void ReEquipWeaponsWithoutAnim(Player player, ItemData leftItem, ItemData rightItem)
        {
            if (leftItem == null && rightItem == null)
            {
                return;
            }

            // Clearing the hidden slots first stops the items from still being recorded as
            // sheathed once they are equipped again.
            player.m_hiddenLeftItem = null;
            player.m_hiddenRightItem = null;

            if (leftItem != null) player.EquipItem(leftItem, true);
            if (rightItem != null) player.EquipItem(rightItem, true);

            // Rebuilds the visible models so the change shows at once.
            player.SetupVisEquipment(player.m_visEquipment, false);
        }

        /// <summary>
        /// Intended to run after a delay: it redraws only when the player is alive, had sheathed
        /// items, both hands are empty and the hidden slots still hold exactly the items passed in.
        /// </summary>
        public static void RedrawSheathedWeapons(Player player, ItemData sheathedLeftItem, ItemData sheathedRightItem)
        {
            if (player == null || player.IsDead() || (sheathedLeftItem == null && sheathedRightItem == null))
            {
                return;
            }

            // If the user drew any weapons before the delayed call, do nothing
            if (player.m_leftItem != null || player.m_rightItem != null || player.m_hiddenLeftItem != sheathedLeftItem || player.m_hiddenRightItem != sheathedRightItem)
            {
                return;
            }

            player.ShowHandItems(false, true);
        }

        /// <summary>
        /// Unequips each hand and records the old item as hidden, the pairing that
        /// RedrawSheathedWeapons later checks. The hidden slot is written after UnequipItem, so it
        /// ends up holding the old item whatever the unequip call did to that field.
        /// </summary>
        public static void HideWeaponsWithoutAnim(Player player)
        {
            if (player.m_leftItem != null)
            {
                ItemData oldLeftItem = player.m_leftItem;
                player.UnequipItem(player.m_leftItem, true);
                player.m_hiddenLeftItem = oldLeftItem;
            }

            if (player.m_rightItem != null)
            {
                ItemData oldRightItem = player.m_rightItem;
                player.UnequipItem(player.m_rightItem, true);
                player.m_hiddenRightItem = oldRightItem;
            }

            player.SetupVisEquipment(player.m_visEquipment, false);
        }

        /// <summary>
        /// Applies one HitData to every eligible character in the radius and, optionally, to
        /// destructibles or birds, rewriting the shared HitData's point, direction and collider for
        /// each target. Returns the sum of blockable damage over characters only; destructible hits
        /// add nothing to it. With no attacker, every character in range is hit, friendly ones
        /// included.
        /// </summary>
        public static float DoAreaDamage
        (
            HitData hitData,
            float radius,
            bool includeCharacters = true,
            bool includeDestructibles = false,
            bool includeBirds = false,
            bool staggerEnemies = false,
            Character characterToIgnore = null,
            Character characterToAdd = null
        )
        {
            Character attacker = hitData.GetAttacker();
            Vector3 point = hitData.m_point;
            float totalDamageDealt = 0;

            // The hit type follows the attacker's kind; with no attacker the caller's m_hitType is
            // kept.
            if (attacker != null)
            {
                if (attacker is Player)
                {
                    hitData.m_hitType = HitData.HitType.PlayerHit;
                }
                else
                {
                    hitData.m_hitType = HitData.HitType.EnemyHit;
                }
            }

            if (includeCharacters)
            {
                List<Character> allCharacters = new List<Character>();
                Character.GetCharactersInRange(point, radius, allCharacters);

                // Lets a caller include a target outside the radius without hitting one already
                // inside twice.
                if (characterToAdd != null && !allCharacters.Contains(characterToAdd))
                {
                    allCharacters.Add(characterToAdd);
                }
                
                foreach (Character character in allCharacters)
                {
                    // characterToIgnore is compared by reference, so passing null ignores nobody.
                    if (character != characterToIgnore)
                    {
                        if (hitData.GetAttacker() == null || AreCharactersEnemies(hitData.GetAttacker(), character))
                        {
                            // The direction points from the blast centre to the target's centre
                            // and is reused as the stagger direction below.
                            hitData.m_dir = (character.GetCenterPoint() - point).normalized;
                            hitData.m_point = character.GetCenterPoint();

                            character.Damage(hitData);

                            // Bosses take the damage but are never staggered.
                            if (staggerEnemies && !character.IsBoss())
                            {
                                character.Stagger(hitData.m_dir);
                            }

                            // Read after the Damage call from the same shared HitData object, then
                            // added to the running total.
                            totalDamageDealt += hitData.GetTotalBlockableDamage();
                        }
                    }
                }
            }

            if (includeDestructibles || includeBirds)
            {
                // A single object can own several colliders; the set keeps it from being damaged
                // once per collider.
                HashSet<GameObject> hitObjects = new HashSet<GameObject>();

                foreach (Collider collider in Physics.OverlapSphere(point, radius, Cache.LayerMaskDestructibles, QueryTriggerInteraction.Ignore))
                {
                    // Skips colliders whose top lies below the terrain height at that spot, so
                    // buried parts are not hit.
                    Heightmap.GetHeight(collider.bounds.max, out float elevation);

                    if (collider.bounds.max.y >= elevation)
                    {
                        GameObject go = Projectile.FindHitObject(collider);

                        if (go != null && !hitObjects.Contains(go))
                        {
                            IDestructible destructibleObj = go.GetComponent<IDestructible>();

                            // Pickables and ships are excluded even though they implement
                            // IDestructible.
                            if (destructibleObj != null && !go.TryGetComponent(out Pickable pickableObj) && !go.TryGetComponent(out Ship shipObj))
                            {
                                RandomFlyingBird birdObj = go.GetComponent<RandomFlyingBird>();

                                // Birds are hit only with includeBirds and other destructibles
                                // only with includeDestructibles.
                                if ((birdObj == null && includeDestructibles) || (birdObj != null && includeBirds))
                                {
                                    hitData.m_dir = (go.transform.position - point).normalized;
                                    hitData.m_point = collider.bounds.center;
                                    hitData.m_hitCollider = collider;

                                    destructibleObj.Damage(hitData);

                                    hitObjects.Add(go);
                                }
                            }
                        }
                    }
                }
            }

            return totalDamageDealt;
        }

        /// <summary>
        /// Two passes over the same overlap. The first hits whole destructibles that spawn a
        /// MineRock5 when destroyed; the second hits MineRock5 rocks area by area. Returns the
        /// number of areas damaged in the second pass only; first-pass hits are not counted.
        /// </summary>
        public static int DoRockDamage(HitData hitData, float radius, bool mineOresBelowSurface = false)
        {
            Vector3 point = hitData.m_point;
            HashSet<GameObject> hitObjects = new HashSet<GameObject>();

            foreach (Collider collider in Physics.OverlapSphere(point, radius, Cache.LayerMaskDestructibles, QueryTriggerInteraction.Ignore))
            {
                GameObject go = Projectile.FindHitObject(collider);

                if (go != null && !hitObjects.Contains(go))
                {
                    Destructible destructibleObj = go.GetComponent<Destructible>();

                    // Recognises the outer shell of a mineable rock by the MineRock5 it spawns
                    // when destroyed.
                    if (destructibleObj != null && destructibleObj.m_spawnWhenDestroyed != null && destructibleObj.m_spawnWhenDestroyed.GetComponent<MineRock5>() != null)
                    {
                        hitData.m_hitCollider = collider;
                        hitData.m_point = collider.bounds.center;
                        hitData.m_dir = (go.transform.position - point).normalized;

                        destructibleObj.Damage(hitData);
                        hitObjects.Add(go);
                    }
                }
            }

            int count = 0;

            foreach (Collider collider in Physics.OverlapSphere(point, radius, Cache.LayerMaskDestructibles, QueryTriggerInteraction.Ignore))
            {
                GameObject go = Projectile.FindHitObject(collider);

                // Objects hit in the first pass are skipped here, and every object examined in
                // this pass is added afterwards whether or not it was a mineable rock.
                if (go != null && !hitObjects.Contains(go))
                {
                    MineRock5 mineRock5Obj = go.GetComponent<MineRock5>();

                    // Needs a valid network view and a tool tier at least the rock's minimum; a
                    // tier 2 hit on a rock with minimum 3 damages nothing.
                    if (mineRock5Obj != null && mineRock5Obj.m_nview != null && mineRock5Obj.m_nview.IsValid() && mineRock5Obj.m_hitAreas != null && hitData.m_toolTier >= mineRock5Obj.m_minToolTier)
                    {
                        for (int j = 0; j < mineRock5Obj.m_hitAreas.Count; j++)
                        {
                            // Only areas that still have health and a collider are tested.
                            if ((mineRock5Obj.m_hitAreas[j].m_health > 0) && mineRock5Obj.m_hitAreas[j].m_collider != null)
                            {
                                // Vertices are read through a MeshCollider cast, so every hit
                                // area's collider must be a mesh collider.
                                Vector3[] verices = ((MeshCollider)mineRock5Obj.m_hitAreas[j].m_collider).sharedMesh.vertices;

                                for (int k = 0; k < verices.Length; k++)
                                {
                                    Vector3 verticePoint = mineRock5Obj.m_hitAreas[j].m_collider.transform.TransformPoint(verices[k]);

                                    // An area is in range if any of its vertices, moved into world
                                    // space, lies within the radius of the impact point.
                                    if (Vector3.Distance(point, verticePoint) <= radius)
                                    {
                                        float elevation = float.MinValue;

                                        // When mineOresBelowSurface is true the height lookup is
                                        // skipped and the check below passes on the flag alone.
                                        if (!mineOresBelowSurface)
                                        {
                                            Heightmap.GetHeight(verticePoint, out elevation);
                                        }

                                        if (mineOresBelowSurface || verticePoint.y > elevation)
                                        {
                                            hitData.m_hitCollider = collider;
                                            hitData.m_point = point;
                                            hitData.m_dir = (verticePoint - point).normalized;

                                            // Damage is sent through the rock's RPC with the area
                                            // index; the break after it stops at the first
                                            // qualifying vertex, so each area is hit at most once
                                            // per call.
                                            mineRock5Obj.m_nview.InvokeRPC("RPC_Damage", hitData, j);

                                            // Each damaged vein is also reported to
                                            // AbilityEnergyWisp with the same HitData.
                                            Abilities.AbilityEnergyWisp.OnVeinDamaged(mineRock5Obj, hitData);

                                            count++;
                                            
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Added even for non-rock objects so a second collider of the same object is
                    // not examined again.
                    hitObjects.Add(go);
                }
            }

            return count;
        }

        /// <summary>
        /// Heals every character in range that is not an enemy of the caster, which includes the
        /// caster itself and, since a null caster makes AreCharactersEnemies false, everyone when
        /// caster is null. The total is amount times targets, so three allies healed for 20 return
        /// 60 even if some were at full health.
        /// </summary>
        public static float DoAreaHealing(Character caster, Vector3 center, float radius, float healAmount)
        {
            float healingDone = 0;
            List<Character> allCharacters = new List<Character>();
            Character.GetCharactersInRange(center, radius, allCharacters);

            foreach (Character character in allCharacters)
            {
                if (!AreCharactersEnemies(caster, character))
                {
                    character.Heal(healAmount, true);

                    healingDone += healAmount;
                }
            }

            return healingDone;
        }

        /// <summary>
        /// Config values are percentages read as whole numbers; the float cast before dividing
        /// turns 150 into 1.5 and 50 into 0.5 rather than an integer result.
        /// </summary>
        public static float GetDamageModifier()
        {
            return (float)Configs.SpecialDamageModifier.Value / 100;
        }

        /// <summary>
        /// Multiplies the global modifier by the liquid-frost attribute's modifier when the owner
        /// has it, for example 1.5 × 1.2 = 1.8; without the attribute the factor is 1.
        /// </summary>
        public static float GetDamageModifier(Player owner)
        {
            return
                GetDamageModifier() *
                (TryGetDemigodAttribute(owner, out AttributeInfusedLiquidFrost liquidFrostAttribute) ? liquidFrostAttribute.GetDamageModifier() : 1);
        }

        /// <summary>
        /// Same pattern as the damage variant: the global healing percentage times the liquid-frost
        /// healing modifier, or times 1 without that attribute.
        /// </summary>
        public static float GetHealingModifier(Player owner)
        {
            return
                GetHealingModifier() *
                (TryGetDemigodAttribute(owner, out AttributeInfusedLiquidFrost liquidFrostAttribute) ? liquidFrostAttribute.GetHealingModifier() : 1);
        }

        public static float GetHealingModifier()
        {
            return (float)Configs.SpecialHealingModifier.Value / 100;
        }

        /// <summary>
        /// Percentage config turned into a multiplier, so 120 becomes 1.2.
        /// </summary>
        public static float GetMovementSpeedModifier()
        {
            return (float)Configs.SpecialMovementSpeedModifier.Value / 100;
        }

        public static float GetJumpForceModifier()
        {
            return (float)Configs.SpecialJumpForceModifier.Value / 100;
        }

        public static float GetAttackSpeedModifier()
        {
            return (float)Configs.SpecialAttackSpeedModifier.Value / 100;
        }

        /// <summary>
        /// Stacks the global damage, liquid-frost and morgen-heart factors; 1.0 × 1.2 × 1.5 gives
        /// 1.8.
        /// </summary>
        public static float GetSummonDamageModifier(Player owner)
        {
            return
                GetDamageModifier(owner) *
                (TryGetDemigodAttribute(owner, out AttributeInfusedMorgenHeart morgenHeartAttribute) ? morgenHeartAttribute.GetDamageModifier() : 1);
        }

        /// <summary>
        /// Only the morgen-heart attribute scales summon health; no global config percentage
        /// applies here.
        /// </summary>
        public static float GetSummonHealthModifier(Player owner)
        {
            return
                (TryGetDemigodAttribute(owner, out AttributeInfusedMorgenHeart morgenHeartAttribute) ? morgenHeartAttribute.GetHealthModifier() : 1);
        }

        /// <summary>
        /// Scales damage only when a non-player hits a player; every other pairing returns 1.
        /// Non-bosses and a null attacker use the lower table and bosses the higher one, so Expert
        /// gives 1.75 against a normal creature and 2.5 against a boss. An unrecognised difficulty
        /// string leaves the value at 1.
        /// </summary>
        public static float GetDifficultyDamageModifier(Character attacker, Character victim)
        {
            float difficultyModifier = 1f;

            if (!(attacker is Player) && victim is Player)
            {
                if (attacker == null || !attacker.IsBoss())
                {
                    switch (Configs.Difficulty.Value)
                    {
                        case "Novice":
                            difficultyModifier *= 1.25f;
                            break;

                        case "Adept":
                            difficultyModifier *= 1.5f;
                            break;

                        case "Expert":
                            difficultyModifier *= 1.75f;
                            break;

                        case "Elite":
                            difficultyModifier *= 2f;
                            break;

                        case "Hardcore":
                            difficultyModifier *= 2f;
                            break;

                        case "Insane":
                            difficultyModifier *= 2f;
                            break;
                    }
                }
                else
                {
                    switch (Configs.Difficulty.Value)
                    {
                        case "Novice":
                            difficultyModifier *= 1.5f;
                            break;

                        case "Adept":
                            difficultyModifier *= 2f;
                            break;

                        case "Expert":
                            difficultyModifier *= 2.5f;
                            break;

                        case "Elite":
                            difficultyModifier *= 3f;
                            break;

                        case "Hardcore":
                            difficultyModifier *= 3f;
                            break;

                        case "Insane":
                            difficultyModifier *= 3f;
                            break;
                    }
                }
            }

            return difficultyModifier;
        }

        /// <summary>
        /// Returns 1 for a null attacker instead of the lower table that
        /// GetDifficultyDamageModifier would apply; otherwise the result is the same.
        /// </summary>
        public static float GetCreatureDifficultyDamageModifier(Character attacker, Character victim)
        {
            if (attacker == null || attacker is Player)
            {
                return 1;
            }

            return GetDifficultyDamageModifier(attacker, victim);
        }

        /// <summary>
        /// Returns the damage-type bit mask recorded for this victim and attacker and removes that
        /// entry, so each recording applies to one hit. Expired entries are never returned but stay
        /// in the list until RPC_PierceDamageResistance prunes them. Returns 0 when nothing
        /// matches.
        /// </summary>
        public static int ConsumePiercedDamageTypes(Character victim, ZDOID attackerId)
        {
            if (PendingPierces.Count == 0)
            {
                return 0;
            }

            ZDOID victimId = victim.GetZDOID();
            int index = PendingPierces.FindIndex(x => x.Victim == victimId && x.Attacker == attackerId && x.ExpireTime > Time.time);

            if (index < 0)
            {
                return 0;
            }

            int damageTypes = PendingPierces[index].DamageTypes;
            PendingPierces.RemoveAt(index);

            return damageTypes;
        }

        /// <summary>
        /// Only Immune and VeryResistant count; PierceDamageResistances lowers these to Resistant.
        /// </summary>
        public static bool IsPierceableDamageModifier(HitData.DamageModifier modifier)
        {
            return modifier == HitData.DamageModifier.Immune || modifier == HitData.DamageModifier.VeryResistant;
        }

        /// <summary>
        /// A crosshair hit point and its collider; Collider is null when only the initial ray's
        /// point is available or nothing was hit.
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
        /// One queued handback: the view, the owner id to restore and the Time.time at which to
        /// restore it.
        /// </summary>
        private struct PendingOwnershipReturn
        {
            public ZNetView NView;
            public long PreviousOwner;
            public float ReturnTime;
        }

        /// <summary>
        /// The victim and attacker ids, the OR-ed damage-type flags to pierce, and the Time.time
        /// after which the entry is void.
        /// </summary>
        private struct PendingPierce
        {
            public ZDOID Victim;
            public ZDOID Attacker;
            public int DamageTypes;
            public float ExpireTime;
        }

        /// <summary>
        /// Raycasts from the camera along its forward vector; if that hits within maxRange,
        /// sphere-casts for environment and for characters and returns the hit nearest the camera.
        /// Returns false with a zero point when the first ray misses, even if a sphere cast would
        /// have hit something.
        /// </summary>
        public static bool FindCrosshairTarget(
            Player player,
            float maxRange,
            out HitInfo hitInfo,
            float radiusWorld = 0.2f,
            float radiusCharacters = 0.5f)
        {
            if (Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out RaycastHit initialHit, maxRange, Cache.LayerMaskEverything))
            {
                Vector3 initialHitPoint = initialHit.point;
                List<HitInfo> hitTargets = new List<HitInfo>();

                // A radius of 0 or less turns that sphere cast off.
                if (radiusWorld > 0)
                {
                    foreach (var hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusWorld, GameCamera.instance.transform.forward, maxRange, Cache.LayerMaskEnvironment))
                    {
                        hitTargets.Add(new HitInfo(hit.point, hit.collider));
                    }
                }

                if (radiusCharacters > 0)
                {
                    foreach (RaycastHit hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusCharacters, GameCamera.instance.transform.forward, maxRange, Cache.LayerMaskCharacters))
                    {
                        GameObject go = Projectile.FindHitObject(hit.collider);

                        // Colliders belonging to the casting player are left out so the crosshair
                        // never lands on the player's own body.
                        if (go != null && go != player.gameObject)
                        {
                            hitTargets.Add(new HitInfo(hit.point, hit.collider));
                        }
                    }
                }

                // Linear scan for the smallest camera distance; ties keep the earlier entry, so an
                // environment hit beats a character hit at the same distance.
                if (hitTargets.Count > 1)
                {
                    int closestHitIndex = 0;

                    for (int i = 1; i < hitTargets.Count; i++)
                    {
                        if (Vector3.Distance(GameCamera.instance.transform.position, hitTargets[i].Target) < Vector3.Distance(GameCamera.instance.transform.position, hitTargets[closestHitIndex].Target))
                        {
                            closestHitIndex = i;
                        }
                    }

                    hitInfo = hitTargets[closestHitIndex];
                }
                else if (hitTargets.Count == 1)
                {
                    hitInfo = hitTargets[0];
                }
                else
                {
                    // With both sphere casts empty, the first ray's point is returned without a
                    // collider.
                    hitInfo = new HitInfo(initialHitPoint, null);
                }

                return true;
            }

            hitInfo = new HitInfo(Vector3.zero, null);

            return false;
        }

        /// <summary>
        /// Runs the same casts as FindCrosshairTarget but returns every hit unsorted, environment
        /// hits first. The initial ray's point is never added, so a ray hit with no sphere-cast
        /// hits returns false and an empty list.
        /// </summary>
        public static bool FindCrosshairTargets(
            Player player,
            float maxRange,
            out List<HitInfo> hitInfoList,
            float radiusWorld = 0.2f,
            float radiusCharacters = 0.5f)
        {
            hitInfoList = new List<HitInfo>();

            if (Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out RaycastHit initialHit, maxRange, Cache.LayerMaskEverything))
            {
                if (radiusWorld > 0)
                {
                    foreach (RaycastHit hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusWorld, GameCamera.instance.transform.forward, maxRange, Cache.LayerMaskEnvironment))
                    {
                        hitInfoList.Add(new HitInfo(hit.point, hit.collider));
                    }
                }

                if (radiusCharacters > 0)
                {
                    foreach (RaycastHit hit in Physics.SphereCastAll(GameCamera.instance.transform.position, radiusCharacters, GameCamera.instance.transform.forward, maxRange, Cache.LayerMaskCharacters))
                    {
                        GameObject go = Projectile.FindHitObject(hit.collider);

                        if (go != null && go != player.gameObject)
                        {
                            hitInfoList.Add(new HitInfo(hit.point, hit.collider));
                        }
                    }
                }
            }

            return hitInfoList.Count > 0;
        }

        /// <summary>
        /// True, meaning resource damage should be withheld, when protection is on, the player is
        /// outdoors, and an enemy is within radiusFromOrigin of the impact or within
        /// radiusFromPlayer of the player while targeting that player.
        /// </summary>
        public static bool PreventSpecialDamageToResources(Player player, Vector3 origin, float radiusFromOrigin = 10f, float radiusFromPlayer = 6f)
        {
            if (Configs.ProtectResourcesFromCollateralDamage.Value && !player.InInterior())
            {
                List<Character> characters = new List<Character>();
                // Candidates are gathered around the origin only, so the player-distance branch
                // can match only enemies also within the larger radius of the origin. Example with
                // radii 4 and 6: an enemy 5 from the impact and 5 from the player returns true
                // only if it targets the player.
                Character.GetCharactersInRange(origin, Mathf.Max(radiusFromOrigin, radiusFromPlayer), characters);

                foreach (Character character in characters)
                {
                    if (AreCharactersEnemies(player, character))
                    {
                        float distanceFromOrigin = Vector3.Distance(character.transform.position, origin);
                        float distanceFromPlayer = Vector3.Distance(character.transform.position, player.transform.position);

                        if (distanceFromOrigin <= radiusFromOrigin)
                        {
                            return true;
                        }
                        else if (distanceFromPlayer <= radiusFromPlayer && character.GetBaseAI() is MonsterAI monsterAI && monsterAI.m_targetCreature == player)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the networked target info and both local target references, resets the attack
        /// timer to 0 and sets the target-update timer to 5.
        /// </summary>
        public static void RemoveTarget(MonsterAI monsterAI)
        {
            monsterAI.SetTargetInfo(ZDOID.None);
            monsterAI.m_targetCreature = null;
            monsterAI.m_targetStatic = null;
            monsterAI.m_timeSinceAttacking = 0f;
            monsterAI.m_updateTargetTimer = 5f;
        }

        /// <summary>
        /// Switches only materials using the shader named exactly "Standard" to the game's
        /// Custom/Creature shader, on every renderer including inactive ones. The edit goes to
        /// sharedMaterials, so every object using those materials changes too. If the shader is not
        /// found, the bundled shaders are kept.
        /// </summary>
        public static void UseValheimItemShader(GameObject modelPrefab)
        {
            if (modelPrefab == null)
            {
                Jotunn.Logger.LogWarning("Cannot prepare shaders for a missing item model.");

                return;
            }

            Shader creatureShader = PrefabManager.Cache.GetPrefab<Shader>("Custom/Creature");

            if (creatureShader == null)
            {
                Jotunn.Logger.LogWarning("Could not find the Valheim Custom/Creature shader. Keeping the bundled item shaders.");

                return;
            }

            foreach (Renderer renderer in modelPrefab.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material != null && material.shader != null && string.Equals(material.shader.name, "Standard", StringComparison.Ordinal))
                    {
                        material.shader = creatureShader;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the first descendant whose name matches exactly with an instance of modelPrefab
        /// under the same parent, renamed to the old name and put on the old object's layer
        /// throughout. Returns false with a warning when either prefab is null or no child matches.
        /// </summary>
        public static bool ReplaceItemDropModel(GameObject itemPrefab, string objectToBeReplaced, GameObject modelPrefab)
        {
            if (itemPrefab == null || modelPrefab == null)
            {
                Jotunn.Logger.LogWarning("Cannot replace an item model: the item or model prefab is missing.");

                return false;
            }

            // The array includes inactive children and starts with the root itself, which the loop
            // below skips.
            Transform[] childs = itemPrefab.GetComponentsInChildren<Transform>(true);

            // Start at 1 to skip the parent.
            for (int i = 1; i < childs.Length; i++)
            {
                Transform child = childs[i];

                if (string.Equals(child.name, objectToBeReplaced, StringComparison.Ordinal))
                {
                    // Instantiated with worldPositionStays false, so the model keeps its own local
                    // offsets relative to the new parent.
                    GameObject replacement = UnityEngine.Object.Instantiate(modelPrefab, child.parent, false);
                    replacement.name = objectToBeReplaced;

                    foreach (var t in replacement.GetComponentsInChildren<Transform>(true))
                    {
                        t.gameObject.layer = child.gameObject.layer;
                    }

                    // Deactivate existing model, detach it and remove GameObject
                    child.gameObject.SetActive(false);
                    // Detaching takes the old model out of the hierarchy immediately, because
                    // Destroy only takes effect later in the frame.
                    child.SetParent(null, false);
                    UnityEngine.Object.Destroy(child.gameObject);

                    return true;
                }
            }

            Jotunn.Logger.LogWarning($"Could not find model '{objectToBeReplaced}' on item '{itemPrefab.name}'.");

            return false;
        }

        /// <summary>
        /// Tries each name in order as a path under parent and returns the first one found that is
        /// active itself; an inactive match is passed over for later names. Returns null for a null
        /// parent or when nothing matches.
        /// </summary>
        public static GameObject FindChild(GameObject parent, string[] possibleNames)
        {
            if (parent != null)
            {
                for (int i = 0; i < possibleNames.Length; i++)
                {
                    Transform t = parent.transform.Find(possibleNames[i]);

                    if (t != null && t.gameObject.activeSelf)
                    {
                        return t.gameObject;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Casts straight down up to maxHeight, optionally against water, and reports the first
        /// surface hit; the default infinite height searches all the way down. On a miss
        /// closestPoint is zero and the result is false.
        /// </summary>
        public static bool FindSurface(Vector3 referencePosition, out Vector3 closestPoint, bool includeWater = false, float maxHeight = float.PositiveInfinity)
        {
            if (Physics.Raycast(referencePosition, Vector3.down, out RaycastHit hitInfo, maxHeight, includeWater ? Cache.LayerMaskEnvWithWater : Cache.LayerMaskEnvironment))
            {
                closestPoint = hitInfo.point;

                return true;
            }
            else
            {
                closestPoint = Vector3.zero;

                return false;
            }
        }

        /// <summary>
        /// Exponential ease-out normalised so progress is 0 at the start and exactly 1 at
        /// travelTime. With sharpness 6, half the time gives (1 − e^−3)/(1 − e^−6) ≈ 0.95 of the
        /// way. Elapsed time is clamped, so anything past travelTime stays at target, and a
        /// non-positive travelTime snaps straight to target.
        /// </summary>
        public static Vector3 GetEaseOutPosition(Vector3 start, Vector3 target, float elapsedTime, float travelTime, float sharpness = 6f)
        {
            if (travelTime <= 0f)
            {
                return target;
            }

            float normalizedTime = Mathf.Clamp01(elapsedTime / travelTime);
            // Dividing by this stretches progress so it reaches 1 at normalizedTime 1 instead of
            // stopping short at 1 − e^−sharpness.
            float totalProgress = 1f - Mathf.Exp(-sharpness);
            float easedProgress = (1f - Mathf.Exp(-sharpness * normalizedTime)) / totalProgress;

            return Vector3.Lerp(start, target, easedProgress);
        }

        /// <summary>
        /// Time derivative of GetEaseOutPosition in units per second. For 10 units over 2 s with
        /// sharpness 6 it starts near 10 × (6 / 0.9975) / 2 ≈ 30 and falls to about 0.075 at the
        /// end. Past travelTime the clamp keeps that final small value rather than returning zero.
        /// </summary>
        public static Vector3 GetEaseOutVelocity(Vector3 start, Vector3 target, float elapsedTime, float travelTime, float sharpness = 6f)
        {
            if (travelTime <= 0f)
            {
                return Vector3.zero;
            }

            float normalizedTime = Mathf.Clamp01(elapsedTime / travelTime);
            float totalProgress = 1f - Mathf.Exp(-sharpness);
            float progressPerSecond = sharpness * Mathf.Exp(-sharpness * normalizedTime) / totalProgress;

            return (target - start) * (progressPerSecond / travelTime);
        }

        public static bool GetSpawnPoint(Vector3 referencePosition, Vector3 direction, float range, float spawnObjectRadius, float maxSpawnHeightDifference, out Vector3 spawnPoint, bool includeWater = false)
        {
            bool hitSomething = Physics.Raycast(referencePosition, direction, out RaycastHit hitInfo, range, includeWater ? Cache.LayerMaskEnvWithWater : Cache.LayerMaskEnvironment);
            
            // On a hit the point is pulled back by half spawnObjectRadius from the hit; otherwise
            // it lies at full range. With range 10, a hit at 6 and radius 1, the point is 5.5
            // along direction, which therefore needs to be unit length.
            spawnPoint = referencePosition + direction * (hitSomething ? hitInfo.distance - (spawnObjectRadius / 2) : range);

            if (maxSpawnHeightDifference > 0f)
            {
                // When a positive height difference is given, the point is dropped onto the
                // surface below within that distance, and the whole call fails if no surface is
                // that close.
                if (Physics.Raycast(spawnPoint, Vector3.down, out RaycastHit hitDown, maxSpawnHeightDifference, includeWater ? Cache.LayerMaskEnvWithWater : Cache.LayerMaskEnvironment))
                {
                    spawnPoint = new Vector3(spawnPoint.x, hitDown.point.y, spawnPoint.z);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Three paths: with a network scene, instantiate directly; without one, a networked prefab
        /// is swapped for a cached clone stripped of network components; a prefab without ZNetView
        /// is instantiated as is.
        /// </summary>
        public static GameObject SpawnGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject go = null;

            if (ZNetScene.instance != null)
            {
                go = UnityEngine.Object.Instantiate(prefab, position, rotation);

                // FxSyncThrottle is added only to objects that sync their transform yet have no
                // Rigidbody and are not characters.
                if
                (
                    go.TryGetComponent(out ZSyncTransform _) &&
                    !go.TryGetComponent(out Rigidbody _) &&
                    !go.TryGetComponent(out Character _)
                )
                {
                    go.AddComponent<FxSyncThrottle>();
                }
            }
            else if (prefab.TryGetComponent(out ZNetView _))
            {
                // GetOfflinePrefab removes ZNetView and ZSyncTransform so the object can exist
                // without a network scene.
                go = UnityEngine.Object.Instantiate(GetOfflinePrefab(prefab), position, rotation);
            }
            else
            {
                go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            }

            return go;
        }

        /// <summary>
        /// Spawns at the parent's position and rotation, then parents it; SetParent keeps the world
        /// position, so the object stays where it spawned.
        /// </summary>
        public static GameObject SpawnGameObject(GameObject prefab, Transform parent)
        {
            var go = SpawnGameObject(prefab, parent.transform.position, parent.transform.rotation);
            go.transform.SetParent(parent);

            return go;
        }

        /// <summary>
        /// Resolves the prefab by name through ZNetScene.instance, so this overload needs a network
        /// scene to exist.
        /// </summary>
        public static GameObject SpawnGameObject(string prefab, Vector3 position, Quaternion rotation)
        {
            return SpawnGameObject(ZNetScene.instance.GetPrefab(prefab), position, rotation);
        }

        public static GameObject SpawnGameObject(string prefab, Transform parent)
        {
            var go = SpawnGameObject(prefab, parent.transform.position, parent.transform.rotation);
            go.transform.SetParent(parent);

            return go;
        }

        /// <summary>
        /// Spawns the object registered for the clip in Resources.AudioClips and returns its
        /// AudioPlayer component.
        /// </summary>
        public static AudioPlayer PlaySoundEffect(AudioClip audioClip, Vector3 position)
        {
            return SpawnGameObject(GetSFXGameObject(audioClip), position, Quaternion.identity).GetComponent<AudioPlayer>();
        }

        public static AudioPlayer PlaySoundEffect(AudioClip audioClip, Transform parent)
        {
            return SpawnGameObject(GetSFXGameObject(audioClip), parent).GetComponent<AudioPlayer>();
        }

        /// <summary>
        /// Uses ZNetScene.Destroy when a network scene exists and plain Unity destruction
        /// otherwise; a null object is ignored.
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
        /// Runs at most once per effect, since an object already carrying FxDestroyer is skipped.
        /// For a valid networked effect, each other player within DestroyFxEventRange gets an RPC
        /// with the effect's id and flags so it tears down its own copy; the local copy is then
        /// processed directly, which is why the local player is left out of the loop.
        /// </summary>
        public static void DestroyFx(GameObject fx, bool forceStop = true, bool destroyParent = false)
        {
            if (fx != null && !fx.TryGetComponent(out FxDestroyer _))
            {
                ZNetView nView = fx.GetComponent<ZNetView>();

                if (nView != null && nView.IsValid())
                {
                    var gameObjectId = nView.GetZDO().m_uid;
                    Vector3 effectPosition = fx.transform.position;

                    foreach (Player otherPlayer in Player.GetAllPlayers())
                    {
                        if
                        (
                            otherPlayer != null &&
                            otherPlayer != Player.m_localPlayer &&
                            otherPlayer.m_nview != null &&
                            otherPlayer.m_nview.IsValid() &&
                            Vector3.Distance(otherPlayer.transform.position, effectPosition) <= DestroyFxEventRange
                        )
                        {
                            otherPlayer.m_nview.InvokeRPC("NorseDemigods-DestroyFx", gameObjectId, forceStop, destroyParent);
                        }
                    }
                }

                ProcessDestroyFx(fx, forceStop, destroyParent);
            }
        }

        /// <summary>
        /// Claims ownership and returns the owner to give it back to later, or 0 when there is
        /// nothing to return. If a handback for this view is still pending, it is cancelled and its
        /// stored owner returned, so repeated claims keep the first owner rather than this client's
        /// own id. Pair with ReturnOwnershipLater.
        /// </summary>
        public static long TakeOwnership(ZNetView nView)
        {
            if (nView == null || !nView.IsValid())
            {
                return 0;
            }

            for (int i = PendingOwnershipReturns.Count - 1; i >= 0; i--)
            {
                if (PendingOwnershipReturns[i].NView == nView)
                {
                    long previousOwner = PendingOwnershipReturns[i].PreviousOwner;
                    PendingOwnershipReturns.RemoveAt(i);
                    nView.ClaimOwnership();

                    return previousOwner;
                }
            }

            // Already the owner with nothing pending: 0 is returned, which ReturnOwnershipLater
            // ignores.
            if (nView.IsOwner())
            {
                return 0;
            }

            long owner = nView.GetZDO().GetOwner();
            nView.ClaimOwnership();

            return owner;
        }

        /// <summary>
        /// Queues a handback at Time.time + delay; a previous owner of 0 or a null view queues
        /// nothing. Nothing happens until UpdateOwnershipReturns runs at or after that time.
        /// </summary>
        public static void ReturnOwnershipLater(ZNetView nView, long previousOwner, float delay)
        {
            if (previousOwner == 0 || nView == null)
            {
                return;
            }

            PendingOwnershipReturns.Add(new PendingOwnershipReturn
            {
                NView = nView,
                PreviousOwner = previousOwner,
                ReturnTime = Time.time + delay
            });
        }

        public static void UpdateOwnershipReturns()
        {
            // Walks backwards so RemoveAt does not shift the entries still to be visited.
            for (int i = PendingOwnershipReturns.Count - 1; i >= 0; i--)
            {
                PendingOwnershipReturn returnRequest = PendingOwnershipReturns[i];

                if (Time.time < returnRequest.ReturnTime)
                {
                    continue;
                }

                // A due entry is removed even when the handback below is skipped, so it is never
                // retried.
                PendingOwnershipReturns.RemoveAt(i);

                // Ownership goes back only if the view is still valid, still owned here and the
                // previous owner is still connected; otherwise this client keeps it.
                if (returnRequest.NView != null && returnRequest.NView.IsValid() && returnRequest.NView.IsOwner() && ZNet.instance != null && ZNet.instance.IsConnected(returnRequest.PreviousOwner))
                {
                    returnRequest.NView.GetZDO().SetOwner(returnRequest.PreviousOwner);
                }
            }
        }

        /// <summary>
        /// Only the owner writes the flag, storing it once in the synced object data for other
        /// clients to read.
        /// </summary>
        public static void MarkPassiveEffect(GameObject fx)
        {
            if (fx != null && fx.TryGetComponent(out ZNetView nView) && nView.IsValid() && nView.IsOwner())
            {
                nView.GetZDO().Set(PassiveEffectHash, true);
            }
        }

        /// <summary>
        /// On non-owner clients with passive effects disabled in config, hides an effect the owner
        /// marked as passive by disabling its renderers and lights and muting its audio, inactive
        /// children included. The owner's own copy is never hidden, and the object stays alive and
        /// networked.
        /// </summary>
        public static void HidePassiveEffectIfDisabled(GameObject fx)
        {
            if
            (
                Configs.EnablePassiveSpecialEffects.Value ||
                fx == null ||
                !fx.TryGetComponent(out ZNetView nView) ||
                !nView.IsValid() ||
                nView.IsOwner() ||
                !nView.GetZDO().GetBool(PassiveEffectHash, false)
            )
            {
                return;
            }

            foreach (Renderer renderer in fx.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }

            foreach (Light light in fx.GetComponentsInChildren<Light>(true))
            {
                light.enabled = false;
            }

            foreach (AudioSource audioSource in fx.GetComponentsInChildren<AudioSource>(true))
            {
                audioSource.mute = true;
            }
        }

        /// <summary>
        /// Destroys the game objects of the active lights under the effect, then hands the rest to
        /// an FxDestroyer configured with the flags. That component is also the marker DestroyFx
        /// and RPC_DestroyFx check to avoid a second run.
        /// </summary>
        public static void ProcessDestroyFx(GameObject fx, bool forceStop = true, bool destroyParent = false)
        {
            foreach (Light light in fx.GetComponentsInChildren<Light>())
            {
                DestroyGameObject(light.gameObject);
            }

            FxDestroyer fxDestroyer = fx.AddComponent<FxDestroyer>();
            fxDestroyer.ForceStop = forceStop;
            fxDestroyer.DestroyParent = destroyParent;
        }

        /// <summary>
        /// Keeps one network-free clone per prefab name hash, named with an "_offline" suffix. The
        /// first call clones through PrefabManager and destroys ZNetView and ZSyncTransform on the
        /// clone; later calls return the cached clone, so prefabs sharing a name share one clone.
        /// </summary>
        public static GameObject GetOfflinePrefab(GameObject prefab)
        {
            int stableHashCode = StringExtensionMethods.GetStableHashCode(prefab.name);

            if (Cache.OfflinePrefabs.ContainsKey(stableHashCode))
            {
                return Cache.OfflinePrefabs[stableHashCode];
            }

            GameObject offlinePrefab = PrefabManager.Instance.CreateClonedPrefab(prefab.name + "_offline", prefab);

            if (offlinePrefab.TryGetComponent(out ZNetView nView))
            {
                UnityEngine.Object.Destroy(nView);
            }

            if (offlinePrefab.TryGetComponent(out ZSyncTransform zSyncTransform))
            {
                UnityEngine.Object.Destroy(zSyncTransform);
            }

            Cache.OfflinePrefabs.Add(stableHashCode, offlinePrefab);

            return offlinePrefab;
        }

        /// <summary>
        /// A clip with no registered object gives null.
        /// </summary>
        public static GameObject GetSFXGameObject(AudioClip audioClip)
        {
            if (!Resources.AudioClips.Keys.Contains(audioClip))
            {
                return null;
            }

            return Resources.AudioClips[audioClip];
        }

        /// <summary>
        /// Puts back the recorded original shared data for every inventory item and for the unarmed
        /// weapon whose shared name has an entry, undoing swaps made with
        /// GetCachedModifiedItemSharedData. Items never recorded are left alone.
        /// </summary>
        public static void RestoreOriginalItemSharedData(Player player)
        {
            if (player == null)
            {
                return;
            }

            List<ItemData> itemDatas = new List<ItemData>();

            if (player.GetInventory() != null)
            {
                itemDatas.AddRange(player.GetInventory().GetAllItems());
            }

            if (player.m_unarmedWeapon != null)
            {
                itemDatas.Add(player.m_unarmedWeapon.m_itemData);
            }

            foreach (ItemData itemData in itemDatas)
            {
                if (itemData != null && itemData.m_shared != null && Cache.OriginalItemSharedDataDictionary.TryGetValue(itemData.m_shared.m_name, out SharedData originalSharedData))
                {
                    itemData.m_shared = originalSharedData;
                }
            }
        }

        /// <summary>
        /// Records the item's current shared data as the original the first time its name is seen;
        /// later calls never overwrite that record. Returns one clone per name-and-ability key,
        /// created on first request and reused afterwards, so changes made to it are seen by every
        /// later caller with the same key.
        /// </summary>
        public static SharedData GetCachedModifiedItemSharedData(ItemData itemData, Type ability)
        {
            var itemDataKey = Cache.GetCachedItemDataKey(itemData.m_shared.m_name, ability);

            if (!Cache.OriginalItemSharedDataDictionary.ContainsKey(itemData.m_shared.m_name))
            {
                Cache.OriginalItemSharedDataDictionary.Add(itemData.m_shared.m_name, itemData.m_shared);
            }

            if (!Cache.ModifiedItemSharedDataDictionary.ContainsKey(itemDataKey))
            {
                Cache.ModifiedItemSharedDataDictionary.Add(itemDataKey, CloneItemSharedData(itemData.m_shared));
            }

            return Cache.ModifiedItemSharedDataDictionary[itemDataKey];
        }

        /// <summary>
        /// Shallow field copy through CloneClassObject, then separate clones of the primary and
        /// secondary attack so edits to them do not reach the original; other reference fields stay
        /// shared with it.
        /// </summary>
        public static SharedData CloneItemSharedData(SharedData originalItemSharedData)
        {
            var clonedDataObj = CloneClassObject(originalItemSharedData);
            clonedDataObj.m_attack = originalItemSharedData.m_attack.Clone();
            clonedDataObj.m_secondaryAttack = originalItemSharedData.m_secondaryAttack.Clone();

            return clonedDataObj;
        }

        /// <summary>
        /// Creates a T through its public parameterless constructor, then copies every instance
        /// field, public and private, and every writable property by reflection. References are
        /// copied as references, so the result is a shallow copy.
        /// </summary>
        public static T CloneClassObject<T>(T originalObject) where T : class
        {
            object cloneObject = Activator.CreateInstance(typeof(T));

            var fields = originalObject.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            foreach (var field in fields)
            {
                field.SetValue(cloneObject, field.GetValue(originalObject));
            }

            var properties = originalObject.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            foreach (var property in properties)
            {
                if (property.CanWrite)
                {
                    property.SetValue(cloneObject, property.GetValue(originalObject));
                }
            }

            return cloneObject as T;
        }

        /// <summary>
        /// Adds a component of the original's runtime type to destination and copies only fields
        /// and properties whose type is one of elementTypesToCopy or derives from one; everything
        /// else keeps the new component's defaults. Passing no types copies nothing.
        /// </summary>
        public static T CopyComponent<T>(T original, GameObject destination, params Type[] elementTypesToCopy) where T : Component
        {
            Type type = original.GetType();
            var dst = destination.AddComponent(type);

            foreach (var fInfo in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                foreach (Type t in elementTypesToCopy)
                {
                    if (Jotunn.Utils.ReflectionHelper.IsSameOrSubclass(fInfo.FieldType, t))
                    {
                        fInfo.SetValue(dst, fInfo.GetValue(original));
                        break;
                    }
                }
            }

            foreach (var pInfo in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                foreach (Type t in elementTypesToCopy)
                {
                    if (Jotunn.Utils.ReflectionHelper.IsSameOrSubclass(pInfo.PropertyType, t))
                    {
                        pInfo.SetValue(dst, pInfo.GetValue(original));
                        break;
                    }
                }
            }
            return dst as T;
        }

        /// <summary>
        /// Returns a placeholder for a null or empty format, and the unformatted text when
        /// string.Format throws, so "{0} and {1}" with one argument comes back as "{0} and {1}".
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
        /// Splits on commas, trims and drops empty entries, so " a, ,b " gives [a, b]. Only null
        /// input returns false; an empty string gives an empty list and true.
        /// </summary>
        public static bool StringToList(string stringToParse, ref List<string> result)
        {
            result = null;

            if (stringToParse != null)
            {
                result = stringToParse.Split(',')
                       .Select(x => x.Trim())
                       .Where(x => x.Length > 0)
                       .ToList();
            }

            return result != null;
        }

        /// <summary>
        /// Parses comma-separated unsigned integers that must be strictly increasing: "1, 5, 10"
        /// gives [1, 5, 10], while "5,5" or "10,2" fail with null. Unparsable tokens are skipped,
        /// so "1,x,3" gives [1, 3] and input with only bad tokens gives an empty list and true.
        /// Null or empty input fails.
        /// </summary>
        public static bool StringToUIntegersInSequence(string stringToParse, ref List<uint> result)
        {
            result = null;

            if (!string.IsNullOrEmpty(stringToParse))
            {
                string[] tokens = stringToParse.Split(',');
                result = new List<uint>();

                for (int i = 0; i < tokens.Length; i++)
                {
                    if (uint.TryParse(tokens[i].Trim(), out uint value))
                    {
                        if (result.Count == 0 || value > result[result.Count - 1])
                        {
                            result.Add(value);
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
        /// Parses "name:amount" pairs separated by commas, so "Wood:5, Stone:2" gives {Wood: 5,
        /// Stone: 2}. A malformed pair, empty name, repeated name, non-integer or amount of 0 or
        /// less makes the whole result null and false; a trailing comma also fails because its
        /// empty pair has no colon. Null or empty input fails.
        /// </summary>
        public static bool StringToRecipe(string stringToParse, ref Dictionary<string, int> result)
        {
            result = null;
            if (!string.IsNullOrEmpty(stringToParse))
            {
                string[] resultComponents = stringToParse.Split(',');

                result = new Dictionary<string, int>();

                for (int i = 0; i < resultComponents.Length; i++)
                {
                    string[] recipeComponents = resultComponents[i].Split(':');

                    if (recipeComponents.Length == 2)
                    {
                        string prefabName = recipeComponents[0].Trim();

                        if (!string.IsNullOrEmpty(prefabName) && !result.ContainsKey(prefabName) && int.TryParse(recipeComponents[1].Trim(), out int amount) && amount > 0)
                        {
                            result.Add(prefabName, amount);

                            continue;
                        }
                    }

                    result = null;

                    break;
                }
            }

            return result != null;
        }

        /// <summary>
        /// Searches the plugin path and all subfolders for the plugin's DLL and returns the folder
        /// of the first match. Returns null when the path is unset, does not exist or holds no such
        /// file.
        /// </summary>
        public static string GetModFolder()
        {
            if (Paths.PluginPath != null)
            {
                var pluginFolder = new System.IO.DirectoryInfo(Paths.PluginPath);

                if (pluginFolder.Exists)
                {
                    var foundFiles = System.IO.Directory.GetFiles(pluginFolder.FullName, $"{NorseDemigods.PluginName}.dll", System.IO.SearchOption.AllDirectories);

                    if (foundFiles.Any())
                    {
                        string folderName = System.IO.Path.GetDirectoryName(foundFiles.First());

                        if (!string.IsNullOrEmpty(folderName))
                        {
                            return folderName;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This and the next two handlers forward to the local player's demigod and do nothing
        /// without a local player or demigod; the sender id is not used.
        /// </summary>
        public static void RPC_OnCharacterDeath(long sender, string characterToken, Vector3 characterLastPosition)
        {
            if (Player.m_localPlayer != null && TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
            {
                demigod.OnCharacterDeath(characterToken, characterLastPosition);
            }
        }

        public static void RPC_OnVictimDeath(long sender, Vector3 victimPosition)
        {
            if (Player.m_localPlayer != null && TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
            {
                demigod.OnVictimDeath(victimPosition);
            }
        }

        public static void RPC_OnVictimBackstab(long sender, float damage)
        {
            if (Player.m_localPlayer != null && TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
            {
                demigod.OnVictimBackstab(damage);
            }
        }

        /// <summary>
        /// Raises Unarmed only for a DemigodFenrir whose player is currently unarmed, using the
        /// experience the demigod derives from the damage; non-positive damage is ignored.
        /// </summary>
        public static void RPC_OnTreeDamaged(long sender, float damage)
        {
            if (damage > 0 && Player.m_localPlayer != null && TryGetDemigod(Player.m_localPlayer, out DemigodFenrir demigod) && IsPlayerUnarmed(Player.m_localPlayer))
            {
                demigod.DemigodStatusEffect.RaiseSkill(Skills.SkillType.Unarmed, demigod.GetSkillUnarmedExperiencePerPunchedTree(damage));
            }
        }

        /// <summary>
        /// Applies a faction received as an int to the character found by id; ids not present on
        /// this client are ignored. The int is cast straight back to Character.Faction, so both
        /// sides must agree on the enum values.
        /// </summary>
        public static void RPC_SetFaction(long sender, ZDOID characterId, int faction)
        {
            GameObject targetGameObject = ZNetScene.instance.FindInstance(characterId);

            if (targetGameObject != null && targetGameObject.TryGetComponent(out Character character))
            {
                SetCharacterFaction(character, (Character.Faction)faction);
            }
        }

        /// <summary>
        /// Runs on the victim's owner. Prunes expired entries first, then merges the new flags with
        /// any existing entry for the same pair and re-adds it with a fresh expiry. Example: Spirit
        /// recorded, then Poison within 5 s, gives one entry with both bits whose timer restarts
        /// from the second call.
        /// </summary>
        public static void RPC_PierceDamageResistance(long sender, ZDOID victimId, ZDOID attackerId, int damageTypes)
        {
            PendingPierces.RemoveAll(x => x.ExpireTime <= Time.time);

            int index = PendingPierces.FindIndex(x => x.Victim == victimId && x.Attacker == attackerId);

            if (index >= 0)
            {
                damageTypes |= PendingPierces[index].DamageTypes;
                PendingPierces.RemoveAt(index);
            }

            PendingPierces.Add(new PendingPierce
            {
                Victim = victimId,
                Attacker = attackerId,
                DamageTypes = damageTypes,
                ExpireTime = Time.time + PendingPierceDuration
            });
        }

        /// <summary>
        /// Sends the RPC only when the victim is Immune or VeryResistant to this damage type,
        /// addressed to the victim's owner, since that client holds the list
        /// ConsumePiercedDamageTypes reads. Both network views must be valid.
        /// </summary>
        public static void PierceDamageResistance(Player attacker, Character victim, HitData.DamageType damageType)
        {
            if (attacker.m_nview == null || !attacker.m_nview.IsValid() || victim.m_nview == null || !victim.m_nview.IsValid())
            {
                return;
            }

            if (IsPierceableDamageModifier(victim.m_damageModifiers.GetModifier(damageType)))
            {
                attacker.m_nview.InvokeRPC
                (
                    victim.m_nview.GetZDO().GetOwner(),
                    "NorseDemigods-PierceDamageResistance",
                    victim.m_nview.GetZDO().m_uid,
                    attacker.GetZDOID(),
                    (int)damageType
                );
            }
        }

        /// <summary>
        /// Looks only at the Spirit and Poison bits; for each set bit whose modifier is Immune or
        /// VeryResistant, lowers it to Resistant on the character's own modifiers. Other damage
        /// types in the mask are ignored.
        /// </summary>
        public static void PierceDamageResistances(Character character, int damageTypes)
        {
            if ((damageTypes & (int)HitData.DamageType.Spirit) != 0 && IsPierceableDamageModifier(character.m_damageModifiers.m_spirit))
            {
                character.m_damageModifiers.m_spirit = HitData.DamageModifier.Resistant;
            }

            if ((damageTypes & (int)HitData.DamageType.Poison) != 0 && IsPierceableDamageModifier(character.m_damageModifiers.m_poison))
            {
                character.m_damageModifiers.m_poison = HitData.DamageModifier.Resistant;
            }
        }

        /// <summary>
        /// Sets the faction and, for monster AI, switches attacking player objects off when joining
        /// the Players faction; for any other faction the setting is copied back from the prefab's
        /// MonsterAI. If no prefab can be found, the current setting is kept.
        /// </summary>
        public static void SetCharacterFaction(Character character, Character.Faction faction)
        {
            character.m_faction = faction;

            BaseAI baseAI = character.GetBaseAI();

            if (baseAI != null && baseAI is MonsterAI monsterAI)
            {
                if (faction == Character.Faction.Players)
                {
                    monsterAI.m_attackPlayerObjects = false;
                }
                else
                {
                    // Looks the prefab up by the instance's prefab name, which needs a network
                    // scene; without one the lookup is skipped.
                    GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(Utils.GetPrefabName(character.gameObject)) : null;

                    if (prefab != null && prefab.TryGetComponent(out MonsterAI monsterPrefabAI))
                    {
                        monsterAI.m_attackPlayerObjects = monsterPrefabAI.m_attackPlayerObjects;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the found object and, for characters, zeroes body velocity and refreshes ground
        /// contact with a zero time step at the new spot. Unknown ids are ignored.
        /// </summary>
        public static void RPC_TeleportCharacter(long sender, ZDOID characterId, Vector3 teleportPosition)
        {
            GameObject characterObj = ZNetScene.instance.FindInstance(characterId);

            if (characterObj != null)
            {
                characterObj.transform.position = teleportPosition;

                if (characterObj.TryGetComponent(out Character characterObjAsCharacter))
                {
                    characterObjAsCharacter.m_body.linearVelocity = Vector3.zero;
                    characterObjAsCharacter.UpdateGroundContact(0f);
                }
            }
        }

        /// <summary>
        /// Receiving side of DestroyFx: processes the local copy unless it is missing or already
        /// carries an FxDestroyer.
        /// </summary>
        public static void RPC_DestroyFx(long sender, ZDOID gameObjectId, bool forceStop, bool destroyParent)
        {
            GameObject fx = ZNetScene.instance.FindInstance(gameObjectId);

            if (fx != null && !fx.TryGetComponent(out FxDestroyer _))
            {
                ProcessDestroyFx(fx, forceStop, destroyParent);
            }
        }
    }
}
