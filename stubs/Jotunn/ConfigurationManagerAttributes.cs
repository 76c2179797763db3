// Stand-in for Jotunn's ConfigurationManagerAttributes: type skeleton; members are added per caller in src/.

public partial class ConfigurationManagerAttributes { }
