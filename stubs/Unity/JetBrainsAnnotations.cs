// Stand-in for JetBrains.Annotations: type skeleton; members are added per caller in src/.

namespace JetBrains.Annotations
{
    public partial class UsedImplicitlyAttribute : System.Attribute { }
}
