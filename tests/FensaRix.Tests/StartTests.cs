using System.Threading;
using System.Windows.Forms;
using FensaRix.Forms;
using Xunit;

namespace FensaRix.Tests
{
    public class StartTests : Harness
    {
        [Fact]
        public void DefaultEditionBuildsWithGeneralAndVdrTabs()
        {
            // The TOOLBOX launcher creates this mutex before it runs the program.
            using (Mutex launcher = new Mutex(false, "{82F1091B-CA75-43BD-B1E1-C870612D5A57}"))
            using (frmMain form = new frmMain(new string[] { "1" }))
            {
                TabControl tabs = (TabControl)form.Controls.Find("tcMain", true)[0];
                Assert.Equal(new[] { "General", "VDR" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
                Assert.Equal(2, tabs.TabPages.Count);
                Assert.StartsWith("OnLane Video", form.Text);
                Assert.True(SAfeData.Data.CheckLimitedVersion());
            }
        }
    }
}
