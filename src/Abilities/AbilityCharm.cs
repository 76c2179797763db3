/*
 * Implements a charm ability that moves a creature the camera points at into the owner's faction
 * for a time that grows with the demigod skill level, with a chance to tame it permanently
 * instead. CanExecute raycasts for a suitable target and stores it in charmingCreature. Execute
 * then tames or charms it and grants skill experience scaled by its maximum health. Each charm is
 * tracked in charmedCreatures: Update counts down the timers and restores the original faction
 * when a charm expires, the creature dies or is gone, or it strays too far, while Stop ends all
 * charms at once. Faction changes go through an RPC when the creature has a valid network view and
 * are applied locally otherwise.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityCharm : DemigodAbility
    {
        /// <summary>
        /// Target picked by the last successful CanExecute and used by Execute.
        /// </summary>
        private Character charmingCreature;
        /// <summary>
        /// Update releases any charmed creature farther than this many units from the owner.
        /// </summary>
        private const float DistanceToUnsummon = 55f;
        /// <summary>
        /// Seconds between the repeated charm effects shown over each charmed creature.
        /// </summary>
        private const float FxCharmSpawnFrequency = 3f;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AbilityXpGranted;
        private static ConfigEntry<int> CharmDurationAtBaseLevel;
        private static ConfigEntry<int> CharmDurationAtMaxLevel;
        private static ConfigEntry<int> CharmRange;
        private static ConfigEntry<int> HealthLimitPerLevel;
        private static ConfigEntry<int> TameChance;
        private static ConfigEntry<int> TameChanceWhenTaming;
        private static ConfigEntry<int> InfusedAbilityCooldown;

        /// <summary>
        /// Active charms, each holding its creature, original faction and timers; entries are
        /// removed only through BreakCharm.
        /// </summary>
        private readonly List<CharmedCreature> charmedCreatures = new List<CharmedCreature>();

        /// <summary>
        /// Binds the settings; the value ranges keep, for example, the charm durations within 1 to
        /// 300 seconds and the tame chances within 0 to 100 percent.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 10, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            AbilityXpGranted = config.Bind(category, Configs.GenerateConfigKey("AbilityXpGranted", " /100 hp"), 2, new ConfigDescription("Experience granted to the demigod skill per 100 health points of the charmed creature.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            CharmDurationAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("CharmDurationAtBaseLevel", "seconds"), 15, new ConfigDescription("Determines the time, in seconds, that the charmed creature will stay under the player's influence at demigod skill level zero.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
            CharmDurationAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("CharmDurationAtMaxLevel", "seconds"), 30, new ConfigDescription("Determines the time, in seconds, that the charmed creature will stay under the player's influence at the maximum demigod skill level.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
            CharmRange = config.Bind(category, Configs.GenerateConfigKey("CharmRange"), 20, new ConfigDescription("Determines the maximum distance from the player at which the target creature can be charmed.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            HealthLimitPerLevel = config.Bind(category, Configs.GenerateConfigKey("HealthLimitPerLevel"), 20, new ConfigDescription("Determines the maximum health per demigod skill level that a creature must have in order to be charmed. A value of '15' would mean that any creature with a maximum of 1500 health points could be charmed at the maximum demigod skill level.", new AcceptableValueRange<int>(1, 500), Configs.IsAdminOnlyAndAdvanced));
            TameChance = config.Bind(category, Configs.GenerateConfigKey("TameChance", "%"), 10, new ConfigDescription("Determines the chance that the charmed creature will be permanently tamed (if tameable).", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            TameChanceWhenTaming = config.Bind(category, Configs.GenerateConfigKey("TameChanceWhenTaming", "%"), 20, new ConfigDescription("Determines the additional chance that the charmed creature will be permanently tamed (if tameable and already in the process of taming that creature). Adds up to the 'Time Chance' value.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            InfusedAbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityCooldown", "seconds"), 5, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 600), Configs.SetOrder(-1, true)));
        }

        public AbilityCharm(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        /// <summary>
        /// Energy cost and cooldown come from config here; CanExecute may later overwrite both for
        /// infused owners.
        /// </summary>
        public AbilityCharm(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityCharm;
            EnergyCost = AbilityEnergyCost.Value;
            Cooldown = AbilityCooldown.Value;
        }

        public override string GetTooltip()
        {
            // The two tame chances are passed separately; Execute adds them together for a
            // creature that is already being tamed.
            return Helper.SafeFormat(base.GetTooltip(), CharmDurationAtBaseLevel.Value, CharmDurationAtMaxLevel.Value, HealthLimitPerLevel.Value, TameChance.Value, TameChanceWhenTaming.Value);
        }

        public override string GetStatusTooltip()
        {
            // Shows the charm duration at the owner's current skill level, floored first.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetCharmDuration().ToString("0"));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value);
        }

        public override void Update(float dt)
        {
            // Walks backwards because BreakCharm removes the entry at x, which would otherwise
            // shift the next entry into the current index and skip it.
            for (int x = charmedCreatures.Count - 1; x >= 0; x--)
            {
                charmedCreatures[x].CharmTimer -= dt;

                // Releases the charm if the creature is gone, dead, out of time or more than 55
                // units from the owner; BreakCharm restores the faction only if the creature is
                // still alive.
                if (charmedCreatures[x].Creature == null || charmedCreatures[x].Creature.gameObject == null || charmedCreatures[x].Creature.GetHealth() <= 0f || charmedCreatures[x].CharmTimer <= 0f || Vector3.Distance(charmedCreatures[x].Creature.transform.position, Owner.transform.position) > DistanceToUnsummon)
                    BreakCharm(x);
                else
                {
                    charmedCreatures[x].FxTimer -= dt;

                    if (charmedCreatures[x].FxTimer <= 0)
                    {
                        Helper.SpawnGameObject("vfx_boar_love", charmedCreatures[x].Creature.transform.position + (charmedCreatures[x].Creature.GetHeight() * Vector3.up), Quaternion.identity);
                        // Adding the period instead of resetting keeps the leftover time, so the
                        // effects stay about 3 seconds apart even with uneven frame times.
                        charmedCreatures[x].FxTimer += FxCharmSpawnFrequency;
                    }
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, true, true))
                return false;

            // Infusion swaps in InfusedAbilityCooldown and makes the charm free. Both fields are
            // written on the ability itself, so the change lasts past this call.
            if (Helper.AreAbilitiesInfused(Owner))
            {
                if (Cooldown != InfusedAbilityCooldown.Value)
                    Cooldown = InfusedAbilityCooldown.Value;

                if (EnergyCost > 0)
                    EnergyCost = 0;
            }

            if (!base.CanExecute(showMessage))
                return false;

            // Aims with a ray from the camera along its view for up to CharmRange units, hitting
            // character colliders only.
            if (Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out var hitData, CharmRange.Value, Cache.LayerMaskCharacters))
            {
                GameObject root = Projectile.FindHitObject(hitData.collider);

                if (root != null)
                {
                    // Only living creatures that are not players or bosses and are driven by
                    // MonsterAI qualify.
                    if (root.TryGetComponent(out Character creature) && !(creature is Player) && creature.GetHealth() > 0f && !creature.IsBoss() && creature.GetBaseAI() is MonsterAI)
                    {
                        // The creature must be hostile to the owner, or be untamed and have a
                        // Tameable component.
                        if (Helper.AreCharactersEnemies(Owner, creature) || (creature.TryGetComponent(out Tameable tameable) && !creature.IsTamed()))
                        {
                            // A creature that is already charmed is refused without the message
                            // below.
                            if (charmedCreatures.FirstOrDefault(x => x.Creature == creature) == null)
                            {
                                // With 20 health per level at skill 25 the limit is 500, so a
                                // 600-health creature is too strong. At skill 0 the limit is 0, so
                                // any creature with positive maximum health is refused.
                                if (creature.GetMaxHealth() <= GetHealthLimit())
                                {
                                    charmingCreature = creature;
                                    return true;
                                }

                                if (showMessage)
                                    Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_charm_too_strong"), 0, null);
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override void Execute()
        {
            Owner.StartEmote("cheer");
            Helper.SpawnGameObject("vfx_boar_love", charmingCreature.transform.position + (charmingCreature.GetHeight() * Vector3.up), Quaternion.identity);
            Helper.PlaySoundEffect(Resources.SfxCharm, Owner.gameObject.transform);

            Tameable tameable = charmingCreature.GetComponent<Tameable>();

            if (tameable != null)
            {
                // Remaining time below the full taming time means taming has already progressed,
                // which earns the extra chance. Defaults give 10 + 20 = 30%, and sums of 100 or
                // more always tame.
                if (tameable.GetRemainingTime() < tameable.m_tamingTime)
                {
                    if (UnityEngine.Random.Range(0f, 1f) <= (TameChance.Value + TameChanceWhenTaming.Value) / 100f)
                        TameCreature(charmingCreature, tameable);
                }

                else if (UnityEngine.Random.Range(0f, 1f) <= TameChance.Value / 100f)
                    TameCreature(charmingCreature, tameable);
            }

            // Creatures left untamed, by a failed roll or for lack of a Tameable, are charmed
            // instead.
            if (!charmingCreature.IsTamed())
                CharmCreature(charmingCreature);

            // Experience scales with the creature's maximum health whether it was tamed or
            // charmed; 2 per 100 health on a 300-health creature gives 6.
            Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, GetXpGranted(charmingCreature.GetMaxHealth()));
            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // Stopping the ability releases every charmed creature before the base stop runs.
            BreakCharms();
            base.Stop(keyUp);
        }

        public int GetCharmDuration(float skillLevel)
        {
            // Linear from base to max duration over skill 0 to 100, then rounded. Defaults 15 and
            // 30 at skill 33 give 15 + 15 * 0.33 = 19.95, which rounds to 20 seconds.
            return Mathf.RoundToInt(CharmDurationAtBaseLevel.Value + ((CharmDurationAtMaxLevel.Value - CharmDurationAtBaseLevel.Value) * (skillLevel / 100f)));
        }

        public int GetCharmDuration()
        {
            // Floors the skill level first, so partial progress into a level does not lengthen the
            // charm.
            return GetCharmDuration(Mathf.FloorToInt(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)));
        }

        public int GetHealthLimit(float skillLevel)
        {
            // The limit grows linearly with skill and is floored; CanExecute compares it with the
            // creature's maximum health.
            return Mathf.FloorToInt(HealthLimitPerLevel.Value * skillLevel);
        }

        public int GetHealthLimit()
        {
            return GetHealthLimit(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetXpGranted(float maxHealth)
        {
            // Experience in proportion to maximum health, AbilityXpGranted per 100 points.
            return AbilityXpGranted.Value / 100f * maxHealth;
        }

        /// <summary>
        /// Tames only MonsterAI creatures. The despawn-in-day and event-creature flags are cleared
        /// first, and SetTamed(true) makes Execute skip charming.
        /// </summary>
        private void TameCreature(Character character, Tameable tameable)
        {
            BaseAI monsterAi = character.GetBaseAI();

            if (monsterAi != null)
            {
                if (monsterAi is MonsterAI)
                {
                    (monsterAi as MonsterAI).SetDespawnInDay(false);
                    (monsterAi as MonsterAI).SetEventCreature(false);
                    tameable.Tame();
                    character.SetTamed(true);
                }
            }
        }

        private void CharmCreature(Character creature)
        {
            // Records the original faction before it is changed below, so BreakCharm can restore
            // it. The entry is built from charmingCreature, which Execute passes in as creature.
            charmedCreatures.Add(new CharmedCreature(charmingCreature, charmingCreature.m_faction, GetCharmDuration()));
            ZNetView nyetVyu = creature.GetComponent<ZNetView>();

            // With a valid network view, the faction change goes to every client by RPC, with the
            // faction sent as an int.
            if (nyetVyu != null && nyetVyu.IsValid())
                Owner.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-SetFaction", nyetVyu.GetZDO().m_uid, (int) Owner.m_faction);

            else
            {
                // Without one, the faction is set locally and a MonsterAI is told not to attack
                // player objects.
                creature.m_faction = Owner.m_faction;
                BaseAI ai = creature.GetBaseAI();

                if (ai != null)
                {
                    if (ai is MonsterAI)
                        (ai as MonsterAI).m_attackPlayerObjects = false;
                }
            }
        }

        private void BreakCharms()
        {
            // Goes backwards for the same reason as in Update: each BreakCharm call removes an
            // entry.
            for (int x = charmedCreatures.Count - 1; x >= 0; x--)
                BreakCharm(x);
        }

        private void BreakCharm(int creatureIndex)
        {
            // Restores the faction only for a creature that still exists and is alive, choosing
            // RPC or local change as CharmCreature does; the entry is removed in every case.
            if (charmedCreatures[creatureIndex].Creature != null && charmedCreatures[creatureIndex].Creature.gameObject != null && charmedCreatures[creatureIndex].Creature.GetHealth() > 0)
            {
                ZNetView nyetVyu = charmedCreatures[creatureIndex].Creature.GetComponent<ZNetView>();

                if (nyetVyu != null && nyetVyu.IsValid())
                    Owner.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-SetFaction", nyetVyu.GetZDO().m_uid, (int) charmedCreatures[creatureIndex].OriginalFaction);
                else
                    charmedCreatures[creatureIndex].Creature.m_faction = charmedCreatures[creatureIndex].OriginalFaction;
            }

            charmedCreatures.RemoveAt(creatureIndex);
        }

        /// <summary>
        /// Tracking record for one charmed creature.
        /// </summary>
        public class CharmedCreature
        {
            public Character Creature;
            public Character.Faction OriginalFaction;
            /// <summary>
            /// Seconds left on the charm, counted down by Update.
            /// </summary>
            public float CharmTimer;
            public float FxTimer;

            public CharmedCreature(Character creature, Character.Faction faction, float charmDuration)
            {
                Creature = creature;
                OriginalFaction = faction;
                CharmTimer = charmDuration;
                // Starts at one full period, so the first repeated effect appears 3 seconds after
                // the cast, and Execute already spawns one at the cast itself.
                FxTimer = FxCharmSpawnFrequency;
            }
        }
    }
}
