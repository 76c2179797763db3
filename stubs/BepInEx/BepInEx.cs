// Stand-in for BepInEx (plug-in loader): type skeleton; members are added per caller in src/.

namespace BepInEx
{
    public partial class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
    public partial class BepInPlugin : System.Attribute { }
    public partial class BepInDependency : System.Attribute { }
    public static partial class Paths { }
    public partial class PluginInfo { }
}
