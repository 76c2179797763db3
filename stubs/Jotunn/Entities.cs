// Stand-in for Jotunn.Entities: type skeleton; members are added per caller in src/.

namespace Jotunn.Entities
{
    public partial class ConsoleCommand { }
    public partial class CustomItem { }
    public partial class CustomRecipe { }
    public partial class CustomLocalization { }
    public partial class CustomCreature { }
}
