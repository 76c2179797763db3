// Stand-in for JetBrains.Annotations: the UsedImplicitly marker attribute (no behaviour).
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class UsedImplicitlyAttribute : Attribute
    {
        public UsedImplicitlyAttribute() { }
    }
}
