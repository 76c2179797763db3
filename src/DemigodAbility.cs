/*
 * Base class for activated demigod abilities. The ability's slot type decides which configured
 * hotkey or attack input triggers it. For the local player, Update reads that input, and
 * CanExecute gates activation before Execute spends energy and eitr and starts a cooldown status
 * effect. Buff and channeled abilities then stay active until Stop, while Update drains energy on
 * a fixed period, counts lifetime, ends them when Duration runs out and calls OnBuffTick about
 * once a second. The same slot mapping produces the hotkey text in GetInputTooltip, and a
 * serializable consumable item definition sits alongside.
 */
using System;
using System.Linq;
using System.Text;
using NorseDemigods.StatusEffects;
using UnityEngine;
using UnityEngine.UI;

namespace NorseDemigods {
    public class DemigodAbility : IDemigodEntity {
        #region static variables

        public static bool IsGamePadAbilityModifierActive;

        #endregion

        #region const values

        /// <summary>
        /// Slot values map to configured hotkeys in both GetInputTooltip and ProcessAbilityInput;
        /// the three special-attack values react only to the secondary-attack input.
        /// </summary>
        public enum AbilityType {
            NONE, // This value is never to be used
            SLOT_1,
            SLOT_2,
            SLOT_3,
            SLOT_4,
            TELEPORT,
            SPECIAL_ATTACK,
            SPECIAL_ATTACK_AIR,
            SPECIAL_ATTACK_BLOCKING,
        }

        /// <summary>
        /// Bundles the slot an ability is bound to, the skill types named in special-attack
        /// tooltips, and an untyped properties object.
        /// </summary>
        public struct AbilityParametersStruct {
            public AbilityType AbilityType;
            public Skills.SkillType[] SkillTypes;
            public object Properties;

            public AbilityParametersStruct(AbilityType abilityType, Skills.SkillType[] skillTypes = null, object properties = null) {
                AbilityType = abilityType;
                Properties = properties;

                // A null skill list becomes a one-element array holding the enum's default value,
                // so the special-attack loops in GetInputTooltip always name at least one skill
                // and never index into null.
                if (!ReferenceEquals(skillTypes, null)) {
                    SkillTypes = skillTypes;
                } else {
                    SkillTypes = new Skills.SkillType[1];
                }
            }
        }

        #endregion

        #region private variables

        /// <summary>
        /// Set by Execute to the cooldown effect it creates; CanExecute reads its remaining time
        /// for the cooldown message, and ResetCooldown removes it from the owner.
        /// </summary>
        protected SE_Ability_Cooldown AbilityCooldownStatusEffect;

        /// <summary>
        /// Stable hash of the runtime type name plus "Cooldown", so a subclass named Foo hashes
        /// "FooCooldown"; CanExecute asks the owner's status-effect manager whether an effect with
        /// this hash is present.
        /// </summary>
        private int s_statusEffectCooldown;

        /// <summary>
        /// These timers start at -1 until Execute arms them: energyDrainTimer counts down to the
        /// next one-point drain, tickTimer to the next OnBuffTick, and lifeTimer to the end of
        /// Duration.
        /// </summary>
        private float energyDrainTimer = -1;
        private float tickTimer = -1;
        /// <summary>
        /// lifeTime counts up the seconds since Execute and is zeroed again by Stop.
        /// </summary>
        private float lifeTime, lifeTimer = -1;
        /// <summary>
        /// Points drained in the current activation: -1 outside a draining activation, reset to 0
        /// by Execute, and read by Stop to charge a minimum of one point.
        /// </summary>
        private int energyDrainedSinceActivation = -1;
        private Player owner;
        private Demigod demigod;

        #endregion

        #region accessors

