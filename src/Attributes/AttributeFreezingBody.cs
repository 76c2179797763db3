/*
 * Provides a passive frost attribute. While the owner is alive it keeps a snow aura effect
 * attached, and it removes that effect on death or destruction. It also exposes config-driven
 * bonuses through getters: flat max eitr, skill-scaled armor that applies only without heavy
 * armor, and damage factors for bows and frost staffs.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes;

public class AttributeFreezingBody : DemigodAttribute
{
    private static ConfigEntry<int> BaseEitr;
    private static ConfigEntry<float> BonusArmorPerLevel;
    private static ConfigEntry<int> BonusFrostDamageArrows;
    private static ConfigEntry<int> BonusFrostDamageShards;

    /// <summary>
    /// The snow aura effect instance; it is null or destroyed while the player is dead.
    /// </summary>
    private GameObject fxAura;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 25,
            new ConfigDescription(
                "Determines the amount of base max eitr granted to the player, regardless of any " +
                "consumed food or other factors. Stacks with other effects such as food.",
                new AcceptableValueRange<int>(10, 50), Configs.IsAdminOnly));

        BonusArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusArmorPerLevel"), 0.25f,
            new ConfigDescription(
                "Determines how much additional armor is given to the player per demigod's skill level when " +
                "not wearing any heavy armor. A value of '0.25' would mean a total of 25 additional armor at " +
                "the maximum level.",
                new AcceptableValueRange<float>(0.10f, 1.00f), Configs.IsAdminOnly));

        BonusFrostDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusFrostDamageArrows", unit: "%"),
            10,
            new ConfigDescription(
                "Additional damage, in percentage, a bow will cause as frost damage (based on the total bow's or " +
                "crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow " +
                "with a total of 10 damage would result in a final damage of 11.",
                new AcceptableValueRange<int>(5, 20), Configs.IsAdminOnly));

        BonusFrostDamageShards = config.Bind(category,
            Configs.GenerateConfigKey("BonusFrostDamageShards", unit: "%"), 70,
            new ConfigDescription(
                "Additional damage, in percentage, any staff with at least 75% of the total damage as frost " +
                "(e.g. staff of frost) will cause.",
                new AcceptableValueRange<int>(30, 150), Configs.IsAdminOnly));
    }

    public AttributeFreezingBody()
    {
    }

    public AttributeFreezingBody(object properties) : base(properties)
    {
    }

    public AttributeFreezingBody(Player owner, Demigod demigod, object properties) : base(owner, demigod,
        properties)
    {
    }

    public override string GetTooltip()
    {
        return string.Format(base.GetTooltip(),
            BonusArmorPerLevel.Value.ToString("0.00"),
            BonusFrostDamageArrows.Value,
            BonusFrostDamageShards.Value,
            BaseEitr.Value);
    }

    public override string GetStatusTooltip()
    {
        // The second argument is a localized heavy-armor notice when any heavy piece is worn, and
        // otherwise an empty string.
        return string.Format(base.GetStatusTooltip(),
            GetArmor(),
            Helper.PlayerWearingHeavyArmorCount(Owner) > 0
                ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor")
                : string.Empty);
    }

    public override void Update(float dt)
    {
        // The effect is recreated whenever it is missing and the player is alive, so after
        // OnPlayerDeath destroys it, it comes back on the first update after respawn.
        if (!Owner.IsDead() && !fxAura)
        {
            fxAura = Object.Instantiate(Resources.FxSnowAura, Owner.transform.position, Quaternion.identity);
            fxAura.transform.SetParent(Owner.transform);
            fxAura.transform.localScale *= 0.3f;
        }

        base.Update(dt);
    }

    public override void OnPlayerDeath()
    {
        Helper.DestroyFx(fxAura, true);

        base.OnPlayerDeath();
    }

    public override void OnDestroy()
    {
        Helper.DestroyFx(fxAura, true);

        base.OnDestroy();
    }

    public float GetBonusMaxEitr() => BaseEitr.Value;

    /// <summary>
    /// The skill is floored first and then the product. For example, at 0.25 per level a skill of
    /// 37.8 gives floor(0.25 × 37) = floor(9.25) = 9.
    /// </summary>
    public float GetArmor(float skillLevel) => Mathf.Floor(BonusArmorPerLevel.Value * Mathf.Floor(skillLevel));

    /// <summary>
    /// Wearing even one heavy armor piece removes the whole bonus.
    /// </summary>
    public float GetArmor() => Helper.PlayerWearingHeavyArmorCount(Owner) == 0
        ? GetArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod))
        : 0f;

    /// <summary>
    /// Converts the percentage to a fraction, for example 10 becomes 0.1, so 10 base damage gains
    /// 1.
    /// </summary>
    public float GetBonusDamageFactorArrows() => BonusFrostDamageArrows.Value / 100f;

    public float GetBonusDamageFactorShards() => BonusFrostDamageShards.Value / 100f;
}
