using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

using NorseDemigods.Controllers;
using NorseDemigods.Demigods;

namespace NorseDemigods.Abilities
{
    public class AbilityRestoration : DemigodAbility
    {
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> EitrRestoredPerSecond;
        private static ConfigEntry<int> EnergyBlastBonusDamagePerPoint;
        private static ConfigEntry<float> EnergyBlastDamageBase;
        private static ConfigEntry<float> EnergyBlastDamagePerLevel;
        private static ConfigEntry<int> EnergyBlastRadius;
        private static ConfigEntry<int> EnergyRestoredPerSecond;
        private static ConfigEntry<float> HealthRestoredPerSecondBase;
        private static ConfigEntry<float> HealthRestoredPerSecondPerLevel;
        private static ConfigEntry<int> StaminaRestoredPerSecond;
        private static ConfigEntry<int> StatusEffectRestedDuration;
        private static ConfigEntry<int> TicksBeforeRested;

        public AbilityProperty AbilityProperties; // Necessary because no activation method

        private float restedBuffTimer;
        private float restorationTimer;

        private float energyBlastTimer;
        private float lightningStrikeTimer;

        private float animationLevitationTimer;
        private bool animationLevitating;
        private bool animationStopping;

        private GameObject fxArcaneMeditation;

        private LightningEffect fxLightning;

        private AudioPlayer sfxLoop1;
        private AudioPlayer sfxLoop2;
        private AudioPlayer sfxEnergyBlast;

        public enum AbilityTheme
        {
            LIGHTNING,
            ARCANE,
            WATER
        }

