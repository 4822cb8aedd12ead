using System.IO;
using System.Linq;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    public class GeneralTests : Harness
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so every test gets its own
        /// control.
        /// </summary>
        readonly ucGeneral general = new ucGeneral();

        string Text(string label)
        {
            return Field<Label>(general, label).Text;
        }

        string[] Status()
        {
            return Field<ListBox>(general, "lbStatus").Items.Cast<string>().ToArray();
        }

        [Fact]
        public void GetPartNumbersShowsTheModulesFour()
        {
            // Rewrites the module's state before the click so the four labels can be checked
            // against known values.
            File.WriteAllText(StatePath("module.txt"), "type=4\necu_part=E-1\nserial=S-9\ndsp_part=D-2\nviop_part=V-3\ncal_part=C-4\n");
            Click(general, "bnGetPart_Click");
            Assert.Equal(new[] { "E-1", "D-2", "V-3", "C-4" }, new[] { Text("lblECU"), Text("lblDSP"), Text("lblVIOP"), Text("lblCal") });
            // Each of the four parts adds its own success line, so exactly four end this way.
            Assert.Equal(4, Status().Count(s => s.EndsWith("retrieved successfully!!")));
        }

        [Fact]
        public void GetSerialNumberThenClearAll()
        {
            Click(general, "bnGetSerial_Click");
            Assert.Equal("STK3P-0012345", Text("lblSN"));
            Click(general, "bnClearAll_Click");
            Assert.Equal("", Text("lblSN"));
            Assert.Empty(Status());
        }

        [Fact]
        public void ResetSystemWaitsForTheModuleToBootAgain()
        {
            Click(general, "bnResSys_Click");
            // Only the wait notice is there at first; the result line arrives later while messages
            // are pumped.
            Assert.Equal("Please Wait.. Reset System will take 15 Seconds..", Status()[0]);
            Assert.True(Pump(() => Status().Contains("System Reset done successfully!!"), 10000));
            Assert.True(Field<Button>(general, "bnResSys").Enabled);
            // The reset ends with the button enabled again and the page disconnected.
            Assert.False(general.m_bHwConnected);
        }

        string Load()
        {
            // A fresh control, so each call reads config.ini and the driver list again.
            ucGeneral loaded = new ucGeneral();
            Call(loaded, "ucGeneral_Load", loaded, System.EventArgs.Empty);
            // One item per driver, although TWOCAN lists two CAN sections.
            Assert.Equal(2, Field<ComboBox>(loaded, "cbCanDeviceSelect").Items.Count);
            return File.ReadAllText(Path.Combine(Work, "config.ini"));
        }

        [Fact]
        public void AdapterListHasOneItemPerDriverAndTheSavedChoiceIsKeptValid()
        {
            // Two drivers, the first with two CAN sections.
            string windows = StatePath("windows");
            Directory.CreateDirectory(windows);
            File.WriteAllText(Path.Combine(windows, "RP121032.INI"), "[RP1210Support]\r\nAPIImplementations=TWOCAN,SAFESIM\r\n");
            File.WriteAllText(Path.Combine(windows, "TWOCAN.ini"), "[VendorInformation]\r\nName=Two CAN\r\nProtocols=0,1\r\n"
                + "[ProtocolInformation0]\r\nProtocolString=CAN\r\nDevices=1\r\n[ProtocolInformation1]\r\nProtocolString=CAN\r\nDevices=1\r\n");
            File.Copy(Path.Combine(Root, "stubs", "windows", "SAFESIM.ini"), Path.Combine(windows, "SAFESIM.ini"));
            // SystemRoot is process-wide, so the old value is kept and restored in finally.
            string systemRoot = System.Environment.GetEnvironmentVariable("SystemRoot");
            System.Environment.SetEnvironmentVariable("SystemRoot", windows);
            try
            {
                File.AppendAllText(Path.Combine(Work, "config.ini"), "CAN_DeviceType=1\r\n");
                Assert.Contains("CAN_VendorName=SafeSim", Load());
                // An index beyond the adapters now listed picks the first.
                SetConfig("CAN_DeviceType", "5");
                Assert.Contains("CAN_DeviceType=0", Load());
                // A registry vendor without a device id: the id shown is saved.
                SetConfig("CAN_DeviceId", "7");
                Assert.True(general.Write("Vendor", "SAFESIM"));
                Assert.Contains("CAN_DeviceId=1", Load());
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("SystemRoot", systemRoot);
                // The false argument keeps a missing key from throwing, so cleanup also passes
                // when nothing was written.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Solmeza MIRABEX", false);
            }
        }

        [Fact]
        public void MissingDriverPutsAnErrorLineForEachButton()
        {
            SetConfig("CAN_DriverDll", "NOSUCH.dll");
            Click(general, "bnGetPart_Click");
            // Each status line starts with its part's name, up to the first space.
            Assert.Equal(new[] { "ECU", "DSP", "VIOP", "CAL" }, Status().Select(s => s.Substring(0, s.IndexOf(' '))).ToArray());
            Assert.All(Status(), s => Assert.Contains("Exception: ", s));
            Click(general, "bnGetSerial_Click");
            Assert.StartsWith("Exception: ", Status().Single());
            Click(general, "bnResSys_Click");
            // The reset reports on its own schedule, so the error line is waited for.
            Assert.True(Pump(() => Status()[0].StartsWith("Exception: "), 5000));
        }
    }
}
