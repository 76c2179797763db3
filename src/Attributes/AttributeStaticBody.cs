/*
 * Grants a lightning-themed demigod attribute. Other code reads its bonus damage factors, base
 * eitr and heavy-armor multiplier through public getters. While active it gives a chance each
 * second to gain one energy point and shows occasional lightning visuals, and axe or club strikes
 * add a lightning area hit. Lightning is also reflected at non-player attackers, with a chance to
 * stagger them. A single one-second timer in Update drives both the energy roll and the visual
 * roll. Reflected damage scales with the owner's demigod skill level, and the tooltips are built
 * from the same static ConfigEntry fields that SetupConfigs binds for all instances.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
  public class AttributeStaticBody : DemigodAttribute
  {
    /// <summary>
    /// Shared by all instances and read through .Value when used, so changed settings apply on the
    /// next read.
    /// </summary>
    private static ConfigEntry<int> AoeDamageFactor;
    private static ConfigEntry<int> AoeDamageRadius;
    private static ConfigEntry<int> BaseEitr;
    private static ConfigEntry<int> BonusArmorOnHeavyArmor;
    private static ConfigEntry<int> BonusDamageArrows;
    private static ConfigEntry<int> BonusDamageAxes;
    private static ConfigEntry<int> BonusDamageClubsH1;
    private static ConfigEntry<int> BonusDamageClubsH2;
    private static ConfigEntry<int> BonusDamageHimminafl;
    private static ConfigEntry<int> BonusDamageMeleeWeapons;
    private static ConfigEntry<int> ChanceToRegenerateEnergy;
    /// <summary>
    /// The only float setting; it is multiplied by the demigod skill level to get the reflected
    /// damage.
    /// </summary>
    private static ConfigEntry<float> DamageReflectedPerLevel;
    private static ConfigEntry<int> ReflectionStaggerChance;
    private static ConfigEntry<int> SkillHimminaflXpModifier;

    /// <summary>
    /// The most recent lightning component, stopped before a new one is added and on death or
    /// destroy.
    /// </summary>
    private LightningEffect fxLightning;
    /// <summary>
    /// Counts down to the next once-per-second roll for both energy and visuals.
    /// </summary>
    private float updateTimer = 1f;

    public AttributeStaticBody()
    {
    }

    public AttributeStaticBody(object properties) : base(properties)
    {
    }

    public AttributeStaticBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
    {
    }

    public override string GetTooltip()
    {
      // Texts from localization version 130 onward take the base eitr value between the area
      // damage factor and the armor bonus. Older texts omit it, so every later argument shifts by
      // one. Damage reflected per level uses the owner-specific damage modifier and is formatted
      // to two decimals.
      if (NorseDemigods.LocalizationVersion >= 130)
      {
        return Helper.SafeFormat(base.GetTooltip(), (DamageReflectedPerLevel.Value * Helper.GetDamageModifier(Owner)).ToString("0.00"), ReflectionStaggerChance.Value, BonusDamageArrows.Value * Helper.GetDamageModifier(), BonusDamageAxes.Value * Helper.GetDamageModifier(), BonusDamageClubsH1.Value * Helper.GetDamageModifier(), BonusDamageClubsH2.Value * Helper.GetDamageModifier(), BonusDamageHimminafl.Value * Helper.GetDamageModifier(), BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(), AoeDamageFactor.Value * Helper.GetDamageModifier(), BaseEitr.Value, BonusArmorOnHeavyArmor.Value, ChanceToRegenerateEnergy.Value);
      }

      return Helper.SafeFormat(base.GetTooltip(), (DamageReflectedPerLevel.Value * Helper.GetDamageModifier(Owner)).ToString("0.00"), ReflectionStaggerChance.Value, BonusDamageArrows.Value * Helper.GetDamageModifier(), BonusDamageAxes.Value * Helper.GetDamageModifier(), BonusDamageClubsH1.Value * Helper.GetDamageModifier(), BonusDamageClubsH2.Value * Helper.GetDamageModifier(), BonusDamageHimminafl.Value * Helper.GetDamageModifier(), BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(), AoeDamageFactor.Value * Helper.GetDamageModifier(), BonusArmorOnHeavyArmor.Value, ChanceToRegenerateEnergy.Value);
    }

    public override string GetStatusTooltip()
    {
      var armorFactor = GetArmorFactor();

      // The armor factor minus one is formatted as a percentage, so 1.1 shows as 10%. The second
      // value is a translated note while fewer than two heavy armor pieces are worn, and empty
      // otherwise.
      return Helper.SafeFormat(base.GetStatusTooltip(), (armorFactor - 1f).ToString("0%"), Helper.PlayerWearingHeavyArmorCount(Owner) < 2 ? NorseDemigods.Localization.TryTranslate("$attribute_not_wearing_heavy_armor") : string.Empty);
    }

    public override void Update(float dt)
    {
      if (!Owner.IsDead())
      {
        updateTimer -= dt;

        if (updateTimer <= 0f)
        {
          // Energy is only rolled with a ZNetScene present; with the default of 10, one roll in
          // ten adds an energy point.
          if (ZNetScene.instance != null && Random.Range(0f, 1f) <= ChanceToRegenerateEnergy.Value / 100f)
          {
            Demigod.DemigodStatusEffect.AddEnergy(1);
          }

          if (Configs.EnablePassiveSpecialEffects.Value)
          {
            // Forty percent of timer expirations spawn lightning while the owner is neither
            // sitting nor crouching. The previous effect is stopped first, and a present
            // ZNetScene.instance selects the online asset.
            if (!Owner.IsSitting() && !Owner.IsCrouching() && Random.Range(0f, 1f) <= 0.4f)
            {
              fxLightning?.Stop();

              fxLightning = Owner.gameObject.AddComponent<LightningEffect>();
              fxLightning.CreateLightningEffects(ZNetScene.instance != null ? Cache.FxLightningWithoutSoundOnline : Cache.FxLightningWithoutSoundOffline, 1, Random.Range(0.25f, 0.5f));
            }
          }

          // Adding one second keeps any overshoot, so a long frame does not delay the following
          // roll.
          updateTimer++;
        }
      }

      base.Update(dt);
    }

    public override void OnVictimDamage(Character victim, HitData hit)
    {
      // A held weapon and blockable damage are required, and the weapon's skill type must be axes
      // or clubs and equal the hit's own skill.
      if (Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0f)
      {
        // axes or clubs -> triggers aoe
        if ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && hit.m_skill == Skills.SkillType.Axes) || ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Clubs && hit.m_skill == Skills.SkillType.Clubs)))
        {
          // The clone carries only lightning: 100 blockable damage with the default factor 35 and
          // a modifier of 1 becomes 35 lightning, and its skill type is set to None.
          var newHit = hit.Clone();

          newHit.m_damage = new HitData.DamageTypes();
          newHit.m_damage.m_lightning = hit.GetTotalBlockableDamage() * AoeDamageFactor.Value / 100f * Helper.GetDamageModifier();
          newHit.m_skill = Skills.SkillType.None;

          Helper.DoAreaDamage(newHit, AoeDamageRadius.Value, true, false, false, false, victim, null);
          // A lightning hit effect is spawned at the original impact point and handed to
          // DestroyFx.
          Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxLightningHit, hit.m_point, Quaternion.identity));
        }
      }

      base.OnVictimDamage(victim, hit);
    }

    public override void OnTakingDamage(HitData hit)
    {
      // Reflects lightning damage on non-player attackers, with a chance to stagger them
      if (hit.GetAttacker() != null && !(hit.GetAttacker() is Player))
      {
        // A fresh HitData carrying only lightning. With the default 0.25 per level, skill level 40
        // and a modifier of 1, it deals 10. It is placed at the attacker's center and credited to
        // the owner.
        var reflectionHit = new HitData();

        reflectionHit.m_damage.m_lightning = GetReflectedDamage();
        reflectionHit.m_point = hit.GetAttacker().GetCenterPoint();
        reflectionHit.SetAttacker(Owner);

        hit.GetAttacker().Damage(reflectionHit);

        // The chance is a percentage, so the default 20 staggers on one roll in five; the stagger
        // direction is the reverse of the incoming hit's direction.
        if (Random.Range(0f, 1f) <= ReflectionStaggerChance.Value / 100f)
        {
          hit.GetAttacker().Stagger(hit.m_dir * -1f);
        }
      }

      base.OnTakingDamage(hit);
    }

    public override void OnPlayerDeath()
    {
      // Stops the tracked lightning when the owner dies.
      fxLightning?.Stop();

      base.OnPlayerDeath();
    }

    public override void OnDestroy()
    {
      // Stops the tracked lightning when the attribute is removed.
      fxLightning?.Stop();

      base.OnDestroy();
    }

    public float GetBonusMaxEitr() => BaseEitr.Value;

    /// <summary>
    /// Returns 1 plus the bonus percentage when two or more heavy armor pieces are worn, so the
    /// default 10 gives 1.1, and returns 1 otherwise.
    /// </summary>
    public float GetArmorFactor()
    {
      float factor = 1f;

      if (Helper.PlayerWearingHeavyArmorCount(Owner) >= 2)
      {
        factor += BonusArmorOnHeavyArmor.Value / 100f;
      }

      return factor;
    }

    /// <summary>
    /// Reflected damage grows linearly with skill level, so level 0 reflects nothing.
    /// </summary>
    public float GetReflectedDamage(float skillLevel) => DamageReflectedPerLevel.Value * skillLevel * Helper.GetDamageModifier(Owner);

    /// <summary>
    /// Reads the owner's demigod skill level through the plugin instance.
    /// </summary>
    public float GetReflectedDamage() => GetReflectedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));

    /// <summary>
    /// Converts the configured percentage to a factor: the default 10 with a modifier of 1 gives
    /// 0.1.
    /// </summary>
    public float GetBonusDamageFactorArrows() => (BonusDamageArrows.Value / 100f) * Helper.GetDamageModifier();

    public float GetBonusDamageFactorMeleeWeapons() => (BonusDamageMeleeWeapons.Value / 100f) * Helper.GetDamageModifier();

    public float GetBonusDamageFactorAxes() => (BonusDamageAxes.Value / 100f) * Helper.GetDamageModifier();

    public float GetBonusDamageFactorClubsOneHanded() => (BonusDamageClubsH1.Value / 100f) * Helper.GetDamageModifier();

    /// <summary>
    /// The default 20 with a modifier of 1 gives 0.2.
    /// </summary>
    public float GetBonusDamageFactorClubsTwoHanded() => (BonusDamageClubsH2.Value / 100f) * Helper.GetDamageModifier();

    public float GetBonusDamageFactorHimminafl() => (BonusDamageHimminafl.Value / 100f) * Helper.GetDamageModifier();

    /// <summary>
    /// Returns the configured percentage as an experience multiplier, 3 with the default 300, while
    /// the given player holds Himminafl and the owner's polearm skill is below 50. Otherwise it
    /// returns 1, which leaves experience unchanged.
    /// </summary>
    public float GetSkillHimminaflExperienceModifier(Player player)
    {
      var item = player.GetCurrentWeapon();

      if (item != null && item.m_shared.m_name == "$item_atgeir_himminafl" && Owner.GetSkillLevel(Skills.SkillType.Polearms) < 50f)
      {
        return SkillHimminaflXpModifier.Value / 100f;
      }

      return 1f;
    }

    /// <summary>
    /// Binds each setting under the given category with its default and allowed range; every hook,
    /// getter and tooltip above reads these entries, so this must run first.
    /// </summary>
    private static void SetupConfigs(ConfigFile config, string category)
    {
      AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 35, new ConfigDescription("Determines the fraction of the total damage caused with a specialized weapon applied as area of effect (converted to pure lightning damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2, new ConfigDescription("Determines the radius of the area of effect damage caused with a specialized weapon.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
      BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 50, new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusArmorOnHeavyArmor = config.Bind(category, Configs.GenerateConfigKey("BonusArmorOnHeavyArmor", "%"), 10, new ConfigDescription("Determines how much additional armor, as a percentage, is given to the player when wearing full heavy armor. A value of '10%' would mean a total of 110 armor for a total base armor of 100.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 10, new ConfigDescription("Additional damage, as a percentage, a bow will cause as lightning damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 11.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageAxes = config.Bind(category, Configs.GenerateConfigKey("BonusDamageAxes", "%"), 10, new ConfigDescription("Additional damage, as a percentage, axes will cause as lightning damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageClubsH1 = config.Bind(category, Configs.GenerateConfigKey("BonusDamageClubsH1", "%"), 15, new ConfigDescription("Additional damage, as a percentage, one-handed clubs will cause as lightning damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageClubsH2 = config.Bind(category, Configs.GenerateConfigKey("BonusDamageClubsH2", "%"), 20, new ConfigDescription("Additional damage, as a percentage, two-handed clubs will cause as lightning damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageHimminafl = config.Bind(category, Configs.GenerateConfigKey("BonusDamageHimminafl", "%"), 20, new ConfigDescription("Additional damage, as a percentage, Himminafl will cause as lightning damage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 5, new ConfigDescription("Additional damage, as a percentage, melee weapons (except for knives and claws) will cause as lightning damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
      ChanceToRegenerateEnergy = config.Bind(category, Configs.GenerateConfigKey("ChanceToRegenerateEnergy", "%/s"), 10, new ConfigDescription("Chance, every second, to regenerate one energy point.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
      DamageReflectedPerLevel = config.Bind(category, Configs.GenerateConfigKey("DamageReflectedPerLevel"), 0.25f, new ConfigDescription("Lightning damage per demigod skill level, reflected on an enemy every time it hits the player.", new AcceptableValueRange<float>(0f, 10), Configs.IsAdminOnlyAndAdvanced));
      ReflectionStaggerChance = config.Bind(category, Configs.GenerateConfigKey("ReflectionStaggerChance", "%"), 20, new ConfigDescription("Chance to stagger an enemy every time it hits the player.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
      SkillHimminaflXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillHimminaflXpModifier", "%"), 300, new ConfigDescription("Multiplies the experience gained in the polearms skill by the given amount when using Himminafl (applicable up to level 50 only).", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));
    }
  }
}
