/*
 * Hooks a player's bow and crossbow attacks to add damage, speed and sneaking effects, plus
 * chained blood bolts. When an arrow strikes an enemy, OnProjectileHitEnemy records the victim and
 * starts a BloodBolt seeded with the arrow's damage. The following OnVictimDamage for that same
 * victim may add an eitr burst, so the projectile callback must come first. OnProjectileHitEnd
 * then clears the recorded victim. Update advances every live bolt each tick and drops finished
 * ones, while the getter methods turn the percentage settings into multipliers that zero out under
 * heavy armour.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    /// <summary>
    /// Every instance reads the same static config entries, but each instance keeps its own pending
    /// arrow victim and its own list of bolts in flight.
    /// </summary>
    public class AttributeBloodyArcher : DemigodAttribute
    {
        private static ConfigEntry<int> BloodBoltDamageLoss;
        private static ConfigEntry<int> BloodBoltSpeed;
        private static ConfigEntry<int> BloodBoltTargetCount;
        private static ConfigEntry<int> BloodBoltTargetSeekRadius;
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<float> BonusDamagePerEitr;
        private static ConfigEntry<int> BonusDrawSpeedBows;
        private static ConfigEntry<int> BonusSneakSpeed;
        private static ConfigEntry<int> ReloadSpeedModifierCrossbows;
        private static ConfigEntry<int> SkillBowsXpModifier;
        private static ConfigEntry<int> StaminaDrainModifierFromSneaking;

        /// <summary>
        /// Links an arrow impact to the damage event that follows it: set on impact, and cleared
        /// after one matching damage event or when the projectile's hit handling ends.
        /// </summary>
        private Character arrowHitVictim;
        /// <summary>
        /// Bolts currently chaining; a bolt stays here until Update finds it destroyed.
        /// </summary>
        private readonly List<BloodBolt> bloodBolts = new List<BloodBolt>();

        /// <summary>
        /// Binds all settings into one category. Percent keys are kept as integers and divided by
        /// 100 where used, and each range clamps what the getters below can return.
        /// </summary>
        private static void SetupConfigs(BepInEx.Configuration.ConfigFile config, string category)
        {
            BloodBoltDamageLoss = config.Bind(category, Configs.GenerateConfigKey(nameof(BloodBoltDamageLoss), "%"), 30,
                    new BepInEx.Configuration.ConfigDescription("Determines the damage loss every time the divine bolt jumps to a new target.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BloodBoltSpeed = config.Bind(category, Configs.GenerateConfigKey(nameof(BloodBoltSpeed)), 30,
                    new BepInEx.Configuration.ConfigDescription("Determines the speed of the blood bolt.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(1, 200), Configs.IsAdminOnlyAndAdvanced));

            BloodBoltTargetCount = config.Bind(category, Configs.GenerateConfigKey(nameof(BloodBoltTargetCount)), 2,
                    new BepInEx.Configuration.ConfigDescription("Determines the number of enemies the blood bolt will hit (the initial target struck by an arrow does not count).",
                            new BepInEx.Configuration.AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            BloodBoltTargetSeekRadius = config.Bind(category, Configs.GenerateConfigKey(nameof(BloodBoltTargetSeekRadius)), 15,
                    new BepInEx.Configuration.ConfigDescription("Determines the maximum distance from the latest hit target the blood bolt can travel.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamageArrows), "%"), 30,
                    new BepInEx.Configuration.ConfigDescription("Additional damage, as a percentage, a bow will cause as spirit damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '20%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamagePerEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamagePerEitr)), 2f,
                    new BepInEx.Configuration.ConfigDescription("Determines the bonus true damage per available eitr point inflicted on the primary target. A value of '0.5' would mean additional 25 damage on 50 available eitr points. All available eitr will be consumed and the effect can only be triggered if eitr is full.",
                            new BepInEx.Configuration.AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            BonusDrawSpeedBows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDrawSpeedBows), "%"), 25,
                    new BepInEx.Configuration.ConfigDescription("Determines how much faster bows will be drawn when not wearing any heavy armor.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            BonusSneakSpeed = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusSneakSpeed), "%"), 25,
                    new BepInEx.Configuration.ConfigDescription("Determines the additional sneak speed, as a percentage, while sneaking (not while encumbered).\nSneaking is never faster than jogging.\nDoes not stack with sneak speed bonuses from other attributes: the highest one applies.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            ReloadSpeedModifierCrossbows = config.Bind(category, Configs.GenerateConfigKey(nameof(ReloadSpeedModifierCrossbows), "%"), 70,
                    new BepInEx.Configuration.ConfigDescription("Modifier, as a percentage, to the reload speed of crossbows.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(1, 200), Configs.IsAdminOnlyAndAdvanced));

            SkillBowsXpModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(SkillBowsXpModifier), "%"), 200,
                    new BepInEx.Configuration.ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            StaminaDrainModifierFromSneaking = config.Bind(category, Configs.GenerateConfigKey(nameof(StaminaDrainModifierFromSneaking), "%"), 60,
                    new BepInEx.Configuration.ConfigDescription("Multiplies the stamina drain rate from sneaking by this percentage, meaning the player will consume less stamina when sneaking for a value lower than 100. Default game value = 100%.",
                            new BepInEx.Configuration.AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeBloodyArcher() : base()
        {
        }

        public AttributeBloodyArcher(object properties) : base(properties)
        {
        }

        public AttributeBloodyArcher(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Placeholder order is arrow bonus, eitr bonus per point, draw speed, reload, bolt
            // targets, bolt damage loss, sneak stamina. Reload and stamina are shown as
            // reductions, so the defaults 70 and 60 appear as 30 and 40.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusDamageArrows.Value * Helper.GetDamageModifier(),
                (BonusDamagePerEitr.Value * Helper.GetDamageModifier(Owner)).ToString("0.0"),
                BonusDrawSpeedBows.Value,
                100 - ReloadSpeedModifierCrossbows.Value,
                BloodBoltTargetCount.Value,
                BloodBoltDamageLoss.Value,
                100 - StaminaDrainModifierFromSneaking.Value);
        }

        public override string GetStatusTooltip()
        {
            // Shows the live factors, which reflect the current armour: with the defaults and no
            // heavy armour, draw shows 125 and reload shows 70. With heavy armour both show 100,
            // and the third placeholder holds the translated warning.
            return Helper.SafeFormat(base.GetStatusTooltip(),
                (GetDrawSpeedFactor() * 100).ToString("0"),
                (GetReloadSpeedModifier() * 100).ToString("0"),
                Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
        }

        public override void Update(float dt)
        {
            // Walks backwards so that RemoveAt does not shift an unvisited bolt into the index
            // just handled. A bolt that destroys itself in this pass is only removed on the next
            // Update.
            for (int i = bloodBolts.Count - 1; i >= 0; i--)
            {
                if (bloodBolts[i] != null && !bloodBolts[i].IsDestroyed)
                    bloodBolts[i].Update(dt);
                else
                    bloodBolts.RemoveAt(i);
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Only the first damage event on the arrow's victim counts. Clearing the field at once
            // stops a second damage event on the same character from triggering the burst again.
            var primaryTarget = victim != null && victim == arrowHitVictim;
            if (primaryTarget)
                arrowHitVictim = null;

            if (primaryTarget && Owner.GetCurrentWeapon() != null && (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Bows || Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Crossbows))
            {
                // The burst needs a positive eitr pool that is full. A player with zero max eitr
                // never triggers it, because of the first check.
                if (Owner.GetEitr() > 0 && Owner.GetEitr() >= Owner.GetMaxEitr())
                {
                    // Example: 50 eitr at 2 per point gives 100, times the owner's damage
                    // modifier, added to the plain damage value rather than to any elemental type.
                    hit.m_damage.m_damage += Owner.GetEitr() * BonusDamagePerEitr.Value * Helper.GetDamageModifier(Owner);
                    // Consumes the whole pool, so the next burst waits until eitr refills
                    // completely.
                    Owner.UseEitr(Owner.GetEitr());

                    Helper.SpawnGameObject(Resources.FxBloodExplosion, hit.m_point, Quaternion.identity);
                    Helper.PlaySoundEffect(Resources.SfxHarpStrike2, hit.m_point);
                }
            }

            base.OnVictimDamage(victim, hit);
        }

        /// <summary>
        /// Copies the arrow's damage into a new bolt. The victim is recorded first so that the
        /// burst check in OnVictimDamage can match it.
        /// </summary>
        public void OnProjectileHitEnemy(Character victim, HitData.DamageTypes damage)
        {
            arrowHitVictim = victim;
            bloodBolts.Add(new BloodBolt(Owner, victim, damage));
        }

        public void OnProjectileHitEnd()
        {
            // Clears a victim that never produced a matching damage event, so a later hit from
            // another source cannot be taken for an arrow hit.
            arrowHitVictim = null;
        }

        public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // Scales from the original value instead of the modified one, so repeated calls do not
            // compound. Example: 70% turns a 2 s reload into 1.4 s, and heavy armour leaves it at
            // 2 s.
            modifiedData.m_attack.m_reloadTime = originalData.m_attack.m_reloadTime * GetReloadSpeedModifier();
        }

        public float GetSneakSpeedBonus()
        {
            // 25 becomes 0.25, applied regardless of armour.
            return BonusSneakSpeed.Value / 100f;
        }

        public float GetStaminaDrainReductionFromSneaking()
        {
            // Returns the share of drain removed, not the multiplier: 60 gives 0.4.
            return 1 - (StaminaDrainModifierFromSneaking.Value / 100f);
        }

        public float GetDrawSpeedFactor()
        {
            // Any single heavy armour piece cancels the bonus completely.
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0)
                return 1f;

            // 25 becomes 1.25; a value of 0 gives 1, meaning no change.
            return BonusDrawSpeedBows.Value / 100f + 1;
        }

        public float GetReloadSpeedModifier()
        {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0)
                return 1f;

            // A multiplier on reload time, so values below 1 mean faster reloads: 70 gives 0.7.
            return ReloadSpeedModifierCrossbows.Value / 100f;
        }

        public float GetBonusDamageFactorArrows()
        {
            // 30 gives 0.3 times the global damage modifier. This uses the overload without the
            // owner, unlike the eitr bonus.
            return BonusDamageArrows.Value / 100f * Helper.GetDamageModifier();
        }

        public float GetSkillBowsExperienceModifier()
        {
            return SkillBowsXpModifier.Value / 100f;
        }

        /// <summary>
        /// A homing projectile that jumps from one struck enemy to the nearest visible enemy not
        /// yet hit. It deals the carried damage, which shrinks on every jump, until the target
        /// count is reached or no target is left.
        /// </summary>
        public class BloodBolt
        {
            /// <summary>
            /// Starts as the arrow's damage and is reduced before each jump's hit, so the reduction
            /// compounds from one jump to the next.
            /// </summary>
            private HitData.DamageTypes damage;
            private Character owner;
            private Character target;

            private GameObject projectile;
            /// <summary>
            /// Includes the arrow's original victim, so the bolt never jumps back to it.
            /// </summary>
            private List<Character> charactersAlreadyHit;

            /// <summary>
            /// The point each search and each new projectile starts from; it moves to each struck
            /// target's centre.
            /// </summary>
            private Vector3 latestTargetPosition;
            /// <summary>
            /// Counts only chained hits. The arrow's own victim is excluded, which matches the
            /// target-count setting.
            /// </summary>
            private int charactersHitCount;

            /// <summary>
            /// True only while a live target is being chased. It separates "chasing a target that
            /// died" from "not chasing yet".
            /// </summary>
            private bool targetAcquired;

            public bool IsDestroyed { get; private set; }

            public BloodBolt(Character owner, Character characterAlreadyHit, HitData.DamageTypes damage)
            {
                this.owner = owner;
                this.damage = damage;
                this.charactersAlreadyHit = new List<Character> { characterAlreadyHit };
                // Reads from the list built just above, which at this point holds only the arrow's
                // victim.
                this.latestTargetPosition = charactersAlreadyHit[0].GetCenterPoint();
            }

            public void Update(float dt)
            {
                // If the chased target dies or is removed mid-flight, the bolt ends at its current
                // position without jumping on.
                if (targetAcquired && (target == null || target.IsDead() || target.GetHealth() <= 0))
                {
                    SpawnHitSpecialEffects();
                    Destroy();
                    return;
                }

                if (charactersHitCount < BloodBoltTargetCount.Value)
                {
                    if (target != null)
                    {
                        // Re-aims at the target's current centre every tick, so a moving target is
                        // tracked.
                        Vector3 movementDirection = (target.GetCenterPoint() - projectile.transform.position).normalized;
                        float previousDistance = Vector3.Distance(target.GetCenterPoint(), projectile.transform.position);

                        // Speed is in units per second: 30 with a dt of 0.02 moves 0.6 units this
                        // tick.
                        projectile.transform.position += movementDirection * BloodBoltSpeed.Value * dt;

                        // A hit is recognised when a step carries the bolt past the target, so the
                        // distance grows. This avoids needing a contact radius at high speed.
                        if (Vector3.Distance(target.GetCenterPoint(), projectile.transform.position) > previousDistance)
                        {
                            // Example with 30% loss: 100 arrow damage gives 70 on the first jump,
                            // then 49 on the second.
                            damage.Modify(1 - BloodBoltDamageLoss.Value / 100f);

                            var data = new HitData
                            {
                                m_damage = damage,
                                m_skill = Skills.SkillType.None,
                                m_hitType = HitData.HitType.PlayerHit,
                                m_point = target.GetCenterPoint(),
                                m_dir = movementDirection
                            };

                            // Credits the owner as the attacker for the damage event.
                            data.SetAttacker(owner);
                            target.Damage(data);

                            // Snaps onto the target so the burst effect appears on the body rather
                            // than at the overshoot point.
                            projectile.transform.position = target.GetCenterPoint();

                            SpawnHitSpecialEffects();
                            // Each jump spawns a fresh projectile, so this one is removed. The
                            // later call to Destroy only marks the bolt as finished.
                            Helper.DestroyGameObject(projectile);

                            latestTargetPosition = target.GetCenterPoint();
                            charactersAlreadyHit.Add(target);

                            charactersHitCount++;

                            // Clearing both fields makes the next tick search for a new target
                            // from the latest position.
                            target = null;
                            targetAcquired = false;
                        }
                    }
                    else
                    {
                        FindAndAssignTarget();

                        if (target != null)
                        {
                            // Spawned from the previous victim's centre, so each jump visibly
                            // starts at the last body hit.
                            projectile = Helper.SpawnGameObject(Resources.FxBloodBolt, latestTargetPosition, Quaternion.identity);
                            SpawnStartSpecialEffects();
                        }
                        else
                        {
                            // No valid enemy is in range, so the chain ends early.
                            Destroy();
                        }
                    }
                }
                else
                {
                    // The target count has been reached.
                    Destroy();
                }
            }

            private void FindAndAssignTarget()
            {
                List<Character> nearbyCharacters = new List<Character>();
                // Searches around the last victim rather than the owner, so the chain can move
                // away from the player by up to one radius per jump.
                Character.GetCharactersInRange(latestTargetPosition, BloodBoltTargetSeekRadius.Value, nearbyCharacters);

                // Sorted nearest first, so the first candidate that passes every check is the
                // closest valid one.
                nearbyCharacters = nearbyCharacters.OrderBy((Character x) => Vector3.Distance(x.GetCenterPoint(), latestTargetPosition)).ToList();

                foreach (Character nearbyCharacter in nearbyCharacters)
                {
                    // Skips characters already struck and anything not hostile to the owner.
                    if (charactersAlreadyHit.Contains(nearbyCharacter) || !Helper.AreCharactersEnemies(owner, nearbyCharacter))
                        continue;

                    // ignore characters on the other side of a wall
                    if (Physics.Raycast(latestTargetPosition, (nearbyCharacter.GetCenterPoint() - latestTargetPosition).normalized, out _,
                            Vector3.Distance(latestTargetPosition, nearbyCharacter.GetCenterPoint()), Cache.LayerMaskEnvironment))
                        continue;

                    // Takes only the first candidate that passes, then stops searching.
                    target = nearbyCharacter;
                    targetAcquired = true;

                    break;
                }
            }

            private void SpawnStartSpecialEffects()
            {
                Helper.PlaySoundEffect(Resources.SfxHarpStrike1, projectile.transform.position);
            }

            private void SpawnHitSpecialEffects()
            {
                // Plays the burst at the projectile's position and passes the spawned effect
                // straight to the helper for removal.
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxBloodExplosion, projectile.transform.position, Quaternion.identity), false, false);
            }

            private void Destroy()
            {
                Helper.DestroyGameObject(projectile);
                // Marks the bolt for removal from the owner's list on a later Update.
                IsDestroyed = true;
            }
        }
    }
}
