// Stand-in for Jotunn.Configs: type skeleton; members are added per caller in src/.

namespace Jotunn.Configs
{
    public partial class ItemConfig { }
    public partial class RecipeConfig { }
    public partial class RequirementConfig { }
    public partial class SkillConfig { }
    public partial class CreatureConfig { }
    public partial class DropConfig { }
    public partial class SpawnConfig { }
}
