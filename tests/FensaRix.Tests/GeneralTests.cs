using System.IO;
using System.Linq;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    public class GeneralTests : Harness
    {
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
            File.WriteAllText(StatePath("module.txt"), "type=4\necu_part=E-1\nserial=S-9\ndsp_part=D-2\nviop_part=V-3\ncal_part=C-4\n");
            Click(general, "bnGetPart_Click");
            Assert.Equal(new[] { "E-1", "D-2", "V-3", "C-4" }, new[] { Text("lblECU"), Text("lblDSP"), Text("lblVIOP"), Text("lblCal") });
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
            Assert.Equal("Please Wait.. Reset System will take 15 Seconds..", Status()[0]);
            Assert.True(Pump(() => Status().Contains("System Reset done successfully!!"), 10000));
            Assert.True(Field<Button>(general, "bnResSys").Enabled);
            Assert.False(general.m_bHwConnected);
        }

        [Fact]
        public void MissingDriverPutsAnErrorLineForEachButton()
        {
            SetConfig("CAN_DriverDll", "NOSUCH.dll");
            Click(general, "bnGetPart_Click");
            Assert.Equal(new[] { "ECU", "DSP", "VIOP", "CAL" }, Status().Select(s => s.Substring(0, s.IndexOf(' '))).ToArray());
            Assert.All(Status(), s => Assert.Contains("Exception: ", s));
            Click(general, "bnGetSerial_Click");
            Assert.StartsWith("Exception: ", Status().Single());
            Click(general, "bnResSys_Click");
            Assert.True(Pump(() => Status()[0].StartsWith("Exception: "), 5000));
        }
    }
}
