/*
 * Keeps a stack-based shield on an ability's owner. Setup spawns the shield visual, primes the
 * regeneration timers and sets the stack count, which doubles as the displayed ttl. While stacks
 * remain and the owner is not taking active damage, each update heals every two seconds; when
 * abilities are infused, it also adds eitr and stamina at per-second rates using carry-over
 * timers. OnTakingDamage may reflect themed damage at melee attackers, spends a stack when the
 * ability judges the non-elemental damage large enough, and tears the shield down at zero. Ability
 * must be assigned before Setup runs.
 */
using NorseDemigods.Abilities;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_ElementalShield : StatusEffect
    {
        /// <summary>
        /// Name hash computed by the first instance constructed and then shared by every instance.
        /// </summary>
        public static int? StatusEffectHash = null;

        // for ui display and internal use
        public int ShieldStacks { get; set; }

        /// <summary>
        /// Supplies the owner, the regeneration rates, the reflect damage and the prefab; when it
        /// is null, the next update tears the effect down.
        /// </summary>
        public AbilityElementalShield Ability = null;

        /// <summary>
        /// Countdowns in seconds to the next regeneration tick. Each one is reduced by dt and
        /// raised by one interval per tick, so any overshoot carries over.
        /// </summary>
        private float staminaRegenerationTimer;
        private float healthRegenerationTimer;
        private float eitrRegenerationTimer;
        /// <summary>
        /// Shield visual parented to the owner; it is null before creation and is recreated by the
        /// update while stacks remain.
        /// </summary>
        private GameObject fxShield;

        public SE_ElementalShield()
        {
            name = "SE_ElementalShield";
            m_name = NorseDemigods.Localization.TryTranslate("$ability_elementalshield_name");
            m_icon = Sprite.Create(Resources.IconAbilityHolyShield, new Rect(0.0f, 0.0f, Resources.IconAbilityHolyShield.width, Resources.IconAbilityHolyShield.height), Vector2.zero);

            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            // With no ability there is no owner to act on, so the visual is removed and the effect
            // is stopped.
            if (Ability == null)
            {
                DestroyShieldEffects(true);
                return;
            }

            if (ShieldStacks > 0)
            {
                // Regeneration pauses while the owner takes active damage; the timers hold their
                // values until it resumes.
                if (!Helper.IsPlayerTakingActiveDamage(Ability.Owner))
                {
                    if (Ability.GetHealthRegenerationPerTwoSeconds() > 0f)
                    {
                        // Heals in one chunk per two-second tick: a timer at 0.5 with dt 0.6 drops
                        // to -0.1, heals, and becomes 1.9.
                        healthRegenerationTimer -= dt;
                        if (healthRegenerationTimer <= 0)
                        {
                            Ability.Owner.Heal(Ability.GetHealthRegenerationPerTwoSeconds());
                            healthRegenerationTimer += 2f;
                        }
                    }

                    if (Helper.AreAbilitiesInfused(Ability.Owner))
                    {
                        if (Ability.GetEitrRegenerationPerSecond() > 0f)
                        {
                            eitrRegenerationTimer -= dt;

                            float eitr = 0f;
                            // Counts the one-point ticks that fit in the elapsed time. At 4 eitr
                            // per second the interval is 0.25, so a timer of -0.3 yields 2 points
                            // and ends at 0.2.
                            while (eitrRegenerationTimer <= 0f)
                            {
                                ++eitr;
                                eitrRegenerationTimer += 1f / Ability.GetEitrRegenerationPerSecond();
                            }

                            if (eitr > 0f)
                            {
                                Ability.Owner.AddEitr(eitr);
                            }
                        }

                        // Stamina accrues only while the owner is not running, swimming or
                        // encumbered; otherwise its timer is left untouched.
                        if (Ability.GetStaminaRegenerationPerSecond() > 0f && !Ability.Owner.IsRunning() && !Ability.Owner.IsSwimming() && !Ability.Owner.IsEncumbered())
                        {
                            staminaRegenerationTimer -= dt;

                            float stamina = 0f;
                            while (staminaRegenerationTimer <= 0f)
                            {
                                ++stamina;
                                staminaRegenerationTimer += 1f / Ability.GetStaminaRegenerationPerSecond();
                            }

                            if (stamina > 0f)
                            {
                                Ability.Owner.AddStamina(stamina);
                            }
                        }
                    }
                }

                // Restores the visual if it has gone missing while stacks remain.
                if (fxShield == null)
                {
                    CreateShieldEffects();
                }
            }
        }

        public override void Stop()
        {
            // Passes false because base.Stop follows directly; passing true would call this
            // override again and loop back here.
            DestroyShieldEffects(false);
            base.Stop();
        }

        public void Setup(int shieldStacks)
        {
            // CreateShieldEffects skips spawning when a visual already exists, so calling Setup
            // again does not duplicate it.
            CreateShieldEffects();

            if (Ability.GetStaminaRegenerationPerSecond() > 0f)
            {
                // Timers start one full interval out, so the first tick waits that long. For
                // example, 5 stamina per second gives 0.2 seconds.
                staminaRegenerationTimer = 1f / Ability.GetStaminaRegenerationPerSecond();
            }

            // Eitr and health timers are primed only when abilities are infused; otherwise they
            // keep their previous values, which are zero on a new instance.
            if (Helper.AreAbilitiesInfused(Ability.Owner))
            {
                eitrRegenerationTimer = 1f / Ability.GetEitrRegenerationPerSecond();
                healthRegenerationTimer = 2f;
            }

            // Status effect and ui
            m_ttl = ShieldStacks = shieldStacks;
        }

        public void OnTakingDamage(HitData hit)
        {
            // Only melee hits from an attacker other than the owner reach the reflect and stack
            // logic.
            if (ShieldStacks > 0)
            {
                // Ranged hits and hits without an attacker do not affect the shield.
                if (!hit.m_ranged && hit.GetAttacker() != null && hit.GetAttacker() != Ability.Owner)
                {
                    // Reflection depends only on infusion and happens whether or not a stack is
                    // spent.
                    if (Helper.AreAbilitiesInfused(Ability.Owner))
                    {
                        // The reflected hit lands at the attacker's center. HOLY splits the damage
                        // evenly, so a reflected 40 becomes 20 fire and 20 spirit; a theme without
                        // a case adds no damage.
                        var reflectHit = new HitData()
                        {
                            m_point = hit.GetAttacker().GetCenterPoint(),
                        };
                        switch (Ability.AbilityProperties.AbilityTheme)
                        {
                            case AbilityElementalShield.AbilityTheme.HOLY:
                                reflectHit.m_damage.m_fire = Ability.GetReflectedDamage() / 2;
                                reflectHit.m_damage.m_spirit = Ability.GetReflectedDamage() / 2;
                                break;
                            case AbilityElementalShield.AbilityTheme.FIRE:
                                reflectHit.m_damage.m_fire = Ability.GetReflectedDamage();
                                break;
                            case AbilityElementalShield.AbilityTheme.ARCANE:
                                reflectHit.m_damage.m_lightning = Ability.GetReflectedDamage();
                                break;
                        }

                        // Has to be set after setting damage.
                        reflectHit.SetAttacker(Ability.Owner);

                        hit.GetAttacker().Damage(reflectHit);
                    }

                    // Reduce shield amount only if the ability decides the physical damage is enough.
                    if (Ability.ShouldConsumeStack(hit.GetTotalBlockableDamage() - hit.GetTotalElementalDamage()))
                    {
                        // Stack count and displayed ttl fall together, for example from 3 to 2.
                        // The ability judges blockable damage minus elemental damage.
                        m_ttl = --ShieldStacks;
                    }

                    // Destroy shield if stacks depleted.
                    if (ShieldStacks <= 0)
                    {
                        // At zero stacks a break sound plays and the effect is stopped through
                        // DestroyShieldEffects(true).
                        Helper.PlaySoundEffect(Resources.SfxDisenchant, Ability.Owner.gameObject.transform);
                        DestroyShieldEffects(true);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the visual just above the owner's center and parents it so it follows the owner.
        /// Does nothing if a visual exists or the ability has no prefab.
        /// </summary>
        private void CreateShieldEffects()
        {
            if (fxShield == null && Ability.FxShieldPrefab != null)
            {
                fxShield = Helper.SpawnGameObject(Ability.FxShieldPrefab, Ability.Owner.GetCenterPoint() + Vector3.up * 0.1f, Quaternion.identity);
                fxShield.transform.SetParent(Ability.Owner.transform);
            }
        }

        /// <summary>
        /// Sets ttl to 1 and elapsed time to 2, which marks the effect as past its lifetime. With
        /// stop true it also calls Stop, which reaches the override above.
        /// </summary>
        private void DestroyShieldEffects(bool stop)
        {
            Helper.DestroyGameObject(fxShield);
            // Mark as expired
            m_ttl = 1f;
            // Add small delay for death. Make sure it destroys effect properly
            m_time = 2f;

            if (stop)
            {
                Stop();
            }
        }
    }
}
