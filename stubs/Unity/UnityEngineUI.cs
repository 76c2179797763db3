// Stand-in for Unity UI (UnityEngine.UI): type skeleton; members are added per caller in src/.

namespace UnityEngine.UI
{
    public partial class Graphic : UnityEngine.Behaviour { }
    public partial class Text : Graphic { }
    public partial class Image : Graphic { }
    public partial class Button : UnityEngine.Behaviour { }
}