        public class AbilityProperty
        {
            public AbilityTheme AbilityTheme;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", @"seconds"), 30,
                new ConfigDescription(@"Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            EitrRestoredPerSecond = config.Bind(category, Configs.GenerateConfigKey("EitrRestoredPerSecond", @"%"), 20,
                new ConfigDescription(@"Determines the total eitr, as a percentage, restored per second.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            EnergyBlastBonusDamagePerPoint = config.Bind(category, Configs.GenerateConfigKey("EnergyBlastBonusDamagePerPoint", @"%"), 5,
                new ConfigDescription(@"Damage bonus per unspent energy point caused to nearby enemies in case of a blast due to too much concentrated energy.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            EnergyBlastDamageBase = config.Bind(category, Configs.GenerateConfigKey("EnergyBlastDamageBase"), 20f,
                new ConfigDescription(@"Base damage caused to nearby enemies in case of a blast due to too much concentrated energy.",
                    new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            EnergyBlastDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("EnergyBlastDamagePerLevel"), 2.8f,
                new ConfigDescription(@"Damage per demigod skill level caused to nearby enemies in case of a blast due to too much concentrated energy.",
                    new AcceptableValueRange<float>(0, 50), Configs.IsAdminOnlyAndAdvanced));

            EnergyBlastRadius = config.Bind(category, Configs.GenerateConfigKey("EnergyBlastRadius"), 12,
                new ConfigDescription(@"Determines how far from the blast point enemies will be affected.",
                    new AcceptableValueRange<int>(1, 15), Configs.IsAdminOnlyAndAdvanced));

            EnergyRestoredPerSecond = config.Bind(category, Configs.GenerateConfigKey("EnergyRestoredPerSecond"), 1,
                new ConfigDescription(@"Determines how many energy points are restored per second.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            HealthRestoredPerSecondBase = config.Bind(category, Configs.GenerateConfigKey("HealthRestoredPerSecondBase"), 10f,
                new ConfigDescription(@"Determines how many health points are restored per second at demigod skill level zero.",
                    new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            HealthRestoredPerSecondPerLevel = config.Bind(category, Configs.GenerateConfigKey("HealthRestoredPerSecondPerLevel"), 0.2f,
                new ConfigDescription(@"Determines how many health points are restored per second at demigod skill level zero.",
                    new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            StaminaRestoredPerSecond = config.Bind(category, Configs.GenerateConfigKey("StaminaRestoredPerSecond", @"%"), 20,
                new ConfigDescription(@"Determines the total stamina, as a percentage, restored per second.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            StatusEffectRestedDuration = config.Bind(category, Configs.GenerateConfigKey("StatusEffectRestedDuration", @"seconds"), 180,
                new ConfigDescription(@"In case the player is tired, apply the rested status effect for the given time in seconds (or renew it for a maximum of the given time).",
                    new AcceptableValueRange<int>(1, 1800), Configs.IsAdminOnlyAndAdvanced));

            TicksBeforeRested = config.Bind(category, Configs.GenerateConfigKey("TicksBeforeRested", @"seconds"), 5,
                new ConfigDescription(@"The required number of ticks (seconds) spent channeling the ability before the rested buff is applied.",
                    new AcceptableValueRange<int>(1, 60), Configs.IsAdminOnlyAndAdvanced));
        }

        public AbilityRestoration(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            this.AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        }

        public AbilityRestoration(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.AbilityProperties = (AbilityProperty)abilityInfo.Properties;

            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.LIGHTNING:
                    this.Icon = Resources.IconAbilityRestorationBlue;
                    break;
                case AbilityTheme.ARCANE:
                    this.Icon = Resources.IconAbilityRestorationPurple;
                    break;
                case AbilityTheme.WATER:
                    this.Icon = Resources.IconAbilityRestorationBlue;
                    break;
            }
            this.Cooldown = AbilityCooldown.Value;

            // Do not edit these values
            this.IsChanneled = true;
        }
        
        // Modified tooltip
        public override string GetTooltip()
        {
            // Calculate procedural strings
            // Replacement strings start at {5}
            return Helper.SafeFormat(
                base.GetTooltip(),
                HealthRestoredPerSecondBase.Value * Helper.GetHealingModifier(this.Owner),
                HealthRestoredPerSecondPerLevel.Value * Helper.GetHealingModifier(this.Owner),
                EnergyRestoredPerSecond.Value,
                TicksBeforeRested.Value // Replacement string at {8}
            );
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(
                base.GetStatusTooltip(),
                this.GetHealingAmount().ToString("0"),
                this.GetBlastDamage().ToString("0")
            );
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (this.IsActive)
            {
                if (!this.animationLevitating && !this.animationStopping)
                {
                    this.animationLevitationTimer -= dt;
                    if (this.animationLevitationTimer <= 0)
                    {
                        this.animationLevitating = true;
                    }
                }

                this.restorationTimer -= dt;
                this.restedBuffTimer -= dt;

                // Restore stamina
                this.Owner.AddStamina(this.Owner.GetMaxStamina() * (StaminaRestoredPerSecond.Value / 100f) * dt);

                // Restore eitr
                // Only as a replacement partial to / replacement of Rested SE, to prevent the stupid "eitr drain" effect in shield spell
                this.Owner.AddEitr(this.Owner.GetMaxEitr() * (EitrRestoredPerSecond.Value / 100f) * dt);
                
                // One second has passed
                if (this.restorationTimer <= 0)
                {
                    // Heal
                    this.Owner.Heal(this.GetHealingAmount(), true);

                    // Restore energy
                    this.Demigod.DemigodStatusEffect.AddEnergy(EnergyRestoredPerSecond.Value);

                    // Spawn rested buff
                    if (this.restedBuffTimer <= 0)
                    {
                        if (!this.Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectRested))
                        {
                            SE_Rested effect = (SE_Rested)this.Owner.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
                            effect.m_ttl = StatusEffectRestedDuration.Value; // This is the duration of the status effect
                        }
                        else
                        {
                            SE_Rested effect = (SE_Rested)this.Owner.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
                            if (effect.m_baseTTL < StatusEffectRestedDuration.Value)
                            {
                                // Do nothing
                            }
                            else
                            {
                                // Prevent rested buff from going above the maximum duration
                                // Allow renewal only if the current duration is inferior to the maximum)
                                if (effect.GetRemaningTime() < StatusEffectRestedDuration.Value)
                                {
                                    effect.m_ttl = StatusEffectRestedDuration.Value;
                                    effect.m_timeSinceComfortUpdate = 0;
                                    effect.m_time = 0;
                                    this.Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$se_rested_start"));
                                }
                            }
                        }
                    }


                    // Remove poison
                    if (this.Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison) && Helper.AreAbilitiesInfused(Owner))
                    {
                        this.Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectPoison);
                    }

                    this.restorationTimer += 1f; // Restore to repeat the process after a second
                }
                

                switch (this.AbilityProperties.AbilityTheme)
                {
                    case AbilityTheme.LIGHTNING:
                        // Visual effects
                        this.lightningStrikeTimer -= dt;
                        if (this.lightningStrikeTimer <= 0)
                        {
                            GameObject fxTempObj = Helper.SpawnGameObject("fx_himminafl_aoe", this.Owner.transform.position, Quaternion.identity);
                            Helper.DestroyGameObject(fxTempObj.transform.GetComponentInChildren<AudioSource>()?.gameObject);
                            this.lightningStrikeTimer += 0.25f;
                        }
                        break;
                    case AbilityTheme.ARCANE:
                        break;
                    case AbilityTheme.WATER:
                        break;
                }

                // Energy blast
                this.energyBlastTimer -= dt;
                if (sfxEnergyBlast == null && energyBlastTimer <= 2.3f)
                {
                    if (sfxEnergyBlast != null && sfxEnergyBlast.gameObject != null)
                    {
                        sfxEnergyBlast.Stop();
                    }
                    sfxEnergyBlast = Helper.PlaySoundEffect(Resources.SfxEnergyBlast, this.Owner.gameObject.transform);
                }
                if (this.energyBlastTimer <= 0)
                {
                    this.Stop(false);
                    float blastDamage = this.GetBlastDamage();
                    this.Demigod.DemigodStatusEffect.RemoveEnergy(this.Demigod.DemigodStatusEffect.Energy);

                    // Inflict damage
                    HitData hit = new HitData();
                    hit.m_damage.m_lightning = blastDamage;
                    hit.m_point = this.Owner.GetCenterPoint();
                    hit.SetAttacker(this.Owner);
                    float damageInflitcted = 0f;
                    List<Character> charactersInRange = new List<Character>();
                    Character.GetCharactersInRange(this.Owner.GetCenterPoint(), EnergyBlastRadius.Value, charactersInRange);
                    foreach (Character character in charactersInRange)
                    {
                        if (Helper.AreCharactersEnemies(this.Owner, character))
                        {
                            // Perform damage
                            character.Damage(hit);

                            // Keep track of actual damage inflicted to gain experience
                            damageInflitcted += hit.GetTotalDamage();
                        }
                    }

                    if (damageInflitcted > 0)
                    {
                        // Thor ability to raise demigod skill from using his abilities
                        if (this.Demigod is DemigodThor thor)
                        {
                            this.Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, damageInflitcted * thor.GetSkillDemigodExperiencePerAbilityDamagePoint());
                        }
                    }

                    // FX
                    Helper.SpawnGameObject("fx_goblinking_nova", this.Owner.transform.position, Quaternion.identity);

                    // Noise
                    this.Owner.AddNoise(100f);
                }
            }
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(this.Owner, false, false, false) || this.animationStopping || this.Owner.IsSitting())
            {
                return false;
            }
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Prevent the player from cheesing the ability by using the three dashes
            this.Demigod.LockedMovement = true; // Unlock for every executing return

            // Animation
            Helper.TriggerAnim(this.Owner, "gpower", 1.0f);
            
            // Assign appropriate values
            this.restedBuffTimer = TicksBeforeRested.Value;
            this.restorationTimer = 1f; // Restoring after a second
            this.energyBlastTimer = 10f;
            this.lightningStrikeTimer = 0.25f;

            // This timer should be the same as the duration of the jump + floating up animation
            // 0.5f: time it takes for the player to jump ; 0.7f: time it takes for the player to float up
            this.animationLevitationTimer = 1.2f;
            this.animationLevitating = false;

            // Visual effects
            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.LIGHTNING:
                    // Make sure the player restarts the ability before the first effect dies
                    if (this.fxLightning != null)
                    {
                        // Remove first effect
                        this.fxLightning.Stop();
                    }

                    this.fxLightning = this.Owner.gameObject.AddComponent<LightningEffect>();

                    this.fxLightning.CreateLightningEffects(Cache.FxLightningWithSoundOnline, 2, 0);
                    break;
                case AbilityTheme.ARCANE:
                    this.fxArcaneMeditation = Helper.SpawnGameObject(Resources.FxArcaneMeditation, this.Owner.transform);
                    this.fxArcaneMeditation.transform.localPosition += (Vector3.up * 0.1f);
                    break;
                case AbilityTheme.WATER:
                    this.fxArcaneMeditation = Helper.SpawnGameObject(Resources.FxWaterMeditation, this.Owner.transform);
                    this.fxArcaneMeditation.transform.localPosition += (Vector3.up * 0.1f);
                    break;
            }

            // Audio effects
            if (this.sfxLoop1 != null && this.sfxLoop1.gameObject != null)
            {
                this.sfxLoop1.Stop();
            }
            if (this.sfxLoop2 != null && this.sfxLoop2.gameObject != null)
            {
                this.sfxLoop2.Stop();
            }

            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.LIGHTNING:
                    this.sfxLoop1 = Helper.PlaySoundEffect(Resources.SfxWindMagic, this.Owner.gameObject.transform);
                    break;
                case AbilityTheme.ARCANE:
                    this.sfxLoop1 = Helper.PlaySoundEffect(Resources.SfxMeditation, this.Owner.gameObject.transform);
                    break;
                case AbilityTheme.WATER:
                    this.sfxLoop1 = Helper.PlaySoundEffect(Resources.SfxMeditation, this.Owner.gameObject.transform);
                    this.sfxLoop2 = Helper.PlaySoundEffect(Resources.SfxWater, this.Owner.gameObject.transform);
                    break;
            }

            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.LIGHTNING:
                    Helper.PlaySoundEffect(Resources.SfxRestoration, this.Owner.gameObject.transform);
                    break;
                case AbilityTheme.ARCANE:
                    break;
                case AbilityTheme.WATER:
                    break;
            }

