/*
 * Holds the blacksmith attribute's settings: a two-handed block bonus, a crafting station level
 * bonus and a comma-separated list of crafting station tokens to ignore. The token list is parsed
 * at setup and again on every change, and the getters below return the current values.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn;

namespace NorseDemigods.Attributes;

public class AttributeBlacksmith : DemigodAttribute
{
	private static ConfigEntry<int> BonusBlockArmorTwoHanded;

	private static ConfigEntry<int> BonusCraftingStationLevel;

	private static ConfigEntry<string> IgnoredCraftingStationsList;

	/// <summary>
	/// Parsed form of IgnoredCraftingStationsList, filled by reference through Helper.StringToList.
	/// </summary>
	private static List<string> IgnoredCraftingStationsTokens;

	private static void SetupConfigs(ConfigFile config, string category)
	{
		BonusBlockArmorTwoHanded = config.Bind(category, Configs.GenerateConfigKey("BonusBlockArmorTwoHanded", "%"), 50, new ConfigDescription("Determines the increase, as a percentage, to the damage blocked with two-handed weapons.", new AcceptableValueRange<int>(0, 200), new object[] { Configs.IsAdminOnlyAndAdvanced }));
		BonusCraftingStationLevel = config.Bind(category, Configs.GenerateConfigKey("BonusCraftingStationLevel"), 1, new ConfigDescription("Determines the increased value to any crafting station level.", new AcceptableValueRange<int>(0, 10), new object[] { Configs.IsAdminOnlyAndAdvanced }));
		IgnoredCraftingStationsList = config.Bind(category, Configs.GenerateConfigKey("IgnoredCraftingStationsList"), "$piece_cauldron,$bca_cookingpot,$custom_piece_apiary", new ConfigDescription("Names of the tokens separated by commas.", null, new ConfigurationManagerAttributes
		{
			IsAdminOnly = true,
			IsAdvanced = true,
			CustomDrawer = Configs.TextAreaDrawer
		}));
		IgnoredCraftingStationsList.SettingChanged += IgnoredCraftingStationsListSettingChanged;
		// Runs the handler once by hand so the token list is filled before any SettingChanged
		// event fires.
		IgnoredCraftingStationsListSettingChanged(null, null);
	}

	private static void IgnoredCraftingStationsListSettingChanged(object sender, EventArgs e)
	{
		// On failure only an error is logged.
		if (Helper.StringToList(IgnoredCraftingStationsList.Value, ref IgnoredCraftingStationsTokens))
		{
			Logger.LogInfo($"Config entry '{"IgnoredCraftingStationsList"}' for entity '{"AttributeBlacksmith"}' parsed successfully.");
		}
		else
		{
			Logger.LogError($"Could not parse config entry '{"IgnoredCraftingStationsList"}' for entity '{"AttributeBlacksmith"}'.");
		}
	}

	public AttributeBlacksmith()
	{
	}

	public AttributeBlacksmith(object properties)
		: base(properties)
	{
	}

	public AttributeBlacksmith(Player owner, Demigod demigod, object properties)
		: base(owner, demigod, properties)
	{
	}

	public override string GetTooltip()
	{
		// The tooltip text receives the block percentage first and the station level bonus second.
		return Helper.SafeFormat(base.GetTooltip(), BonusBlockArmorTwoHanded.Value, BonusCraftingStationLevel.Value);
	}

	public int GetBonusCraftingStationLevel()
	{
		return BonusCraftingStationLevel.Value;
	}

	public float GetBonusBlockArmor()
	{
		// Converts the percentage to a fraction, so the default 50 gives 0.5.
		return BonusBlockArmorTwoHanded.Value / 100f;
	}

	public List<string> GetIgnoredCraftingStationsTokens()
	{
		return IgnoredCraftingStationsTokens;
	}
}