        public DemigodAbility.AbilityParametersStruct AbilityParameters { get; protected set; }
        public Texture2D Icon { get; protected set; }
        public string ClassName { get; set; }
        public string ConfigName { get; set; }
        public string DisplayName { get; set; }
        public int EnergyRequired { get; protected set; }
        public int EnergyCost { get; protected set; }
        public int EitrCost { get; protected set; }
        public float EnergyDrainPeriod { get; protected set; }
        public float Cooldown { get; protected set; }
        public float Duration { get; protected set; }
        public bool IsBuff { get; protected set; }
        public bool IsChanneled { get; protected set; }
        public bool IsActive { get; protected set; }
        public bool CanBeStopped { get; protected set; }
        /// <summary>
        /// Set when a teleport stopped an active ability; stays true until the next Execute clears
        /// it.
        /// </summary>
        public bool StoppedAfterTeleporting { get; private set; }
        public Player Owner { get => owner; set => owner = value; }
        public Demigod Demigod { get => demigod; set => demigod = value; }
        /// <summary>
        /// A positive period means energy is paid one point per period while active, instead of
        /// EnergyCost up front.
        /// </summary>
        public bool DrainsEnergy => EnergyDrainPeriod > 0f;
        public float LifeTime => lifeTime;

        #endregion

        /// <summary>
        /// Leaves Owner and Demigod null, and Update does nothing until Owner is set. Because the
        /// hash uses the runtime type, each subclass gets its own cooldown key.
        /// </summary>
        public DemigodAbility(AbilityParametersStruct abilityInfo) {
            AbilityParameters = abilityInfo;
            Helper.SetupDemigodEntity(this);

            s_statusEffectCooldown = (GetType().Name + "Cooldown").GetStableHashCode();
        }

        /// <summary>
        /// Owner and demigod are assigned before Helper.SetupDemigodEntity runs, so that call
        /// already sees them.
        /// </summary>
        public DemigodAbility(Player owner, Demigod demigod, AbilityParametersStruct abilityInfo) {
            this.owner = owner;
            this.demigod = demigod;
            AbilityParameters = abilityInfo;
            Helper.SetupDemigodEntity(this);

            s_statusEffectCooldown = (GetType().Name + "Cooldown").GetStableHashCode();
        }

        public virtual string GetName() {
            return NorseDemigods.Localization.TryTranslate($"$ability_{ConfigName}_name");
        }

        public virtual string GetTooltip() {
            return NorseDemigods.Localization.TryTranslate($"$ability_{ConfigName}_tooltip");
        }

        public virtual string GetTooltip(string suffix) {
            return NorseDemigods.Localization.TryTranslate($"$ability_{ConfigName}_tooltip_{suffix}");
        }

        /// <summary>
        /// A translation wrapped in square brackets is treated as absent and yields null, so
        /// callers can skip an infused tooltip that has no text.
        /// </summary>
        public virtual string GetInfusedTooltip() {
            string translation = NorseDemigods.Localization.TryTranslate($"$ability_{ConfigName}_infused_tooltip");
            return translation.StartsWith("[") && translation.EndsWith("]") ? null : translation;
        }

        /// <summary>
        /// Same bracket rule as GetInfusedTooltip, applied to the status-tooltip key.
        /// </summary>
        public virtual string GetStatusTooltip() {
            string translation = NorseDemigods.Localization.TryTranslate($"$ability_{ConfigName}_status_tooltip");
            return translation.StartsWith("[") && translation.EndsWith("]") ? null : translation;
        }

