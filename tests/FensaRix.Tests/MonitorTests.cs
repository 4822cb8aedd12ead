using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    public class MonitorTests : Harness
    {
        readonly ucMonitor monitor = new ucMonitor();
        readonly List<string> errors = new List<string>();

        public MonitorTests()
        {
            monitor.DisplayControlError += (s, e) => errors.Add(e.Text);
        }

        ListBox Messages
        {
            get { return Field<ListBox>(monitor, "lbMessages"); }
        }

        [Fact]
        public void StartShowsTheModulesMessagesUntilStop()
        {
            Click(monitor, "bnStart_Click");
            Assert.True(monitor.m_bHwConnected);
            // The first two lines are the BAM announcement and its first data frame.
            Assert.True(Pump(() => Messages.Items.Count >= 2, 5000));
            // Three active faults: the DM1 broadcast goes out by BAM (TP.CM, then TP.DT).
            Assert.Contains("PGN 0EC00  SA E8  DA FF  20 0E 00 02 FF CA FE 00", (string)Messages.Items[0]);
            Click(monitor, "bnStop_Click");
            Assert.False(monitor.m_bHwConnected);
            int count = Messages.Items.Count;
            // The condition never holds; this only runs the UI loop for 1.5 s so late lines would
            // show.
            Pump(() => false, 1500);
            Assert.Equal(count, Messages.Items.Count);
        }

        [Fact]
        public void SaveToFileHoldsTheListAndClearEmptiesIt()
        {
            // No active faults, so DM1 fits in one frame and comes first without transport
            // framing.
            File.WriteAllText(StatePath("dtc_active.txt"), "");
            Click(monitor, "bnStart_Click");
            Assert.True(Pump(() => Messages.Items.Count >= 1, 5000));
            Click(monitor, "bnStop_Click");
            Assert.Contains("PGN 0FECA  SA E8  DA FF  00 FF 00 00 00 00 FF FF", (string)Messages.Items[0]);
            string file = Path.Combine(Work, "bus.txt");
            monitor.FileNameRequest += (s, e) => e.PathAndFileName = file;
            Click(monitor, "bnSaveFile_Click");
            // One line per list item, in list order.
            Assert.Equal(Messages.Items.Cast<string>(), File.ReadAllLines(file));
            Click(monitor, "bnClear_Click");
            Assert.Empty(Messages.Items);
        }

        [Fact]
        public void ModuleTypeFollowsTheOtherTabs()
        {
            List<int> raised = new List<int>();
            monitor.ModuleTypeEvent += i => raised.Add(i);
            monitor.SelectValue(2);
            monitor.SelectValue(0);
            // Raised on each selection in order, including value 0.
            Assert.Equal(new[] { 2, 0 }, raised);
        }

        [Fact]
        public void StartWithoutAdapterShowsAnError()
        {
            SetConfig("CAN_DriverDll", "NOSUCH.dll");
            Click(monitor, "bnStart_Click");
            Assert.False(monitor.m_bHwConnected);
            // Exactly one error is reported.
            Assert.StartsWith("Unable to connect to the CAN device", errors.Single());
        }
    }
}
