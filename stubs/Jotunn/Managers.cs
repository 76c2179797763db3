// Stand-in for Jotunn.Managers: type skeleton; members are added per caller in src/.

namespace Jotunn.Managers
{
    public partial class CommandManager { }
    public partial class ItemManager { }
    public partial class PrefabManager { }
    public partial class PieceManager { }
    public partial class CreatureManager { }
    public partial class SkillManager { }
    public partial class LocalizationManager { }
    public partial class GUIManager { }
    public partial class RenderManager { }
}
