using System;
using System.IO;
using System.Linq;
using System.Threading;
using FensaRix.Classes;
using FensaRix.Controls;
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
                // Find searches nested controls; [0] throws if the tab control is missing.
                TabControl tabs = (TabControl)form.Controls.Find("tcMain", true)[0];
                Assert.Equal(new[] { "General", "VDR" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
                Assert.Equal(2, tabs.TabPages.Count);
                Assert.StartsWith("OnLane Video", form.Text);
                // Holds with the harness's config.ini, which sets LimitedVersion=FULL_VERSION.
                Assert.True(SAfeData.Data.CheckLimitedVersion());
            }
        }

        [Fact]
        public void TabsStayWhileAPageTalksToTheModule()
        {
            using (Mutex launcher = new Mutex(false, "{82F1091B-CA75-43BD-B1E1-C870612D5A57}"))
            using (frmMain form = new frmMain(new string[0]))
            using (Boxes boxes = new Boxes())
            {
                form.Show();
                TabControl tabs = (TabControl)form.Controls.Find("tcMain", true)[0];
                ucVDR vdr = (ucVDR)form.Controls.Find("ucVDR1", true)[0];
                // With no arguments the form opens on the second tab.
                Assert.Equal(1, tabs.SelectedIndex);
                Call(vdr, "SetHwConnected", true);
                for (int i = 1; i <= 2; i++)
                {
                    tabs.SelectedIndex = 0;
                    // Each attempt to leave the busy page raises exactly one message box.
                    Assert.True(Pump(() => boxes.Count == i, 3000));
                    // The selection goes back to the busy page and the first page stays hidden.
                    Assert.Equal(1, tabs.SelectedIndex);
                    Assert.True(tabs.TabPages[1].Visible);
                    Assert.False(tabs.TabPages[0].Visible);
                }
                Assert.StartsWith("CAN communication is in progress", boxes.Texts[1]);
                Call(vdr, "SetHwConnected", false);
                tabs.SelectedIndex = 0;
                Assert.Equal(0, tabs.SelectedIndex);
                Assert.True(tabs.TabPages[0].Visible);
                // Once disconnected the tab changes without another box.
                Assert.Equal(2, boxes.Count);
            }
        }

        [Fact]
        public void AdapterListComesFromTheWindowsFolderAndIsSavedInConfigIni()
        {
            using (ucGeneral general = new ucGeneral())
            {
                Call(general, "ucGeneral_Load", general, EventArgs.Empty);
                ComboBox adapters = Field<ComboBox>(general, "cbCanDeviceSelect");
                Assert.Equal("SafeSim RP1210 Adapter (stand-in)", adapters.Items[0].ToString());
                Assert.Equal(new object[] { "1", "2" }, Field<ComboBox>(general, "cbDeviceIdSelect").Items.Cast<object>());
                Field<ComboBox>(general, "cbDeviceIdSelect").SelectedIndex = 1;
                Field<ComboBox>(general, "cmbBaudRate").SelectedItem = "500";
            }
            // The choices were saved when the combos changed, before the control was disposed.
            string ini = File.ReadAllText("config.ini");
            Assert.Contains("CAN_DriverDll=SAFESIM.dll", ini);
            Assert.Contains("CAN_VendorName=SafeSim RP1210 Adapter (stand-in)", ini);
            Assert.Contains("CAN_DeviceType=0", ini);
            // Item index 1 is "2", so the saved id is 2.
            Assert.Equal(2, Commands.GetDeviceId());
            Assert.Equal("J1939:Baud=500", Commands.GetBaudRate());
        }

        [Fact]
        public void IniFileWritesItsDefaultsOnceAndKeepsWhatIsSet()
        {
            // A unique name, so no earlier file can hold values of its own.
            string name = "fx-" + Guid.NewGuid().ToString("N") + ".ini";
            string path = Path.Combine(Application.StartupPath, name);
            try
            {
                IniFile ini = new IniFile(name);
                // The defaults are written when the instance is built.
                Assert.Contains("vWidth=sedan_width", File.ReadAllText(path));
                ini.CameraOffset = "offset_x";
                // A second instance reads the set value back from the file.
                Assert.Equal("offset_x", new IniFile(name).CameraOffset);
                Assert.Equal("camera_vertical_fov", ini.CameraVertical);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void File32WritesReadsAndReplacesWholeFiles()
        {
            string path = Path.Combine(Work, "file32.bin");
            Assert.True(File32.WriteAllBytes(path, new byte[2500]));
            byte[] shorter = { 1, 2, 3 };
            // Writing 3 bytes over 2500 leaves only those 3, so the file is replaced, not
            // overwritten in place.
            Assert.True(File32.WriteAllBytes(path, shorter));
            Assert.Equal(shorter, File32.ReadAllBytes(path));
            File.WriteAllText(path, "one" + Environment.NewLine + Environment.NewLine + "two");
            // The empty line between the two is dropped.
            Assert.Equal(new[] { "one", "two" }, File32.ReadAllLines(path));
            File32 file = new File32(path);
            file.Position = 5;
            Assert.Equal(5, file.Position);
            Assert.True(file.Close());
        }

        [Fact]
        public void EmptyDeviceIdInConfigIsRefused()
        {
            SetConfig("CAN_DeviceId", "");
            // Assert.Throws needs the exact type Exception.
            Assert.Throws<Exception>(() => Commands.GetDeviceId());
        }
    }
}
