// Stand-in for the ConfigurationManagerAttributes class (bundled by Jotunn): tags describing how a config entry is shown.
using System;

public partial class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
    public bool? IsAdvanced;
    public bool? ShowRangeAsPercent;
    public bool? Browsable;
    public bool? ReadOnly;
    public int? Order;
    public string Category;
    public string DispName;
    public string Description;
    public object DefaultValue;
    public Action<BepInEx.Configuration.ConfigEntryBase> CustomDrawer;
}