            // End of execute
            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            if (this.IsActive)
            {
                this.animationStopping = true;

                // Stop visual effects
                this.fxLightning?.Stop();
                Helper.DestroyFx(this.fxArcaneMeditation, true, false);

                // Stop audio effects
                if (this.sfxLoop1 != null && this.sfxLoop1.gameObject != null)
                {
                    this.sfxLoop1.Stop();
                }
                if (this.sfxLoop2 != null && this.sfxLoop2.gameObject != null)
                {
                    this.sfxLoop2.Stop();
                }
                if (this.sfxEnergyBlast != null && this.sfxEnergyBlast.gameObject != null)
                {
                    this.sfxEnergyBlast.Stop();
                }
            }

            // Reset levitation
            this.animationLevitating = false;

            // Unprevent the player from using the three dashes
            this.Demigod.LockedMovement = false; // Unlock for every return
            base.Stop(keyUp);
        }
        
        // Stop on taking damage
        public override void OnTakingDamage(HitData hit)
        {
            if (hit.GetTotalDamage() > 0)
            {
                // Keep the ability going if only infused poison or burn damage was taken
                if (Helper.AreAbilitiesInfused(this.Owner))
                {
                    if (hit.m_damage.m_poison == hit.GetTotalDamage() || hit.m_damage.m_fire == hit.GetTotalDamage())
                    {
                        // Do nothing
                    }
                    else
                    {
                        // Stop ability
                        this.Stop();
                    }
                }
                else
                {
                    // Stop ability
                    this.Stop();
                }
            }
            base.OnTakingDamage(hit);
        }

        // Animation
        public void OnAnimationFinished()
        {
            this.animationStopping = false;
        }

        public bool IsAnimationLevitating()
        {
            return this.animationLevitating;
        }

        public bool IsAnimationStopping()
        {
            return this.animationStopping;
        }

        public float GetBlastDamage(float skillLevel, int energyPoints)
        {
            return (EnergyBlastDamageBase.Value + EnergyBlastDamagePerLevel.Value * skillLevel) * ((EnergyBlastBonusDamagePerPoint.Value / 100f * energyPoints) + 1f) * Helper.GetDamageModifier(this.Owner);
        }

        public float GetBlastDamage()
        {
            return this.GetBlastDamage(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod), this.Demigod.DemigodStatusEffect.Energy);
        }

        public float GetHealingAmount(float skillLevel)
        {
            return (HealthRestoredPerSecondBase.Value + HealthRestoredPerSecondPerLevel.Value * skillLevel) * Helper.GetHealingModifier(this.Owner);
        }

        public float GetHealingAmount()
        {
            return this.GetHealingAmount(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
