/*
 * Casts a melee area attack that hits each enemy character and each eligible destructible inside a
 * box in front of the owner, then plays the slash animation, effects and sounds. Static config
 * entries bound by SetupConfigs supply cooldown, energy cost and damage scaling. The player
 * constructor reads cooldown and cost from them, so SetupConfigs must run before it. Damage comes
 * from demigod skill level times the owner's damage modifier. Spirit damage is added when
 * abilities are infused.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityBloodSlash : DemigodAbility
    {
        /// <summary>
        /// Execute plays this trigger, and ModifyWeaponSharedData gives it to the weapon's
        /// secondary attack.
        /// </summary>
        private const string AttackAnimTrigger = "dual_knives2";
        private const float SpawnHeightOffset = 0.75f;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<int> InfusedSpiritDamage;

        /// <summary>
        /// Binds each setting to the given category; the acceptable ranges bound the values, for
        /// example a cooldown between 0 and 600 seconds.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(AbilityCooldown), unit: "seconds"),
                defaultValue: 3,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(AbilityEnergyCost)),
                defaultValue: 1,
                new ConfigDescription(
                    "Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(BaseDamage)),
                defaultValue: 5f,
                new ConfigDescription(
                    "Slash damage at demigod skill level zero.",
                    new AcceptableValueRange<float>(0, 500f), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(DamagePerLevel)),
                defaultValue: 0.7f,
                new ConfigDescription(
                    "Additional slash damage per demigod skill level.",
                    new AcceptableValueRange<float>(0, 10f), Configs.IsAdminOnlyAndAdvanced));

            InfusedSpiritDamage = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(InfusedSpiritDamage), unit: "%"),
                defaultValue: 20,
                new ConfigDescription(
                    "Additional spirit damage as a percentage. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Full size of the hit box, 6 wide, 4 high and 9 deep; Execute halves it to get the half
        /// extents OverlapBox expects.
        /// </summary>
        private Vector3 cubeExtents = new Vector3(6, 4, 9);

        /// <summary>
        /// Reads no config values, so Icon, Cooldown and EnergyCost keep whatever the base
        /// constructor sets.
        /// </summary>
        public AbilityBloodSlash(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {

        }

        public AbilityBloodSlash(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilitySharpSlash;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        /// <summary>
        /// Fills the base tooltip's two placeholders with base damage and per-level damage, both
        /// scaled by the owner's damage modifier.
        /// </summary>
        public override string GetTooltip()
        {
            return
                Helper.SafeFormat(base.GetTooltip(),
                    BaseDamage.Value * Helper.GetDamageModifier(Owner),
                    DamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            // Shown as a percentage, e.g. the default 20 gives 0.2 × modifier × 100 = 20 when the
            // modifier is 1.
            return Helper.SafeFormat(base.GetInfusedTooltip(), GetInfusedSpiritDamageFactor() * 100f);
        }

        public override string GetStatusTooltip()
        {
            // Shows current damage rounded to a whole number; when infused it includes spirit
            // damage, e.g. slash 12 with factor 0.2 gives 14.4, shown as 14.
            return Helper.SafeFormat(base.GetStatusTooltip(), (Helper.AreAbilitiesInfused(Owner) ? GetDamage() * (1 + GetInfusedSpiritDamageFactor()) : GetDamage()).ToString("0"));
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // A busy or sitting owner cannot cast, and then no message is shown whatever
            // showMessage says.
            if (Helper.IsPlayerBusy(Owner) || Owner.IsSitting())
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            Owner.FaceLookDirection();

            // One HitData serves every target; point and direction are overwritten for each one.
            var hitData = new HitData()
            {
                m_pushForce = 50,
                m_backstabBonus = 4,
                m_skill = Skills.SkillType.None,
                m_damage = new HitData.DamageTypes()
                {
                    m_slash = GetDamage()
                }
            };

            // Infused spirit damage is added on top of the full slash damage, not taken out of it.
            if (Helper.AreAbilitiesInfused(Owner))
            {
                hitData.m_damage.m_spirit = GetDamage() * GetInfusedSpiritDamageFactor();
            }

            hitData.SetAttacker(Owner);

            var damagedGameObjects = new HashSet<GameObject>();
            // Centres the box half its depth ahead of and half its height above the owner, so it
            // spans from the owner's feet 9 units forward, 4 up and 3 to each side, turned with
            // the owner.
            var hitColliders = Physics.OverlapBox(Owner.transform.position + ((Owner.transform.forward * (cubeExtents.z * 0.5f)) + (new Vector3(0, cubeExtents.y * 0.5f, 0))), cubeExtents * 0.5f, Owner.transform.rotation, Cache.LayerMaskEverything);

            foreach (var collider in hitColliders)
            {
                var hitObject = Projectile.FindHitObject(collider);
                // One object can own several colliders, so the set lets each object take at most
                // one hit.
                if (hitObject == null || damagedGameObjects.Contains(hitObject)) continue;

                var character = hitObject.GetComponent<Character>();
                if (character != null)
                {
                    if (Helper.AreCharactersEnemies(Owner, character))
                    {
                        hitData.m_point = character.GetCenterPoint();
                        hitData.m_dir = (hitData.m_point - Owner.GetCenterPoint()).normalized;
                        character.Damage(hitData);
                    }

                    // Non-enemy characters are recorded too, so their other colliders are skipped
                    // as well.
                    damagedGameObjects.Add(hitObject);
                }
                else
                {
                    var destructible = hitObject.GetComponent<IDestructible>();
                    // Pickables and ships are left alone even though they expose IDestructible.
                    if (destructible != null && !hitObject.TryGetComponent<Pickable>(out _) && !hitObject.TryGetComponent<Ship>(out _)) // also exclude pickable, ship component as boats are destructible
                    {
                        hitData.m_point = hitObject.transform.position;
                        hitData.m_dir = (hitData.m_point - Owner.GetCenterPoint()).normalized;
                        hitData.m_hitCollider = collider;
                        destructible.Damage(hitData);
                        damagedGameObjects.Add(hitObject);
                    }
                }
            }

            Helper.TriggerAnim(Owner, AttackAnimTrigger, 1f);
            // Two copies of the slash effect share the owner's yaw, the second rolled 180 degrees,
            // and both are passed to DestroyFx.
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxBloodSlash, Owner.transform.position + Vector3.up * SpawnHeightOffset, Quaternion.Euler(0, Owner.transform.rotation.eulerAngles.y, 0)));
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxBloodSlash, Owner.transform.position + Vector3.up * SpawnHeightOffset, Quaternion.Euler(0, Owner.transform.rotation.eulerAngles.y, 180)));
            Helper.PlaySoundEffect(Resources.SfxSlash, Owner.transform.position);
            Helper.SpawnGameObject("sfx_claw_swing", Owner.transform.position, Quaternion.identity);

            base.Execute();
        }

        /// <summary>
        /// Gives the weapon's secondary attack this ability's animation at half damage and no
        /// stamina cost; originalData is not read.
        /// </summary>
        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            modifiedData.m_secondaryAttack.m_attackAnimation = AttackAnimTrigger;
            modifiedData.m_secondaryAttack.m_damageMultiplier = 0.5f;
            modifiedData.m_secondaryAttack.m_attackStamina = 0f;
        }

        /// <summary>
        /// Damage grows linearly with skill, e.g. skill 10 with defaults gives (5 + 0.7 × 10) ×
        /// modifier = 12 × modifier.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetInfusedSpiritDamageFactor()
        {
            // Converts the percentage to a fraction, e.g. 20 becomes 0.2, then scales it by
            // GetDamageModifier called without the owner.
            return (InfusedSpiritDamage.Value / 100f) * Helper.GetDamageModifier();
        }
    }
}