        /// <summary>
        /// Builds the readable trigger text for the ability's slot; NONE or any unmatched slot
        /// returns an empty string.
        /// </summary>
        public virtual string GetInputTooltip() {
            StringBuilder stringBuilder = new StringBuilder();

            switch (AbilityParameters.AbilityType) {
                case AbilityType.SLOT_1: {
                        stringBuilder.Append(Configs.HotkeyAbilityA.Value.ToString());
                        break;
                    }
                case AbilityType.SLOT_2: {
                        stringBuilder.Append(Configs.HotkeyAbilityB.Value.ToString());
                        break;
                    }
                // When slot 3 has no key bound (MainKey None), the text shows slot 1's hotkey plus
                // blocking, matching the fallback ProcessAbilityInput uses.
                case AbilityType.SLOT_3: {
                        if (Configs.HotkeyAbilityC.Value.MainKey != KeyCode.None) {
                            stringBuilder.Append(Configs.HotkeyAbilityC.Value.ToString());
                        } else {
                            stringBuilder.Append(Configs.HotkeyAbilityA.Value.ToString());
                            stringBuilder.Append(" + ");
                            stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$skill_blocking"));
                        }

                        break;
                    }
                case AbilityType.SLOT_4: {
                        if (Configs.HotkeyAbilityD.Value.MainKey != KeyCode.None) {
                            stringBuilder.Append(Configs.HotkeyAbilityD.Value.ToString());
                        } else {
                            stringBuilder.Append(Configs.HotkeyAbilityB.Value.ToString());
                            stringBuilder.Append(" + ");
                            stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$skill_blocking"));
                        }

                        break;
                    }
                case AbilityType.TELEPORT: {
                        stringBuilder.Append(Configs.HotkeyAbilityTeleport.Value.ToString());
                        break;
                    }
                // Joins the translated names of all SkillTypes with " | " before the
                // secondary-attack hint, so two skills read "first | second » secondary", followed
                // by the formatted ignore-hotkey hint.
                case AbilityType.SPECIAL_ATTACK:
                    for (int i = 0; i < AbilityParameters.SkillTypes.Length; ++i) {
                        stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$skill_" + AbilityParameters.SkillTypes[i].ToString().ToLowerInvariant()));
                        if (i < AbilityParameters.SkillTypes.Length - 1) {
                            stringBuilder.Append(" | ");
                        }
                    }
                    stringBuilder.Append(" » ");
                    stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$settings_secondaryattack"));
                    stringBuilder.Append(" ");
                    stringBuilder.Append(Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_hotkey_ignore_special_attack"), Configs.HotkeyIgnoreSpecialAttack.Value.ToString()));

                    break;
                // Same as SPECIAL_ATTACK, with blocking added to the secondary-attack input.
                case AbilityType.SPECIAL_ATTACK_BLOCKING:
                    for (int i = 0; i < AbilityParameters.SkillTypes.Length; ++i) {
                        stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$skill_" + AbilityParameters.SkillTypes[i].ToString().ToLowerInvariant()));
                        if (i < AbilityParameters.SkillTypes.Length - 1) {
                            stringBuilder.Append(" | ");
                        }
                    }
                    stringBuilder.Append(" » ");
                    stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$settings_secondaryattack"));
                    stringBuilder.Append(" + ");
                    stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$skill_blocking"));
                    stringBuilder.Append(" ");
                    stringBuilder.Append(Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_hotkey_ignore_special_attack"), Configs.HotkeyIgnoreSpecialAttack.Value.ToString()));

                    break;
                case AbilityType.SPECIAL_ATTACK_AIR:
                    stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$settings_jump"));
                    stringBuilder.Append(" + ");
                    stringBuilder.Append(NorseDemigods.Localization.TryTranslate("$settings_secondaryattack"));
                    stringBuilder.Append(" ");
                    stringBuilder.Append(Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_hotkey_ignore_special_attack"), Configs.HotkeyIgnoreSpecialAttack.Value.ToString()));

                    break;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Runs every frame for the owning player and returns at once when there is no owner or the
        /// owner is dead.
        /// </summary>
        public virtual void Update(float dt) {
            if (Owner == null || Owner.IsDead()) {
                return;
            }

            // Only the local player reads hotkeys, and only while accepting input and not in build
            // placement mode; for other owners, only the timers below run.
            if (Owner == Player.m_localPlayer && Owner.TakeInput() && !Owner.InPlaceMode()) {
                ProcessAbilityInput();
            }

            if (IsActive) {
                // Subtracting dt and then adding the period keeps the drain on a steady cadence:
                // with period 0.5 and a frame that takes the timer to -0.1, one point is drained
                // and the timer becomes 0.4. At most one point drains per frame.
                if (EnergyDrainPeriod > 0f) {
                    energyDrainTimer -= dt;
                    if (energyDrainTimer <= 0f) {
                        demigod.DemigodStatusEffect.RemoveEnergy(1);
                        energyDrainedSinceActivation++;

                        // Reaching zero energy ends the activation, and the recheck of IsActive
                        // below then skips the lifetime step for this frame.
                        if (demigod.DemigodStatusEffect.Energy <= 0) {
                            Stop(false);
                        }

                        energyDrainTimer += EnergyDrainPeriod;
                    }
                }

                if (IsActive) {
                    lifeTime += dt;
                    // A Duration of zero or less means no time limit; the ability runs until
                    // input, energy or an event stops it.
                    if (Duration > 0f) {
                        lifeTimer -= dt;
                        if (lifeTimer <= 0f) {
                            Stop();
                        }
                    }
                }

                // This tick is guarded only by the outer IsActive check, so it still runs in a
                // frame where a stop above has just cleared IsActive. Starting from 1 at Execute,
                // a 0.3 s frame that takes the timer from 0.2 to -0.1 fires OnBuffTick and leaves
                // 0.9.
                tickTimer -= dt;
                if (tickTimer <= 0) {
                    OnBuffTick();
                    tickTimer += 1f;
                }
            }
        }

        /// <summary>
        /// Checks run in order: cooldown, energy, eitr, then an already running channel, and the
        /// first failure returns false. showMessage silences the cooldown and energy messages but
        /// not the eitr bar flash.
        /// </summary>
        public virtual bool CanExecute(bool showMessage = true) {
            // The cooldown message needs the stored effect to read the remaining time, which is
            // rounded up, so 2.1 s shows as 3.
            if (Owner.GetSEMan().HaveStatusEffect(s_statusEffectCooldown)) {
                if (showMessage && AbilityCooldownStatusEffect != null) {
                    Owner.Message(MessageHud.MessageType.Center, Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_oncooldown_message"), DisplayName, Mathf.CeilToInt(AbilityCooldownStatusEffect.GetRemaningTime())));
                }

                return false;
            }

            // The energy test uses the larger of EnergyRequired and EnergyCost: with energy 3,
            // required 5 and cost 2 it fails, and the message reports 3 against 5.
            if (demigod.DemigodStatusEffect.Energy < EnergyRequired || demigod.DemigodStatusEffect.Energy < EnergyCost) {
                if (showMessage) {
                    Owner.Message(MessageHud.MessageType.Center, Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_notenoughenergy_message"), DisplayName, demigod.DemigodStatusEffect.Energy, Math.Max(EnergyRequired, EnergyCost)));
                }

                return false;
            }
            if (Owner.m_eitr < EitrCost) {
                Hud.instance.EitrBarEmptyFlash();
                return false;
            }

            // A channeled ability that is already running cannot be started again;
            // ProcessAbilityInput stops it through CanBeStopped or key release instead.
            if (IsChanneled && IsActive) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does not call CanExecute itself, so callers check first, as ProcessAbilityInput does.
        /// Costs are paid, activation state is armed and the cooldown effect is created, in that
        /// order.
        /// </summary>
        public virtual void Execute() {
            // Draining abilities skip the up-front cost and pay through Update and Stop instead.
            if (EnergyCost > 0 && EnergyDrainPeriod <= 0f) {
                demigod.DemigodStatusEffect.RemoveEnergy(EnergyCost);
            }

            if (EitrCost > 0) {
                Owner.m_eitr -= EitrCost;
            }

            // Only buffs and channeled abilities set IsActive, so the drain, lifetime and tick
            // logic in Update skips all other abilities. The tick timer starts at 1, so the first
            // OnBuffTick comes about a second after activation.
            if (IsBuff || IsChanneled) {
                energyDrainTimer = EnergyDrainPeriod;
                energyDrainedSinceActivation = 0;
                tickTimer = 1f;
                IsActive = true;
            }

            // The global NoAbilityCooldown switch suppresses the effect, and
            // AbilityCooldownStatusEffect then keeps whatever it held before.
            if (Cooldown > 0f && !NorseDemigods.Instance.NoAbilityCooldown) {
                AbilityCooldownStatusEffect = SE_Ability_Cooldown.CreateAbilityCooldownStatusEffect(this);
            }

            if (Duration > 0f) {
                lifeTimer = Duration;
            }

            lifeTime = 0f;
            StoppedAfterTeleporting = false;
        }

        /// <summary>
        /// Does nothing unless active. keyUp is true only when ProcessAbilityInput ends a channel
        /// on key release.
        /// </summary>
        public virtual void Stop(bool keyUp = false) {
            if (IsActive) {
                IsActive = false;
                lifeTime = 0f;

                if (EnergyDrainPeriod > 0f) {
                    // If a draining activation ends before its first drain tick, one point is
                    // charged anyway, so every draining activation costs at least one energy.
                    if (energyDrainedSinceActivation <= 0) {
                        demigod.DemigodStatusEffect.RemoveEnergy(1);
                    }

                    energyDrainedSinceActivation = -1;
                }
            }
        }

        public virtual void OnPlayerDeath() {
            Stop(false);
        }

        /// <summary>
        /// The flag is set before Stop because Stop clears IsActive.
        /// </summary>
        public virtual void OnPlayerTeleporting() {
            if (IsActive) {
                StoppedAfterTeleporting = true;
            }

            Stop(false);
        }

        public virtual void OnPlayerDisconnecting() {
            Stop(false);
        }

        public virtual void OnDestroy() {
            Stop(false);
        }

        public virtual void Awake() {
        }

        /// <summary>
        /// Called by Update about once per second while active; empty here for subclasses to
        /// override.
        /// </summary>
        public virtual void OnBuffTick() {
        }

        public virtual void OnBlocking(HitData hit) {
        }

        public virtual void OnTakingDamage(HitData hit) {
        }

        public virtual void OnVictimDamage(Character victim, HitData hit) {
        }

        public virtual void OnVictimDeath(Vector3 victimPosition) {
        }

        public virtual void OnVictimBackstab(float damage) {
        }

        public virtual void OnCharacterDeath(string characterToken, Vector3 characterLastPosition) {
        }

        public virtual void OnPlayerSpawned() {
        }

        public virtual void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData) {
        }

        /// <summary>
        /// Removes the cooldown effect stored by the last Execute from the owner's status effects;
        /// the field still holds the reference afterwards.
        /// </summary>
        public void ResetCooldown() {
            if (AbilityCooldownStatusEffect != null) {
                Owner.GetSEMan().RemoveStatusEffect(AbilityCooldownStatusEffect);
            }
        }

        /// <summary>
        /// Turns this frame's hotkey state into a press or a release for the ability's slot, then
        /// acts on it. A press starts the ability when it is inactive and CanExecute allows, or
        /// stops it when it is active and CanBeStopped. A release stops an active channeled
        /// ability.
        /// </summary>
        private void ProcessAbilityInput() {
            bool keyDown = false;
            bool keyUp = false;

            switch (AbilityParameters.AbilityType) {
                case AbilityType.SLOT_1: {
                        // A press counts when a shortcut without modifiers has its main key go
                        // down, or when the full shortcut reports down. With slot 3 unbound,
                        // pressing slot 1's key while blocking belongs to slot 3, so slot 1
                        // ignores it.
                        if (((Configs.HotkeyAbilityA.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityA.Value.MainKey)) || Configs.HotkeyAbilityA.Value.IsDown()) && (Configs.HotkeyAbilityC.Value.MainKey != KeyCode.None || !Owner.IsBlocking())) {
                            keyDown = true;
                        } else if ((Configs.HotkeyAbilityA.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityA.Value.MainKey)) || Configs.HotkeyAbilityA.Value.IsUp()) {
                            keyUp = true;
                        }

                        break;
                    }
                case AbilityType.SLOT_2: {
                        // Mirrors slot 1: when slot 4 has no key of its own, it takes slot 2's key
                        // while blocking.
                        if (((Configs.HotkeyAbilityB.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityB.Value.MainKey)) || Configs.HotkeyAbilityB.Value.IsDown()) && (Configs.HotkeyAbilityD.Value.MainKey != KeyCode.None || !Owner.IsBlocking())) {
                            keyDown = true;
                        } else if ((Configs.HotkeyAbilityB.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityB.Value.MainKey)) || Configs.HotkeyAbilityB.Value.IsUp()) {
                            keyUp = true;
                        }

                        break;
                    }
                case AbilityType.SLOT_3: {
                        if (Configs.HotkeyAbilityC.Value.MainKey != KeyCode.None) {
                            if ((Configs.HotkeyAbilityC.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityC.Value.MainKey)) || Configs.HotkeyAbilityC.Value.IsDown()) {
                                keyDown = true;
                            } else if ((Configs.HotkeyAbilityC.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityC.Value.MainKey)) || Configs.HotkeyAbilityC.Value.IsUp()) {
                                keyUp = true;
                            }
                        } else {
                            // Fallback when slot 3 has no key: slot 1's hotkey pressed while
                            // blocking.
                            if (((Configs.HotkeyAbilityA.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityA.Value.MainKey)) || Configs.HotkeyAbilityA.Value.IsDown()) && Owner.IsBlocking()) {
                                keyDown = true;
                            } else if ((Configs.HotkeyAbilityA.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityA.Value.MainKey)) || Configs.HotkeyAbilityA.Value.IsUp()) {
                                keyUp = true;
                            }
                        }

                        break;
                    }
                case AbilityType.SLOT_4: {
                        if (Configs.HotkeyAbilityD.Value.MainKey != KeyCode.None) {
                            if ((Configs.HotkeyAbilityD.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityD.Value.MainKey)) || Configs.HotkeyAbilityD.Value.IsDown()) {
                                keyDown = true;
                            } else if ((Configs.HotkeyAbilityD.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityD.Value.MainKey)) || Configs.HotkeyAbilityD.Value.IsUp()) {
                                keyUp = true;
                            }
                        } else {
                            if (((Configs.HotkeyAbilityB.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityB.Value.MainKey)) || Configs.HotkeyAbilityB.Value.IsDown()) && Owner.IsBlocking()) {
                                keyDown = true;
                            } else if ((Configs.HotkeyAbilityB.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityB.Value.MainKey)) || Configs.HotkeyAbilityB.Value.IsUp()) {
                                keyUp = true;
                            }
                        }

                        break;
                    }
                case AbilityType.TELEPORT: {
                        if ((Configs.HotkeyAbilityTeleport.Value.Modifiers.Count() == 0 && Input.GetKeyDown(Configs.HotkeyAbilityTeleport.Value.MainKey)) || Configs.HotkeyAbilityTeleport.Value.IsDown()) {
                            keyDown = true;
                        } else if ((Configs.HotkeyAbilityTeleport.Value.Modifiers.Count() == 0 && Input.GetKeyUp(Configs.HotkeyAbilityTeleport.Value.MainKey)) || Configs.HotkeyAbilityTeleport.Value.IsUp()) {
                            keyUp = true;
                        }

                        break;
                    }

                case AbilityType.SPECIAL_ATTACK:
                case AbilityType.SPECIAL_ATTACK_AIR:
                // Special attacks react here only to the release of the secondary attack button,
                // which ends them if they are channeled and active; the press is not read in this
                // method.
                case AbilityType.SPECIAL_ATTACK_BLOCKING: {
                        if (ZInput.GetButtonUp("SecondaryAttack")) {
                            keyUp = true;
                        }

                        break;
                    }
            }

            if (keyDown) {
                if (!IsActive) {
                    if (CanExecute()) {
                        Execute();
                    }
                } else if (CanBeStopped) {
                    Stop();
                }
            } else if (keyUp && IsChanneled && IsActive) {
                Stop(true);
            }
        }
    }

    /// <summary>
    /// Holds a consumable item definition as settable properties, including a Jotunn recipe config,
    /// a dictionary of shared item properties keyed by string, and a nested CustomData block.
    /// </summary>
    [Serializable]
    public class CustomConsumable {
        public string OriginalPrefab { get; set; }
        public string Prefab { get; set; }
        public string ItemName { get; set; }
        public string ItemIcon { get; set; }
        public Jotunn.Configs.RecipeConfig Recipe { get; set; }

        public System.Collections.Generic.Dictionary<string, object> ItemSharedProperties { get; set; }
        public CustomData ItemCustomData { get; set; }

        /// <summary>
        /// Extra per-item values as plain settable properties: three strings and an upgrade flag.
        /// </summary>
        [Serializable] public class CustomData {
            public string AttributeToGive { get; set; }
            public string VisualEffectPrefab { get; set; }
            public string RestrictedToDemigod { get; set; }
            public bool IsUpgrade { get; set; }
        }
    }
}
