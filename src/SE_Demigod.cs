/*
 * Provides the status effect that turns its Player host into a demigod: it keeps an energy pool
 * and feeds the game's StatusEffect hooks through whichever attributes and abilities Helper finds
 * on the owner. Awake binds the owner and primes the timers. Until it has run, UpdateStatusEffect
 * stops the effect. Each frame, UpdateStatusEffect refreshes the tooltip and the skill-cap notice
 * every half second, ticks passive energy regeneration and copies the energy into m_ttl. The
 * Modify* overrides adjust skill gain, outgoing damage, resistances, fall damage, movement,
 * stamina, regeneration, carry weight, stealth and noise. RaiseSkill and RaiseSkillPct briefly
 * clear the skill lock so the class's own grants are not zeroed by ModifyRaiseSkill.
 */
using Jotunn.Managers;
using NorseDemigods.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace NorseDemigods
{
    /// <summary>
    /// Represents the custom status effect tied to this mod.
    /// </summary>
    public abstract class SE_Demigod : StatusEffect
    {
        // Registration
        public SE_Demigod()
        {
            // Builds the icon from the whole IconValkyrie texture: the rect spans its full width
            // and height, and the pivot is at Vector2.zero.
            m_icon = m_icon = UnityEngine.Sprite.Create(Resources.IconValkyrie, new UnityEngine.Rect(0, 0, Resources.IconValkyrie.width, Resources.IconValkyrie.height), UnityEngine.Vector2.zero);
        }

        // Properties
        private Player owner;
        /// <summary>
        /// Null until Awake runs, because owner is only assigned there from m_character.
        /// </summary>
        public Player Owner
        {
            get { return owner; }
        }
        /// <summary>
        /// Starts at 0. Within this class it changes only through AddEnergy, RemoveEnergy and
        /// CapEnergy.
        /// </summary>
        private int energy;
        /// <summary>
        /// Read-only outside the class, so callers must spend or grant points through the methods
        /// below so that the upper clamp and the regeneration reset apply.
        /// </summary>
        public int Energy
        {
            get { return energy; }
        }
        // Fields
        public readonly List<Skills.SkillType> LockedSkills = new();
        /// <summary>
        /// Set in Awake and rewritten only when the cap message fires. The message therefore shows
        /// once each time the level rises into the capped state, not on every half-second check.
        /// </summary>
        private float previousDemigodSkillLevel;
        private bool awake;
        /// <summary>
        /// Starts at 0.5, so the first tooltip and cap refresh happens half a second after updates
        /// begin.
        /// </summary>
        private float generalUpdateTimer = 0.5f;
        /// <summary>
        /// float.MaxValue keeps the regeneration countdown from reaching zero until Awake replaces
        /// it with a real period.
        /// </summary>
        private float energyRegenerationTimer = float.MaxValue;
        /// <summary>
        /// True except during RaiseSkill and RaiseSkillPct, which clear it around their own skill
        /// grants and set it back afterwards.
        /// </summary>
        private bool skillsLocked = true;

        // Methods
        public virtual string GetToolTip()
        {
            // Builds one line per entry. Every line begins with the snowflake marker.
            StringBuilder builder = new();

            // The first line needs its marker added by hand. The Replace near the end only adds
            // markers after line breaks.
            builder.Append("❄ ");
            // Owner must be set before this is called, because the level, the cap state and
            // GetMaxEnergy all read it.
            var isCapped = Helper.IsDemigodSkillCapped(Owner);
            // Fills the translated basic template with four values: the floored demigod skill
            // level, the maximum energy, a translated yes or no for the cap, and either the
            // extended cap text or an empty string.
            builder.Append(Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$demigod_basic_tooltip"),
                Mathf.FloorToInt(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)),
                GetMaxEnergy(Owner), isCapped ? NorseDemigods.Localization.TryTranslate("$menu_yes") : NorseDemigods.Localization.TryTranslate("$menu_no"),
                isCapped ? NorseDemigods.Localization.TryTranslate("$demigod_basic_tooltip_ext") : string.Empty));

            // Without a demigod the tooltip is only the basic line.
            if (Helper.TryGetDemigod(Owner, out Demigod demigod))
            {
                // Order of the tooltip is default attributes, then dynamic attributes, then
                // abilities. Entries whose status tooltip is null add no line.
                foreach (var attribute in demigod.DefaultAttributes.Values)
                {
                    var statusTooltip = attribute.GetStatusTooltip();
                    if (statusTooltip != null)
                    {
                        builder.Append("\n");
                        builder.Append(statusTooltip);
                    }
                }
                // Dynamic attributes follow the same rule as default ones and appear after them.
                foreach (var attribute in demigod.DynamicAttributes.Values)
                {
                    var statusTooltip = attribute.GetStatusTooltip();
                    if (statusTooltip != null)
                    {
                        builder.Append("\n");
                        builder.Append(statusTooltip);
                    }
                }
                // Ability lines are labelled with the ability name and a » separator, for example
                // "Name » text".
                foreach (var ability in demigod.Abilities.Values)
                {
                    var name = ability.GetName();
                    var statusTooltip = ability.GetStatusTooltip();
                    if (statusTooltip != null)
                    {
                        builder.Append("\n");
                        builder.Append(name);
                        builder.Append(" » ");
                        builder.Append(statusTooltip);
                    }
                }
                // Runs only after all lines are appended, so every break gets the marker. That
                // includes breaks inside the translated basic text, but only when a demigod was
                // found.
                builder.Replace("\n", "\n❄ ");
            }
            return builder.ToString();
        }
        /// <summary>
        /// Must run before UpdateStatusEffect can do any work. It returns false and leaves awake
        /// unset when there is no character. The cast throws InvalidCastException if the character
        /// is not a Player.
        /// </summary>
        public virtual bool Awake()
        {
            if (m_character == null)
            {
                return false;
            }
            owner = (Player)m_character;
            // Records the starting level so that later increases can be detected by the
            // half-second check.
            previousDemigodSkillLevel = Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod);
            // Starts the regeneration countdown at a full period, so the first free point arrives
            // one period after waking.
            energyRegenerationTimer = GetEnergyPassiveRegenerationTimePeriod(Owner);
            // Fills the tooltip once now, instead of leaving it empty until the first half-second
            // refresh.
            m_tooltip = GetToolTip();
            // Sets the flag and returns true in one step.
            return awake = true;
        }
        public override void UpdateStatusEffect(float dt)
        {
            // Ends the effect when it was never woken, lost its owner or the owner has died. No
            // further logic runs on that frame.
            if (!awake || Owner == null || Owner.IsDead())
            {
                Stop();
                return;
            }
            // General updates
            generalUpdateTimer -= dt;
            // Runs the heavier checks at most once per frame, on a half-second cadence.
            if (generalUpdateTimer <= 0)
            {
                // Demigod level
                var currentDemigodSkillLevel = Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod);
                // Fires only when the level has risen since the last recorded value and Helper now
                // reports the cap. The message goes to both the top-left and the centre of the
                // HUD.
                if (previousDemigodSkillLevel < currentDemigodSkillLevel && Helper.IsDemigodSkillCapped(Owner))
                {
                    var messageToPlayer = NorseDemigods.Localization.TryTranslate("$skill_demigod_capped");
                    Owner.Message(MessageHud.MessageType.TopLeft, messageToPlayer);
                    Owner.Message(MessageHud.MessageType.Center, messageToPlayer);
                    previousDemigodSkillLevel = currentDemigodSkillLevel;
                }

                // Tooltip
                m_tooltip = GetToolTip();

                // Adding 0.5 instead of resetting keeps the cadence. For example, a timer at -0.1
                // becomes 0.4, so the next refresh comes 0.4 seconds later.
                generalUpdateTimer += 0.5f;
            }
            // Energy regeneration
            if (Configs.EnergyRegenerationPeriod.Value > 0)
            {
                energyRegenerationTimer -= dt;
                if (energyRegenerationTimer <= 0)
                {
                    // Grants one point per tick. AddEnergy clamps it at the current maximum.
                    AddEnergy(1);
                    // Adds a period rather than resetting. After a long frame the timer can stay
                    // negative and grant one more point on each following frame. For example, with
                    // a period of 10, a timer at -25 becomes -15 and then -5 over the next frames,
                    // giving one point each time.
                    energyRegenerationTimer += GetEnergyPassiveRegenerationTimePeriod(Owner);
                }
            }
            // The base StatusEffect field m_ttl is overwritten with the energy count on every
            // frame that passes the guard above.
            m_ttl = Energy;
        }
        /// <summary>
        /// Scales or zeroes experience before the game applies it. Most branches return after the
        /// first match. Bloody Archer does not return, so a bow or crossbow gain is multiplied by
        /// both Bloody Archer and Hunter when both are present. For example, modifiers of 1.5 and 2
        /// turn 1 into 3.
        /// </summary>
        public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
        {
            // Locked skills gain nothing unless the grant comes through RaiseSkill or
            // RaiseSkillPct, which clear skillsLocked first.
            if (LockedSkills.Contains(skill) && skillsLocked)
            {
                value = 0;
                return;
            }

            // Only the Swim skill is affected, and the method returns immediately after scaling
            // it.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeAquaticBody aquaticBodyAttribute) && skill == Skills.SkillType.Swim)
            {
                value = value * aquaticBodyAttribute.GetSkillSwimExperienceModifier();
                return;
            }
            // No return here, so Hunter can multiply the same bow or crossbow gain again below.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeBloodyArcher bloodyArcherAttribute) && (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows))
            {
                value = value * bloodyArcherAttribute.GetSkillBowsExperienceModifier();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHunter hunterAttribute) && (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows))
            {
                value = value * hunterAttribute.GetSkillBowsExperienceModifier();
                return;
            }
            // The Polearms modifier takes the owner, so its value can depend on the owner's
            // current state.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeStaticBody staticBodyAttribute) && skill == Skills.SkillType.Polearms)
            {
                value = value * staticBodyAttribute.GetSkillHimminaflExperienceModifier(Owner);
                return;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHareLegs hareLegsAttribute) && skill == Skills.SkillType.Jump)
            {
                value = value * hareLegsAttribute.GetSkillJumpExperienceModifier();
                return;
            }
            // Valkyrie scales only Spears and Blocking. Any other skill falls through to the
            // checks below.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeValkyrie valkyrieAttribute))
            {
                if (skill == Skills.SkillType.Spears)
                {
                    value = value * valkyrieAttribute.GetSkillSpearsExperienceModifier();
                    return;
                }
                if (skill == Skills.SkillType.Blocking)
                {
                    value = value * valkyrieAttribute.GetSkillBlockingExperienceModifier();
                    return;
                }
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWolfSpeed wolfSpeedAttribute) && skill == Skills.SkillType.Run)
            {
                value = value * wolfSpeedAttribute.GetSkillRunExperienceModifier();
                return;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSneaky sneakyAttribute) && skill == Skills.SkillType.Sneak)
            {
                value = value * sneakyAttribute.GetSkillSneakExperienceModifier();
                return;
            }
            // A second lookup of the same attribute type, reached for Knives because no earlier
            // branch matches that skill. The scaled value is left in place.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSneaky _AttributeSneakyKnives) && skill == Skills.SkillType.Knives)
            {
                value = value * _AttributeSneakyKnives.GetSkillKnivesExperienceModifier();
            }
        }
        /// <summary>
        /// Works on a clone and replaces hitData only at the end, so every bonus is computed from
        /// the original damage, not from bonuses already added. Hits with no blockable damage pass
        /// through untouched. For example, 100 blockable damage with a 0.2 arrow factor adds 20 of
        /// the matching element.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Last minute damage addition
            if (hitData.GetTotalBlockableDamage() > 0)
            {
                // May be null. Each use below checks it first.
                var currentWeapon = Owner.GetCurrentWeapon();
                // The clone collects all additions. The original keeps supplying the base totals
                // that the additions are computed from.
                HitData customHitData = hitData.Clone();

                // Spirit
                if (Helper.TryGetDemigodAttribute(Owner, out AttributePurity purityAttribute))
                    customHitData.m_damage.m_spirit += hitData.m_damage.m_spirit * purityAttribute.GetBonusDamageFactorSpirit();

                // For tree and ore hits the whole clone is scaled by each present attribute in
                // turn. The factors multiply together, and they also scale the spirit bonus added
                // just above.
                if (skill == Skills.SkillType.WoodCutting)
                {
                    // Trees
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeBearStrength bearStrengthAttribute))
                        customHitData.ApplyModifier(bearStrengthAttribute.GetDamageToTreesFactor());
                    // Applied on top of any earlier tree factor, so for example 1.5 after 2 gives
                    // 3 times the damage.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeEagleStrength eagleStrengthAttribute))
                        customHitData.ApplyModifier(eagleStrengthAttribute.GetDamageToTreesFactor());
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanStrength titanStrengthAttribute))
                        customHitData.ApplyModifier(titanStrengthAttribute.GetDamageToTreesFactor());
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeLumberjack lumberjackAttribute))
                        customHitData.ApplyModifier(lumberjackAttribute.GetDamageToTreesFactor());
                }
                else if (skill == Skills.SkillType.Pickaxes)
                {
                    // Ores
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeBearStrength bearStrengthAttribute))
                        customHitData.ApplyModifier(bearStrengthAttribute.GetDamageToOresFactor());
                    // Ore factors chain the same way as the tree factors.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeEagleStrength eagleStrengthAttribute))
                        customHitData.ApplyModifier(eagleStrengthAttribute.GetDamageToOresFactor());
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeSaiyanStrength saiyanStrengthAttribute))
                        customHitData.ApplyModifier(saiyanStrengthAttribute.GetDamageToOresFactor());
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanStrength titanStrengthAttribute))
                        customHitData.ApplyModifier(titanStrengthAttribute.GetDamageToOresFactor());
                }
                else if (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows)
                {
                    // Arrows and bolts
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeAquaticBody aquaticBodyAttribute))
                        customHitData.m_damage.m_frost += hitData.GetTotalBlockableDamage() * aquaticBodyAttribute.GetBonusDamageFactorArrows();
                    // Each arrow and bolt bonus adds a share of the original blockable total as
                    // its own damage type. Frost can come from both Aquatic Body and Frost Body.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeEaglePrecision eaglePrecisionAttribute))
                        customHitData.m_damage.m_pierce += hitData.GetTotalBlockableDamage() * eaglePrecisionAttribute.GetBonusDamageFactorArrows();
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeFlameBody flameBodyAttribute))
                        customHitData.m_damage.m_fire += hitData.GetTotalBlockableDamage() * flameBodyAttribute.GetBonusDamageFactorArrows();
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeFrostBody frostBodyAttribute))
                        customHitData.m_damage.m_frost += hitData.GetTotalBlockableDamage() * frostBodyAttribute.GetBonusDamageFactorArrows();
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeHolyBody holyBodyAttribute))
                        customHitData.m_damage.m_spirit += hitData.GetTotalBlockableDamage() * holyBodyAttribute.GetBonusDamageFactorArrows();
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeStaticBody staticBodyAttribute))
                        customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * staticBodyAttribute.GetBonusDamageFactorArrows();
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeThornBody thornBodyAttribute))
                        customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * thornBodyAttribute.GetBonusDamageFactorArrows();
                    // Bloody Archer adds spirit on top of any Holy Body spirit, since both use +=.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeBloodyArcher bloodyArcherAttribute))
                        customHitData.m_damage.m_spirit += hitData.GetTotalBlockableDamage() * bloodyArcherAttribute.GetBonusDamageFactorArrows();
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeHunter hunterAttribute))
                        customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * hunterAttribute.GetBonusDamageFactorArrows();
                }
                else if (skill == Skills.SkillType.ElementalMagic)
                {
                    // Frost shards
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeFrostBody frostBodyAttribute) &&
                        hitData.m_damage.m_frost >= (hitData.m_damage.GetTotalBlockableDamage() * 0.75f))
                    {
                        // The bonus is based on the full blockable total, not only on the frost
                        // part.
                        customHitData.m_damage.m_frost += hitData.GetTotalBlockableDamage() * frostBodyAttribute.GetBonusDamageFactorShards();
                    }
                }
                else if (skill == Skills.SkillType.Axes || skill == Skills.SkillType.Clubs || skill == Skills.SkillType.Knives || skill == Skills.SkillType.Polearms || skill == Skills.SkillType.Spears || skill == Skills.SkillType.Swords)
                {
                    // Melee weapons
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeAquaticBody aquaticBodyAttribute))
                    {
                        // Axes, polearms and swords use the specialized factor. Clubs and spears
                        // use the general melee factor, and knives get nothing from this
                        // attribute.
                        if (skill == Skills.SkillType.Axes || skill == Skills.SkillType.Polearms || skill == Skills.SkillType.Swords)
                            customHitData.m_damage.m_frost += hitData.GetTotalBlockableDamage() * aquaticBodyAttribute.GetBonusDamageFactorSpecializedWeapons();
                        else if (skill != Skills.SkillType.Knives)
                            customHitData.m_damage.m_frost += hitData.GetTotalBlockableDamage() * aquaticBodyAttribute.GetBonusDamageFactorMeleeWeapons();
                    }
                    // Spirit goes to two-handed axes, polearms and swords, and to knives. Every
                    // other melee case gets poison instead, including one-handed axes and swords,
                    // clubs and spears.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeCelestialBody celestialBodyAttribute))
                    {
                        // Handedness is read from the equipped item's type. A missing weapon falls
                        // to the poison branch.
                        if ((skill == Skills.SkillType.Axes || skill == Skills.SkillType.Polearms || skill == Skills.SkillType.Swords) &&
                            currentWeapon is not null && currentWeapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                        {
                            customHitData.m_damage.m_spirit += hitData.GetTotalBlockableDamage() * celestialBodyAttribute.GetBonusDamageFactorSpecializedWeapons();
                        }
                        else if (skill == Skills.SkillType.Knives)
                        {
                            customHitData.m_damage.m_spirit += hitData.GetTotalBlockableDamage() * celestialBodyAttribute.GetBonusDamageFactorSpecializedWeapons();
                        }
                        else
                        {
                            customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * celestialBodyAttribute.GetBonusDamageFactorMeleeWeapons();
                        }
                    }
                    // Pierce goes to axes, clubs, knives and spears. Swords and polearms are
                    // excluded.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeEaglePrecision eaglePrecisionAttribute))
                    {
                        if (skill != Skills.SkillType.Swords && skill != Skills.SkillType.Polearms)
                            customHitData.m_damage.m_pierce += hitData.GetTotalBlockableDamage() * eaglePrecisionAttribute.GetBonusDamageFactorMeleeWeapons();
                    }
                    // Same split as Aquatic Body, but the bonus is fire.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeFlameBody flameBodyAttribute))
                    {
                        if (skill == Skills.SkillType.Axes || skill == Skills.SkillType.Polearms || skill == Skills.SkillType.Swords)
                            customHitData.m_damage.m_fire += hitData.GetTotalBlockableDamage() * flameBodyAttribute.GetBonusDamageFactorSpecializedWeapons();
                        else if (skill != Skills.SkillType.Knives)
                            customHitData.m_damage.m_fire += hitData.GetTotalBlockableDamage() * flameBodyAttribute.GetBonusDamageFactorMeleeWeapons();
                    }
                    // Spears and swords use the specialized factor. Axes, clubs and polearms use
                    // the general factor, and knives get none.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeHolyBody holyBodyAttribute))
                    {
                        if (skill == Skills.SkillType.Spears || skill == Skills.SkillType.Swords)
                        {
                            customHitData.m_damage.m_spirit += hitData.GetTotalBlockableDamage() * holyBodyAttribute.GetBonusDamageFactorSpecializedWeapons();
                        }
                        else if (skill != Skills.SkillType.Knives)
                        {
                            customHitData.m_damage.m_spirit += hitData.GetTotalBlockableDamage() * holyBodyAttribute.GetBonusDamageFactorMeleeWeapons();
                        }
                    }
                    // Axes, clubs and the named polearm have their own factors. Other polearms and
                    // spears and swords use the general factor, and knives get none.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeStaticBody staticBodyAttribute))
                    {
                        if (skill == Skills.SkillType.Axes)
                        {
                            customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * staticBodyAttribute.GetBonusDamageFactorAxes();
                        }
                        else if (skill == Skills.SkillType.Clubs)
                        {
                            // A club counts as two-handed only when an equipped item of that type
                            // is present. Otherwise the one-handed factor applies.
                            if (currentWeapon is not null && currentWeapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                            {
                                customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * staticBodyAttribute.GetBonusDamageFactorClubsTwoHanded();
                            }
                            else
                            {
                                customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * staticBodyAttribute.GetBonusDamageFactorClubsOneHanded();
                            }
                        }
                        else if (skill == Skills.SkillType.Polearms && currentWeapon is not null && currentWeapon.m_shared.m_name == "$item_atgeir_himminafl")
                        {
                            // Special case for himminafl
                            customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * staticBodyAttribute.GetBonusDamageFactorHimminafl();
                        }
                        else if (skill != Skills.SkillType.Knives)
                        {
                            // Reached by spears, swords and any polearm other than the named one.
                            customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * staticBodyAttribute.GetBonusDamageFactorMeleeWeapons();
                        }
                    }
                    // Same split as Holy Body, but the bonus is poison.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeThornBody thornBodyAttribute))
                    {
                        if (skill == Skills.SkillType.Spears || skill == Skills.SkillType.Swords)
                            customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * thornBodyAttribute.GetBonusDamageFactorSpecializedWeapons();
                        else if (skill != Skills.SkillType.Knives)
                            customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * thornBodyAttribute.GetBonusDamageFactorMeleeWeapons();
                    }
                    // Adds blunt damage to every melee skill except knives. The factor is computed
                    // from this status effect instance.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeBearStrength bearStrengthAttribute))
                    {
                        if (skill != Skills.SkillType.Knives)
                            customHitData.m_damage.m_blunt += hitData.GetTotalBlockableDamage() * bearStrengthAttribute.GetBonusDamageFactor(this);
                    }
                    // Only spears get this poison bonus.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeHunter hunterAttribute))
                    {
                        if (skill == Skills.SkillType.Spears)
                            customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * hunterAttribute.GetBonusDamageFactorSpears();
                    }
                    // Only knives get this pierce bonus.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributePiercingInstincts piercingInstinctsAttribute))
                    {
                        if (skill == Skills.SkillType.Knives)
                            customHitData.m_damage.m_pierce += hitData.GetTotalBlockableDamage() * piercingInstinctsAttribute.GetBonusDamageFactorKnives();
                    }
                    // Only knives get this poison bonus. Any Thorn Body or Celestial Body poison
                    // for other skills is separate.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeSneaky sneakyAttribute))
                    {
                        if (skill == Skills.SkillType.Knives)
                            customHitData.m_damage.m_poison += hitData.GetTotalBlockableDamage() * sneakyAttribute.GetBonusDamageFactorKnives();
                    }
                    // Axes and clubs use the specialized factor. Polearms, spears and swords use
                    // the general factor, and knives get none.
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeThunderForger thunderForgerAttribute))
                    {
                        if (skill == Skills.SkillType.Axes || skill == Skills.SkillType.Clubs)
                            customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * thunderForgerAttribute.GetBonusDamageFactorSpecializedWeapons();
                        else if (skill != Skills.SkillType.Knives)
                            customHitData.m_damage.m_lightning += hitData.GetTotalBlockableDamage() * thunderForgerAttribute.GetBonusDamageFactorMeleeWeapons();
                    }
                }
                else if (skill == Skills.SkillType.Unarmed)
                {
                    // The pierce bonus applies only when Helper.IsPlayerUnarmed, called with both
                    // flags false, returns false.
                    if (!Helper.IsPlayerUnarmed(Owner, false, false) && Helper.TryGetDemigodAttribute(Owner, out AttributePiercingInstincts piercingInstinctsClawsAttribute))
                    {
                        customHitData.m_damage.m_pierce += hitData.GetTotalBlockableDamage() * piercingInstinctsClawsAttribute.GetBonusDamageFactorClaws();
                    }
                }

                // Hands the enriched clone back through the ref parameter. Skipping this would
                // discard every bonus above.
                hitData = customHitData;
            }
        }
        /// <summary>
        /// Rewrites the owner's incoming damage modifiers. The checks run in order and later writes
        /// win. Weak is applied only over Normal, VeryResistant over anything but Immune, and
        /// Resistant only over Normal. The exceptions are Wolf Fur and the auras, which override
        /// anything but Immune or VeryResistant.
        /// </summary>
        public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
        {
            // Resistances
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeBoilingBlood boilingBloodAttribute) &&
                modifiers.GetModifier(HitData.DamageType.Poison) == HitData.DamageModifier.Normal)
            {
                // Only changes a Normal value. Any resistance already present is kept.
                modifiers.m_poison = HitData.DamageModifier.Weak;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeChildOfDarkness childOfDarknessAttribute) &&
                modifiers.GetModifier(HitData.DamageType.Spirit) == HitData.DamageModifier.Normal)
            {
                modifiers.m_spirit = HitData.DamageModifier.Weak;
            }
            // Frost passes through up to four rules. Cold Blood may set Weak, Frost Body then
            // overrides with VeryResistant, Saiyan Body acts only on Normal, and Wolf Fur may
            // replace Weak or Normal with Resistant.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeColdBlood coldBloodAttribute) &&
                modifiers.GetModifier(HitData.DamageType.Frost) == HitData.DamageModifier.Normal)
            {
                modifiers.m_frost = HitData.DamageModifier.Weak;
            }
            // Overrides any value except Immune, including Weak or Resistant set earlier.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeFlameBody flameBodyAttribute) &&
                modifiers.GetModifier(HitData.DamageType.Fire) != HitData.DamageModifier.Immune)
            {
                modifiers.m_fire = HitData.DamageModifier.VeryResistant;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeFrostBody frostBodyAttribute) &&
                modifiers.GetModifier(HitData.DamageType.Frost) != HitData.DamageModifier.Immune)
            {
                modifiers.m_frost = HitData.DamageModifier.VeryResistant;
            }
            // Runs before Regenerative Flesh. Once spirit is VeryResistant, the later Normal-only
            // check leaves it alone.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHolyBody holyBodyAttribute) &&
                modifiers.GetModifier(HitData.DamageType.Spirit) != HitData.DamageModifier.Immune)
            {
                modifiers.m_spirit = HitData.DamageModifier.VeryResistant;
            }
            // Only acts if spirit is still Normal at this point, so it is ignored when Holy Body
            // or Child of Darkness has already changed it.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeRegenerativeFlesh _AttributeRegenerativeFlesh) &&
                modifiers.GetModifier(HitData.DamageType.Spirit) == HitData.DamageModifier.Normal)
            {
                modifiers.m_spirit = HitData.DamageModifier.Weak;
            }
            // Each of the three types changes only if it is still Normal after the earlier rules.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSaiyanBody saiyanBodyAttribute))
            {
                if (modifiers.GetModifier(HitData.DamageType.Poison) == HitData.DamageModifier.Normal)
                {
                    modifiers.m_poison = HitData.DamageModifier.Resistant;
                }
                if (modifiers.GetModifier(HitData.DamageType.Frost) == HitData.DamageModifier.Normal)
                {
                    modifiers.m_frost = HitData.DamageModifier.Resistant;
                }
                if (modifiers.GetModifier(HitData.DamageType.Fire) == HitData.DamageModifier.Normal)
                {
                    modifiers.m_fire = HitData.DamageModifier.Resistant;
                }
            }
            // Runs before Thunder Forger, whose Normal-only check then has nothing left to change.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeStaticBody _AttributeStaticBody) &&
                modifiers.GetModifier(HitData.DamageType.Lightning) != HitData.DamageModifier.Immune)
            {
                modifiers.m_lightning = HitData.DamageModifier.VeryResistant;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeThornBody _AttributeThornBody) &&
                modifiers.GetModifier(HitData.DamageType.Poison) != HitData.DamageModifier.Immune)
            {
                modifiers.m_poison = HitData.DamageModifier.VeryResistant;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeThunderForger attributeThunderForger) &&
                modifiers.GetModifier(HitData.DamageType.Lightning) == HitData.DamageModifier.Normal)
            {
                modifiers.m_lightning = HitData.DamageModifier.Resistant;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWolfFur _AttributeWolfFur))
            {
                // Replaces anything except Immune or VeryResistant. That includes Weak set by Cold
                // Blood, so Cold Blood together with Wolf Fur ends at Resistant.
                var modifier = modifiers.GetModifier(HitData.DamageType.Frost);
                if (modifier != HitData.DamageModifier.Immune && modifier != HitData.DamageModifier.VeryResistant)
                {
                    modifiers.m_frost = HitData.DamageModifier.Resistant;
                }
            }

            // Magic abilities
            if (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityElementalShield _AbilityElementalShield) &&
                _AbilityElementalShield.TryGetElementalShieldStatusEffect(out StatusEffects.SE_ElementalShield _StatusEffectElementalShield) &&
                _StatusEffectElementalShield.ShieldStacks > 0)
            {
                // While the shield has stacks, its theme grants full immunity to one damage type,
                // overriding every rule above. Any other theme value changes nothing.
                switch (_AbilityElementalShield.AbilityProperties.AbilityTheme)
                {
                    case Abilities.AbilityElementalShield.AbilityTheme.FIRE:
                        modifiers.m_fire = HitData.DamageModifier.Immune;
                        break;
                    case Abilities.AbilityElementalShield.AbilityTheme.ARCANE:
                        modifiers.m_lightning = HitData.DamageModifier.Immune;
                        break;
                    case Abilities.AbilityElementalShield.AbilityTheme.HOLY:
                        modifiers.m_spirit = HitData.DamageModifier.Immune;
                        break;
                }
            }
            // Either active aura raises the three physical types to Resistant. Any value other
            // than Immune or VeryResistant is replaced, including Weak.
            if ((Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityDarkAura _AbilityDarkAura) &&
                _AbilityDarkAura.IsActive) ||
                (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityStoneShield _AbilityStoneShield) &&
                _AbilityStoneShield.IsActive))
            {
                // Leaves the two strongest protections in place and rewrites everything else.
                if (!(modifiers.GetModifier(HitData.DamageType.Blunt) == HitData.DamageModifier.Immune || modifiers.GetModifier(HitData.DamageType.Blunt) == HitData.DamageModifier.VeryResistant))
                {
                    modifiers.m_blunt = HitData.DamageModifier.Resistant;
                }

                if (!(modifiers.GetModifier(HitData.DamageType.Slash) == HitData.DamageModifier.Immune || modifiers.GetModifier(HitData.DamageType.Slash) == HitData.DamageModifier.VeryResistant))
                {
                    modifiers.m_slash = HitData.DamageModifier.Resistant;
                }
                if (!(modifiers.GetModifier(HitData.DamageType.Pierce) == HitData.DamageModifier.Immune || modifiers.GetModifier(HitData.DamageType.Pierce) == HitData.DamageModifier.VeryResistant))
                {
                    modifiers.m_pierce = HitData.DamageModifier.Resistant;
                }
            }
            // Applies only while abilities are infused and the lightning aura is active. Lightning
            // becomes Immune unconditionally, and blunt follows the same Resistant rule as above.
            if (Helper.AreAbilitiesInfused(Owner) &&
                (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityLightningAura _AbilityLightningAura) &&
                _AbilityLightningAura.IsActive))
            {
                if (!(modifiers.GetModifier(HitData.DamageType.Blunt) == HitData.DamageModifier.Immune || modifiers.GetModifier(HitData.DamageType.Blunt) == HitData.DamageModifier.VeryResistant))
                {
                    modifiers.m_blunt = HitData.DamageModifier.Resistant;
                }
                modifiers.m_lightning = HitData.DamageModifier.Immune;
            }
        }
        /// <summary>
        /// Replaces the fall damage instead of scaling it. Nothing happens for non-positive damage
        /// or while the owner has the slow-fall effect.
        /// </summary>
        public override void ModifyFallDamage(float baseDamage, ref float damage)
        {
            if (damage <= 0)
                return;

            // Mitigate the fall
            if (!Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectSlowFall))
            {
                // Any one of the four leg attributes enables the mitigation. Titan Legs is
                // null-checked because the condition can also be met through another leg
                // attribute.
                if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs titanLegsAttribute) ||
                    Helper.TryGetDemigodAttribute(Owner, out AttributeFoxLegs foxLegsAttribute) ||
                    Helper.TryGetDemigodAttribute(Owner, out AttributeHareLegs hareLegsAttribute) ||
                    Helper.TryGetDemigodAttribute(Owner, out AttributeSturdyLegs sturdyLegsAttribute))
                {
                    // The landing callback runs only when the crush ability is absent or not
                    // activated. Its argument is the base damage divided by 100.
                    if (!Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityCrush abilityCrush) || !abilityCrush.Activated)
                    {
                        titanLegsAttribute?.OnLanded(baseDamage / 100);
                    }
                    // Damage becomes twice the base beyond 50 and is capped so the fall leaves at
                    // least 10 health. For example, base 80 with health 100 gives 60. Base 40
                    // gives 0. Health 15 caps the damage at 5, and health 10 or less gives 0.
                    damage = Mathf.Clamp((baseDamage - 50f) * 2, 0f, Mathf.Max(Owner.GetHealth() - 10f, 0));
                }
                if (Helper.TryGetDemigodAttribute(Owner, out AttributeSturdyLegs sturdyLegsAttributeFall))
                {
                    damage = Mathf.Clamp((baseDamage - 50f) * 2, 0f, Mathf.Max(Owner.GetHealth() - 10f, 0));
                }
            }
        }
        /// <summary>
        /// Adds the bonuses of all present attributes and of active abilities. The sum is scaled by
        /// Helper.GetMovementSpeedModifier and one is added to form a multiplier. The guard below
        /// turns all of this off while the owner is encumbered.
        /// </summary>
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // Weight way too high, movement speed bonuses disabled
            if (Owner.IsEncumbered())
                return;

            // Movement speed bonuses
            float movementSpeedBonus = 0;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeEagleAgility eagleAgilityAttribute))
            {
                movementSpeedBonus += eagleAgilityAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeFoxLegs foxLegsAttribute))
            {
                movementSpeedBonus += foxLegsAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHareLegs hareLegsAttribute))
            {
                movementSpeedBonus += hareLegsAttribute.GetMovementSpeedBonus();
            }
            // Phantom Shroud, Water Shield and Wind Aura count only while activated.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributePhantomShroud phantomShroudAttribute) &&
                phantomShroudAttribute.Activated)
            {
                movementSpeedBonus += phantomShroudAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSturdyLegs sturdyLegsAttribute))
            {
                movementSpeedBonus += sturdyLegsAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs titanLegsAttribute))
            {
                movementSpeedBonus += titanLegsAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWolfSpeed wolfSpeedAttribute))
            {
                movementSpeedBonus += wolfSpeedAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWaterShield waterShieldAttribute) &&
                waterShieldAttribute.Activated)
            {
                movementSpeedBonus += waterShieldAttribute.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWindAura windAuraAttribute) &&
                windAuraAttribute.Activated)
            {
                movementSpeedBonus += windAuraAttribute.GetMovementSpeedBonus();
            }

            // Ability bonuses require an active ability, or at least one shield stack for the
            // elemental shield.
            if (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityDarkAura darkAuraAbility) &&
                darkAuraAbility.IsActive)
            {
                movementSpeedBonus += darkAuraAbility.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityElementalShield _AbilityElementalShield) &&
                _AbilityElementalShield.TryGetElementalShieldStatusEffect(out StatusEffects.SE_ElementalShield _StatusEffectElementalShield) &&
                _StatusEffectElementalShield.ShieldStacks > 0)
            {
                movementSpeedBonus += _AbilityElementalShield.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityLightningAura _AbilityLightningAura) &&
                _AbilityLightningAura.IsActive)
            {
                movementSpeedBonus += _AbilityLightningAura.GetMovementSpeedBonus();
            }
            if (Helper.TryGetDemigodAbility(Owner, out Abilities.AbilityStoneShield _AbilityStoneShield) &&
                _AbilityStoneShield.IsActive)
            {
                movementSpeedBonus += _AbilityStoneShield.GetMovementSpeedBonus();
            }

            // For example, bonuses of 0.1 and 0.05 with a modifier of 1 give a factor of 1.15.
            // With no bonuses the factor is exactly 1.
            float factor = (Helper.GetMovementSpeedModifier() * movementSpeedBonus) + 1f;

            speed *= factor;
        }
        /// <summary>
        /// Starts from a factor of one and subtracts each attribute's sprint reduction. For
        /// example, reductions of 0.2 and 0.1 leave a factor of 0.7.
        /// </summary>
        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            float staminaDrainFactor = 1;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeFoxLegs foxLegsAttribute))
            {
                staminaDrainFactor -= foxLegsAttribute.GetStaminaDrainReductionFromSprinting();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHareLegs hareLegsAttribute))
            {
                staminaDrainFactor -= hareLegsAttribute.GetStaminaDrainReductionFromSprinting();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSturdyLegs sturdyLegsAttribute))
            {
                staminaDrainFactor -= sturdyLegsAttribute.GetStaminaDrainReductionFromSprinting();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs titanLegsAttribute))
            {
                staminaDrainFactor -= titanLegsAttribute.GetStaminaDrainReductionFromSprinting();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWolfSpeed wolfSpeedAttribute))
            {
                staminaDrainFactor -= wolfSpeedAttribute.GetStaminaDrainReductionFromSprinting();
            }
            // While Wind Aura is activated and the owner is off the ground, the factor is forced
            // to zero, overriding every reduction above.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeWindAura windAuraAttribute) &&
                windAuraAttribute.Activated && !Owner.IsOnGround())
            {
                staminaDrainFactor = 0;
            }

            drain *= staminaDrainFactor;
        }
        /// <summary>
        /// Subtracts the attack-stamina reductions from one. For example, 0.25 and 0.15 leave 0.6
        /// of the usual cost.
        /// </summary>
        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float staminaDrainFactor = 1;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeEagleEndurance eagleEnduranceAttribute))
            {
                staminaDrainFactor -= eagleEnduranceAttribute.GetStaminaDrainReductionFromAttacking();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanStrength titanStrengthAttribute))
            {
                staminaDrainFactor -= titanStrengthAttribute.GetStaminaDrainReductionFromAttacking();
            }

            staminaUse *= staminaDrainFactor;
        }
        /// <summary>
        /// Each attribute returns a multiplier, so subtracting one turns it into a bonus that can
        /// be summed. For example, 1.2 and 1.1 give 0.3. With a modifier of 1 the final factor is
        /// 1.3, which scales every component of the jump vector.
        /// </summary>
        public override void ModifyJump(Vector3 baseJump, ref Vector3 jump)
        {
            float jumpForceFactor = 0;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeFoxLegs foxLegsAttribute))
            {
                jumpForceFactor += foxLegsAttribute.GetJumpForceFactor() - 1;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHareLegs hareLegsAttribute))
            {
                jumpForceFactor += hareLegsAttribute.GetJumpForceFactor() - 1;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSturdyLegs sturdyLegsAttribute))
            {
                jumpForceFactor += sturdyLegsAttribute.GetJumpForceFactor() - 1;
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs titanLegsAttribute))
            {
                jumpForceFactor += titanLegsAttribute.GetJumpForceFactor() - 1;
            }

            float factor = (Helper.GetJumpForceModifier() * jumpForceFactor) + 1f;
            jump *= factor;
        }
        /// <summary>
        /// Subtracts the jump-stamina reductions from one, in the same way as the sprint and attack
        /// versions.
        /// </summary>
        public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            float staminaDrainFactor = 1;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeFoxLegs foxLegsAttribute))
            {
                staminaDrainFactor -= foxLegsAttribute.GetStaminaDrainReductionFromJumping();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeHareLegs hareLegsAttribute))
            {
                staminaDrainFactor -= hareLegsAttribute.GetStaminaDrainReductionFromJumping();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSturdyLegs sturdyLegsAttribute))
            {
                staminaDrainFactor -= sturdyLegsAttribute.GetStaminaDrainReductionFromJumping();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs titanLegsAttribute))
            {
                staminaDrainFactor -= titanLegsAttribute.GetStaminaDrainReductionFromJumping();
            }

            staminaUse *= staminaDrainFactor;
        }
        /// <summary>
        /// Multiplies swim stamina by the attribute's modifier when Aquatic Body is present.
        /// </summary>
        public override void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeAquaticBody aquaticBodyAttribute))
            {
                staminaUse *= aquaticBodyAttribute.GetSwimStaminaUsageModifier();
            }
        }
        /// <summary>
        /// The regeneration boost applies only while the owner is alive, Owner.IsSensed() is false
        /// and Helper reports no active damage.
        /// </summary>
        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeGourmand gourmandAttribute) &&
                !Owner.IsDead() && !Owner.IsSensed() && !Helper.IsPlayerTakingActiveDamage(Owner))
            {
                regenMultiplier *= gourmandAttribute.GetHealthRegenerationFactor();
            }
        }
        /// <summary>
        /// Each present attribute multiplies stamina regeneration in turn, so the factors compound.
        /// Phantom Shroud's bonus is converted to a multiplier by adding one, and only while
        /// activated.
        /// </summary>
        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeAquaticBody aquaticBodyAttribute))
            {
                staminaRegen *= aquaticBodyAttribute.GetStaminaRegenerationModifier();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeDeerEndurance deerEnduranceAttribute))
            {
                staminaRegen *= deerEnduranceAttribute.GetStaminaRegenerationModifier();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeEagleEndurance eagleEnduranceAttribute))
            {
                staminaRegen *= eagleEnduranceAttribute.GetStaminaRegenerationModifier();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributePhantomShroud phantomShroudAttribute) &&
                phantomShroudAttribute.Activated)
            {
                staminaRegen *= phantomShroudAttribute.GetStaminaRegenerationBonus() + 1f;
            }
        }
        /// <summary>
        /// Multipliers compound. The Infused Eitr modifier is computed from this status effect
        /// instance, and the Phantom Shroud and Purity bonuses are turned into multipliers by
        /// adding one.
        /// </summary>
        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeInfusedEitr infusedEitrAttribute))
            {
                eitrRegen *= infusedEitrAttribute.GetEitrRegenerationModifier(this);
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeCelestialBody celestialBodyAttribute))
            {
                eitrRegen *= celestialBodyAttribute.GetEitrRegenerationModifier();
            }

            if (Helper.TryGetDemigodAttribute(Owner, out AttributePhantomShroud phantomShroudAttribute) &&
                phantomShroudAttribute.Activated)
            {
                eitrRegen *= phantomShroudAttribute.GetEitrRegenerationBonus() + 1f;
            }

            if (Helper.TryGetDemigodAttribute(Owner, out AttributePurity purityAttribute))
            {
                eitrRegen *= purityAttribute.GetEitrRegenerationBonus() + 1f;
            }
        }
        /// <summary>
        /// Carry weight bonuses are additive. For example, extras of 100 and 50 raise the limit by
        /// 150.
        /// </summary>
        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeBearStrength bearStrengthAttribute))
            {
                limit += bearStrengthAttribute.GetExtraCarryWeight();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeEagleStrength eagleStrengthAttribute))
            {
                limit += eagleStrengthAttribute.GetExtraCarryWeight();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSaiyanStrength saiyanStrengthAttribute))
            {
                limit += saiyanStrengthAttribute.GetExtraCarryWeight();
            }
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanStrength titanStrengthAttribute))
            {
                limit += titanStrengthAttribute.GetExtraCarryWeight();
            }
        }
        /// <summary>
        /// Scales stealth by the Sneaky modifier when that attribute is present.
        /// </summary>
        public override void ModifyStealth(float baseStealth, ref float stealth)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSneaky sneakyAttribute))
            {
                stealth *= sneakyAttribute.GetStealthModifier();
            }
        }
        /// <summary>
        /// Scales noise by the Sneaky modifier when that attribute is present.
        /// </summary>
        public override void ModifyNoise(float baseNoise, ref float noise)
        {
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeSneaky sneakyAttribute))
            {
                noise *= sneakyAttribute.GetNoiseModifier();
            }
        }
        /// <summary>
        /// Grants experience through the player's normal raise. skillsLocked is cleared around the
        /// call so that, if the raise passes through ModifyRaiseSkill, a skill in LockedSkills is
        /// not zeroed. The demigod skill is skipped entirely once capped.
        /// </summary>
        public void RaiseSkill(Skills.SkillType skillType, float value)
        {
            skillsLocked = false;
            // Check if we're trying to level demigod and it's capped
            if (skillType != NorseDemigods.Instance.SkillDemigod || !Helper.IsDemigodSkillCapped(Owner))
            {
                Owner.RaiseSkill(skillType, value);
            }
            skillsLocked = true;
        }
        /// <summary>
        /// Grants a fraction of the next level's requirement by writing the skill's fields directly
        /// instead of calling Owner.RaiseSkill. Skills at level 100 or higher are left alone, and
        /// the demigod skill is skipped once capped.
        /// </summary>
        public void RaiseSkillPct(Skills.SkillType skillType, float value)
        {
            skillsLocked = false;
            // Check if we're trying to level demigod and it's capped
            if (skillType != NorseDemigods.Instance.SkillDemigod || !Helper.IsDemigodSkillCapped(Owner))
            {
                Skills.Skill skillObject = Owner.GetSkills().GetSkill(skillType);
                if (skillObject.m_level < 100.0)
                {
                    // For example, a requirement of 40 with value 0.5 adds 20. An accumulator at
                    // 25 then reaches 45, which is at least 40, so the level rises by one.
                    var lvlUpFactor = skillObject.GetNextLevelRequirement();
                    skillObject.m_accumulator += value * lvlUpFactor;
                    if (skillObject.m_accumulator >= lvlUpFactor)
                    {
                        // Only one level is gained per call, capped at 100. The accumulator resets
                        // to zero, so any excess beyond the requirement is dropped.
                        skillObject.m_level = Mathf.Clamp(skillObject.m_level + 1f, 0f, 100f);
                        skillObject.m_accumulator = 0.0f;
                    }
                }
            }
            // Restores the lock so later game-driven gains of locked skills are zeroed again.
            skillsLocked = true;
        }
        public void AddEnergy(int points)
        {
            // Clamps at the maximum for the owner's current state. For example, energy 5 plus 3
            // with a maximum of 6 gives 6.
            energy = Math.Min(Energy + points, GetMaxEnergy(Owner));
        }
        public void RemoveEnergy(int points)
        {
            // In infinite-energy mode nothing is spent and the regeneration timer keeps running.
            if (!NorseDemigods.Instance.InfiniteEnergy)
            {
                // Never goes below zero. For example, 2 minus 5 gives 0.
                energy = Math.Max(Energy - points, 0);
                // Spending restarts the passive countdown, so the next free point comes one full
                // period after the last spend.
                energyRegenerationTimer = GetEnergyPassiveRegenerationTimePeriod(Owner);
            }
        }
        public void CapEnergy()
        {
            // Lowers energy to the current maximum when that maximum has shrunk. It never raises
            // energy.
            energy = Math.Min(energy, GetMaxEnergy(Owner));
        }
        /// <summary>
        /// Static, so the tooltip and other code can compute the cap for any player without an
        /// instance. The skill level is split into even steps between the base and maximum
        /// configured energy, and the bonuses are added on top.
        /// </summary>
        public static int GetMaxEnergy(Player player)
        {
            int bonusEnergy = 0;

            // The belt bonus applies only while that status effect is on the player.
            if (player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectInfusedBeltStrength))
                bonusEnergy += Configs.InfusedMegingjordIncreasedEnergy.Value;

            if (Helper.TryGetDemigodAttribute(player, out AttributeThunderForger thunderForgerAttribute))
                bonusEnergy += thunderForgerAttribute.GetBonusMaxEnergy();

            // For example, with base 2 and max 6 each step is 100 / 4 = 25 levels, so level 50
            // gives 2 + 2 = 4 and level 100 gives 6. If base equals max, the divisor becomes
            // infinite, the level term is 0 and the result is just the base.
            return Mathf.FloorToInt(player.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) / (100f / (Configs.EnergyAtMaxLevel.Value - Configs.EnergyAtBaseLevel.Value))) + Configs.EnergyAtBaseLevel.Value + bonusEnergy;
        }
        /// <summary>
        /// Returns the configured period, scaled by the Infused Leather Scraps modifier when that
        /// attribute is present. UpdateStatusEffect and RemoveEnergy use it to restart the
        /// countdown.
        /// </summary>
        public static float GetEnergyPassiveRegenerationTimePeriod(Player player)
        {
            float period = Configs.EnergyRegenerationPeriod.Value;

            if (Helper.TryGetDemigodAttribute(player, out AttributeInfusedLeatherScraps infusedLeatherScrapsAttribute))
            {
                period *= infusedLeatherScrapsAttribute.GetEnergyRegenerationPeriodModifier();
            }

            return period;
        }
    }
}
