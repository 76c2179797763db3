/*
 * Trades minions or health for demigod energy. On Execute, if the player has AbilityMinions
 * skeletons or a ghost, all of them are consumed at once for energy and healing (plus area damage
 * around each skeleton when infused), and the ability then stops at once. Otherwise it stays
 * active as a buff, and each buff tick converts a fixed amount of health into one energy point,
 * and also into eitr when infused. Update ends the buff when another conversion would push health
 * below the configured floor, or when energy reaches its maximum.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
   public class AbilitySacrifice : DemigodAbility
   {
      private static ConfigEntry<int> AbilityCooldown;
      private static ConfigEntry<int> EnergyPointsPerMinion;
      private static ConfigEntry<int> HealthPointsPerMinion;
      private static ConfigEntry<int> HealthPointsPerEnergyPoint;
      private static ConfigEntry<int> MinHealthBeforeAbilityStops;

      //infused
      private static ConfigEntry<int> InfusedEitrRegenerationPerTick;
      private static ConfigEntry<int> InfusedAoeDamageRadius;
      /// <summary>
      /// Applied separately to both blunt and poison, and multiplied by the demigod skill level and
      /// the damage modifier.
      /// </summary>
      private static ConfigEntry<float> InfusedDamagePerLevel;

      public AbilitySacrifice(DemigodAbility.AbilityParametersStruct abilityInfo) : base(abilityInfo)
      {
      }

      public AbilitySacrifice(Player player, Demigod demigod, DemigodAbility.AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
      {
         Icon = Resources.IconAbilitySacrifice;
         // The cooldown is copied from config at construction.
         Cooldown = AbilityCooldown.Value;
         IsBuff = true;
         CanBeStopped = true;
      }

      private static void SetupConfigs(ConfigFile config, string category)
      {
         AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 10, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.SetOrder(0, isAdminOnly: true, isAdvanced: true)));
         EnergyPointsPerMinion = config.Bind(category, Configs.GenerateConfigKey("EnergyPointsPerMinion"), 1, new ConfigDescription("Determines the number of energy points restored per sacrificed minion.", new AcceptableValueRange<int>(1, 5), Configs.SetOrder(-1, isAdminOnly: true, isAdvanced: true)));
         HealthPointsPerMinion = config.Bind(category, Configs.GenerateConfigKey("HealthPointsPerMinion"), 50, new ConfigDescription("Determines the number of health points restored per sacrificed minion.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-2, isAdminOnly: true, isAdvanced: true)));
         HealthPointsPerEnergyPoint = config.Bind(category, Configs.GenerateConfigKey("HealthPointsPerEnergyPoint"), 15, new ConfigDescription("Number of health points required to convert into one energy point.", new AcceptableValueRange<int>(1, 500), Configs.SetOrder(-3, isAdminOnly: true, isAdvanced: true)));
         MinHealthBeforeAbilityStops = config.Bind(category, Configs.GenerateConfigKey("MinHealthBeforeAbilityStops"), 25, new ConfigDescription("Minimum number of health points required for the ability to stay active, so that it does not kill the player.", new AcceptableValueRange<int>(1, 500), Configs.SetOrder(-4, isAdminOnly: true, isAdvanced: true)));
         InfusedEitrRegenerationPerTick = config.Bind(category, Configs.GenerateConfigKey("InfusedEitrRegenerationPerTick"), 30, new ConfigDescription("Amount of eitr regenerated per tick (every time health is converted into one energy point). Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-5, isAdminOnly: true, isAdvanced: true)));
         InfusedAoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("InfusedAoeDamageRadius"), 5, new ConfigDescription("Determines the radius within which nearby enemies will be struck with the area of effect damage. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10), Configs.SetOrder(-6, isAdminOnly: true, isAdvanced: true)));
         InfusedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("InfusedDamagePerLevel"), 2f, new ConfigDescription("Damage, per type (blunt, poison), per exploded skeleton, per demigod skill level. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0, 10), Configs.SetOrder(-7, isAdminOnly: true, isAdvanced: true)));
      }

      public override string GetTooltip()
      {
         // Healing is shown with the same healing modifier that Execute applies.
         return Helper.SafeFormat(base.GetTooltip(), EnergyPointsPerMinion.Value, HealthPointsPerMinion.Value * Helper.GetHealingModifier(Owner), HealthPointsPerEnergyPoint.Value);
      }

      public override string GetInfusedTooltip()
      {
         // Multiplied by 2 because each explosion deals the same amount as both blunt and poison.
         // The default 2 with a modifier of 1 shows 4 per skill level.
         return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedDamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2, InfusedEitrRegenerationPerTick.Value);
      }

      public override void Update(float dt)
      {
         // Checked every frame before base.Update, so the buff ends before a tick can take health
         // below the floor or add energy past the maximum.
         if (IsHealthTooLow() || IsEnergyFull())
            Stop();

         base.Update(dt);
      }

      public override bool CanExecute(bool showMessage = true)
      {
         // Low health blocks use only when there is nothing to sacrifice (no AbilityMinions, or no
         // skeletons and no ghost), because the minion path costs no health.
         if(IsHealthTooLow() && (!Helper.TryGetDemigodAbility(Owner, out AbilityMinions abilityMinions) || (abilityMinions.SkeletonCharacters.Count == 0 && abilityMinions.ghostCharacter == null)))
         {
            if (showMessage)
               Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_sacrifice_low_health"));
            return false;
         }

         return base.CanExecute(showMessage);
      }

      public override void Execute()
      {
         bool stop = false;

         // Minion path: everything is consumed in one execution, and no health-draining buff
         // follows.
         if (Helper.TryGetDemigodAbility(Owner, out AbilityMinions abilityMinions) && (abilityMinions.SkeletonCharacters.Count > 0 || abilityMinions.ghostCharacter != null))
         {
            // The ghost counts as one minion. Example: 3 skeletons and a ghost give 4, so the
            // defaults add 4 energy and heal 200 before the healing modifier.
            int skeletonCount = abilityMinions.SkeletonCharacters.Count + (abilityMinions.ghostCharacter != null ? 1 : 0);
            Demigod.DemigodStatusEffect.AddEnergy(skeletonCount * EnergyPointsPerMinion.Value);
            Owner.Heal(skeletonCount * HealthPointsPerMinion.Value * Helper.GetHealingModifier(Owner), true);

            if (Helper.AreAbilitiesInfused(Owner))
            {
               // One HitData is shared by all explosions; only m_point changes per skeleton.
               // Damage uses the current skill level.
               HitData hitData = new HitData
               {
                  m_damage = new HitData.DamageTypes
                  {
                     m_blunt = GetInfusedDamage(),
                     m_poison = GetInfusedDamage()
                  }
               };
               hitData.SetAttacker(Owner);

               // Only skeletons explode; the ghost gives energy and health but causes no area
               // damage.
               for (int i = 0; i < abilityMinions.SkeletonCharacters.Count; i++)
               {
                  Character skeleton = abilityMinions.SkeletonCharacters[i];
                  hitData.m_point = skeleton.GetCenterPoint();
                  Helper.DoAreaDamage(hitData, InfusedAoeDamageRadius.Value);
                  Helper.SpawnGameObject("vfx_blob_death", skeleton.transform.position, Quaternion.identity).transform.localScale *= 5;
                  Helper.SpawnGameObject("sfx_blob_hit", skeleton.GetCenterPoint(), Quaternion.identity);
               }
            }

            // Minions are destroyed only after the loop, which still reads their positions.
            abilityMinions.DestroyMinions();
            stop = true;
         }
         else if(!IsEnergyFull())
         {
            // Health-drain path: the shadow aura is added only when energy is not already full, as
            // a new component on each execution.
            Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxShadowAura, Random.Range(0.5f, 0.75f));
         }
         // These effects, the camera shake and the noise happen on both paths.
         Helper.SpawnGameObject("fx_DvergerMage_Support_hit", Owner.GetCenterPoint(), Quaternion.identity);
         Helper.SpawnGameObject("sfx_dverger_heal_finish", Owner.GetCenterPoint(), Quaternion.identity);
         GameCamera.instance.AddShake(Owner.transform.position, 25, 1.25f, false);
         Owner.AddNoise(30);

         base.Execute();
         // Stop runs after base.Execute, so a sacrifice of minions still goes through the base
         // execution and then ends instead of staying active as a draining buff.
         if(stop)
            Stop();
      }

      public override void OnBuffTick()
      {
         // Health is lowered through SetHealth rather than as damage. With the defaults (15 per
         // point, floor 25), a player at 100 goes to 85, 70, 55, 40 and 25, gaining 5 energy
         // before the check fails.
         if(!IsHealthTooLow() && !IsEnergyFull())
         {
            Owner.SetHealth(Owner.GetHealth() - HealthPointsPerEnergyPoint.Value);
            Demigod.DemigodStatusEffect.AddEnergy(1);

            // Eitr is added only when below maximum and only when abilities are infused.
            if(Owner.GetEitr() < Owner.GetMaxEitr() && Helper.AreAbilitiesInfused(Owner))
               Owner.AddEitr(InfusedEitrRegenerationPerTick.Value);
         }

         base.OnBuffTick();
      }

      private bool IsHealthTooLow()
      {
         // True when one more conversion would leave less than the floor: with the defaults, any
         // health below 40.
         return (Owner.GetHealth() - HealthPointsPerEnergyPoint.Value) < MinHealthBeforeAbilityStops.Value;
      }

      private bool IsEnergyFull()
      {
         return Demigod.DemigodStatusEffect.Energy >= SE_Demigod.GetMaxEnergy(Owner);
      }

      public float GetInfusedDamage(float skillLevel)
      {
         // Example: 2 per level at skill 50 with a modifier of 1 gives 100 per damage type.
         return InfusedDamagePerLevel.Value * skillLevel * Helper.GetDamageModifier(Owner);
      }

      public float GetInfusedDamage()
      {
         return GetInfusedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
      }
   }
}
