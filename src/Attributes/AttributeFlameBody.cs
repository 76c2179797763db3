/*
 * Grants a fire-themed demigod attribute. Other code reads its bonus damage factors and base eitr
 * through the public getters. While the attribute exists the owner tolerates fire, gets a chance
 * each second to gain one energy point and shows occasional flame visuals, and axe, sword or
 * polearm strikes add a fire area hit. The game drives it through the Awake, Update,
 * OnVictimDamage, OnPlayerDeath and OnDestroy overrides, each of which ends with the base call.
 * All tuning lives in static ConfigEntry fields bound by SetupConfigs, so every instance shares
 * them and they must be bound before any other member reads them.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
  public class AttributeFlameBody : DemigodAttribute
  {
    /// <summary>
    /// Shared by all instances; each value is read through .Value when used, so a changed setting
    /// applies on the next read.
    /// </summary>
    private static ConfigEntry<int> AoeDamageFactor;
    private static ConfigEntry<int> AoeDamageRadius;
    private static ConfigEntry<int> BaseEitr;
    private static ConfigEntry<int> BonusDamageArrows;
    private static ConfigEntry<int> BonusDamageMeleeWeapons;
    private static ConfigEntry<int> BonusDamageSpecializedWeapons;
    private static ConfigEntry<int> ChanceToRegenerateEnergy;

    /// <summary>
    /// The most recently spawned flame component, kept so it can be stopped before a new one is
    /// added and on death or destroy.
    /// </summary>
    private FlameEffect fxFlame;
    /// <summary>
    /// Counts down to the next flame roll; the first roll comes after a random 1.5 to 3 seconds.
    /// </summary>
    private float fxUpdateTimer = Random.Range(1.5f, 3f);
    /// <summary>
    /// Counts down to the next once-per-second energy roll.
    /// </summary>
    private float enUpdateTimer = 1f;

    public AttributeFlameBody()
    {
    }

    public AttributeFlameBody(object properties) : base(properties)
    {
    }

    public AttributeFlameBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
    {
    }
    /// <summary>
    /// All values except base eitr and the energy chance are scaled by the global damage modifier,
    /// and the argument order must match the placeholders in the base tooltip text.
    /// </summary>
    public override string GetTooltip() => Helper.SafeFormat(base.GetTooltip(), BonusDamageArrows.Value * Helper.GetDamageModifier(), BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(), BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(), AoeDamageFactor.Value * Helper.GetDamageModifier(), BaseEitr.Value, ChanceToRegenerateEnergy.Value);

    public override void Awake()
    {
      // Set here and cleared in OnDestroy, so fire tolerance lasts as long as the attribute.
      Owner.m_tolerateFire = true;

      base.Awake();
    }

    public override void Update(float dt)
    {
      if (!Owner.IsDead())
      {
        if (Configs.EnablePassiveSpecialEffects.Value)
        {
          fxUpdateTimer -= dt;

          if (fxUpdateTimer <= 0f)
          {
            // Seventy percent of timer expirations spawn a flame while the owner is neither
            // sitting nor crouching. The previous effect is stopped first, so only one tracked
            // flame exists. A present ZNetScene.instance selects the online asset, otherwise the
            // offline one.
            if (!Owner.IsSitting() && !Owner.IsCrouching() && Random.Range(0f, 1f) <= 0.7f)
            {
              fxFlame?.Stop();

              fxFlame = Owner.gameObject.AddComponent<FlameEffect>();
              fxFlame.CreateFlameEffect(ZNetScene.instance != null ? Cache.FxFlameTransparentOnline : Cache.FxFlameTransparentOffline, Random.Range(0.5f, 0.75f));
            }

            // Adding to the timer instead of resetting it keeps any overshoot, so long frames do
            // not stretch the interval.
            fxUpdateTimer += Random.Range(1.5f, 3f);
          }
        }

        enUpdateTimer -= dt;

        if (enUpdateTimer <= 0f)
        {
          // The roll only happens with a ZNetScene present; with the default of 10, one in ten of
          // these once-per-second rolls adds an energy point.
          if (ZNetScene.instance != null && Random.Range(0f, 1f) <= ChanceToRegenerateEnergy.Value / 100f)
          {
            Demigod.DemigodStatusEffect.AddEnergy(1);
          }

          // Adding one second rather than setting the timer to one carries the remainder forward:
          // from 0.2, a 1.3 second frame leaves -0.1, so it rolls again next frame.
          enUpdateTimer++;
        }
      }

      base.Update(dt);
    }

    public override void OnVictimDamage(Character victim, HitData hit)
    {
      // No area damage while wielding Himminafl
      if (Owner.GetCurrentWeapon() != null && Owner.GetCurrentWeapon().m_shared.m_name == "$item_atgeir_himminafl")
      {
        return;
      }

      // A hit with no weapon in hand or no blockable damage never triggers the area hit. The
      // equipped weapon's skill must also equal the hit's own skill, for axes, swords or polearms.
      if (Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0f)
      {
        // axes, swords or polearms -> triggers Fire aoe
        if ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && hit.m_skill == Skills.SkillType.Axes) || ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && hit.m_skill == Skills.SkillType.Swords) || (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms && hit.m_skill == Skills.SkillType.Polearms)))
        {
          // The clone's damage is replaced by fire alone; for example 100 blockable damage with
          // the default factor 35 and a modifier of 1 gives 35 fire, and the clone's skill type is
          // set to None.
          var newHit = hit.Clone();

          newHit.m_damage = new HitData.DamageTypes();
          newHit.m_damage.m_fire = hit.GetTotalBlockableDamage() * AoeDamageFactor.Value / 100f * Helper.GetDamageModifier();
          newHit.m_skill = Skills.SkillType.None;

          Helper.DoAreaDamage(newHit, AoeDamageRadius.Value, true, false, false, false, victim, null);
          Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxStoneHit, hit.m_point, Quaternion.identity));
        }
      }

      base.OnVictimDamage(victim, hit);
    }

    public override void OnPlayerDeath()
    {
      // Stops the tracked flame when the owner dies.
      fxFlame?.Stop();

      base.OnPlayerDeath();
    }

    public override void OnDestroy()
    {
      // Stops the flame and clears the fire tolerance granted in Awake.
      fxFlame?.Stop();
      Owner.m_tolerateFire = false;

      base.OnDestroy();
    }

    public float GetBonusMaxEitr() => BaseEitr.Value;

    /// <summary>
    /// Converts the configured percentage to a factor: the default 10 with a modifier of 1 gives
    /// 0.1.
    /// </summary>
    public float GetBonusDamageFactorArrows() => (BonusDamageArrows.Value / 100f) * Helper.GetDamageModifier();

    public float GetBonusDamageFactorMeleeWeapons() => (BonusDamageMeleeWeapons.Value / 100f) * Helper.GetDamageModifier();

    public float GetBonusDamageFactorSpecializedWeapons() => (BonusDamageSpecializedWeapons.Value / 100f) * Helper.GetDamageModifier();

    /// <summary>
    /// Binds each setting under the given category with its default and allowed range; every hook
    /// and getter above reads these entries, so this must run first.
    /// </summary>
    private static void SetupConfigs(ConfigFile config, string category)
    {
      AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 35, new ConfigDescription("Determines the fraction of the total damage caused with a specialized weapon applied as area of effect (converted to pure fire damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2, new ConfigDescription("Determines the radius of the area of effect damage caused with a specialized weapon.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
      BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 25, new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 10, new ConfigDescription("Additional damage, as a percentage, a bow will cause as fire damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 11.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 5, new ConfigDescription("Additional damage, as a percentage, melee weapons (except for knives and claws) will cause as fire damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageSpecializedWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpecializedWeapons", "%"), 10, new ConfigDescription("Additional damage, as a percentage, axes, swords and polearms will cause as fire damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      ChanceToRegenerateEnergy = config.Bind(category, Configs.GenerateConfigKey("ChanceToRegenerateEnergy", "%/s"), 10, new ConfigDescription("Chance, every second, to regenerate one energy point.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
    }
  }
}
