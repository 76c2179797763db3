/*
 * Becoming, switching and stopping being a demigod, through the runestone menu and the console.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    public class DemigodTests
    {
        [Fact]
        public void RunestoneMenuMakesThePlayerTheChosenDemigodAndRevokeUndoesIt()
        {
            string output = new HostSession().Run("use DemigodRunestone; ui; click Thor; status; RevokeDemigod; status");

            Assert.Contains("button: Thor", output);
            Assert.DoesNotContain("button: Saiyan", output);
            Assert.DoesNotContain("button: Hraesvelgr", output);
            Assert.Contains("demigod: Thor", output);
            Assert.Contains("SE_DemigodThor", output);
            Assert.Contains("ability AbilityDash (SLOT_1)", output);
            Assert.EndsWith("demigod: none", output.Substring(0, output.IndexOf("Saved profile")).TrimEnd());
        }
    }
}
