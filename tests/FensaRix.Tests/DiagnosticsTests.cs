using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    public class DiagnosticsTests : Harness
    {
        readonly ucDiagnostics diagnostics = new ucDiagnostics();
        readonly List<string> errors = new List<string>();

        public DiagnosticsTests()
        {
            diagnostics.DisplayControlError += (s, e) => errors.Add(e.Text);
            // The Load handler is called directly because the control is never shown.
            Call(diagnostics, "ucDiagnostics_Load", diagnostics, EventArgs.Empty);
        }

        string[] Items(string list)
        {
            return Field<ListBox>(diagnostics, list).Items.Cast<string>().ToArray();
        }

        [Fact]
        public void ModuleTypePicksItsVisibleTests()
        {
            ComboBox tests = Field<ComboBox>(diagnostics, "cboTest");
            Assert.Equal(new[] { "*Select DM7 Test ID*", "1 - Camera Self Test", "2 - Video Recorder Memory Test", "3 - Warning Speaker Test" }, tests.Items.Cast<string>());
            // The configuration file is only read, so one open elsewhere is no obstacle.
            using (new FileStream(Path.Combine(Work, "ST4_Diagnostic_Config.ini"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            using (new Boxes())
                diagnostics.SelectValue(2);
            // Module type index 2 swaps tests 2 and 3 for tests 5 and 6.
            Assert.Equal(new[] { "*Select DM7 Test ID*", "1 - Camera Self Test", "5 - VIOP Input Test", "6 - Radar Link Test" }, tests.Items.Cast<string>());
        }

        [Fact]
        public void DeviceFailuresAreReportedAndTheButtonsComeBack()
        {
            SetConfig("CAN_DriverDll", "NOSUCH.dll");
            Click(diagnostics, "bnDM1ReadFaults_Click");
            Click(diagnostics, "bnDM11ClearFaults_Click");
            Click(diagnostics, "bnDM2ReadFaults_Click");
            Click(diagnostics, "bnDM3ClearFaults_Click");
            Assert.Equal(new[] { "Unable to read active faults.", "Unable to clear active faults.", "Unable to read previous faults.", "Unable to clear previous faults." },
                errors.Select(e => e.Substring(0, e.IndexOf('.') + 1)));
            Field<ComboBox>(diagnostics, "cboTest").SelectedIndex = 1;
            using (Boxes boxes = new Boxes())
            {
                Click(diagnostics, "bnTestExec_Click");
                Assert.Single(boxes.Texts);
            }
            // Even after a failure, both test buttons must be enabled again within 5 s.
            Assert.True(Pump(() => Field<Button>(diagnostics, "bnTestClear").Enabled && Field<Button>(diagnostics, "bnTestExec").Enabled, 5000));
        }

        [Fact]
        public void ActiveFaultsReadThenClear()
        {
            Click(diagnostics, "bnDM1ReadFaults_Click");
            Assert.Equal(new[] { "SPN 1234  FMI 2  Count 3", "SPN 520  FMI 14  Count 1", "SPN 91234  FMI 31  Count 7" }, Items("lbActive"));
            Click(diagnostics, "bnDM11ClearFaults_Click");
            Click(diagnostics, "bnActiveClear_Click");
            Click(diagnostics, "bnDM1ReadFaults_Click");
            Assert.Equal(new[] { "No active faults." }, Items("lbActive"));
            // Clearing active faults leaves the two previous faults in place.
            Assert.Equal(2, File.ReadAllLines(StatePath("dtc_previous.txt")).Length);
        }

        [Fact]
        public void PreviousFaultsReadThenClear()
        {
            Click(diagnostics, "bnDM2ReadFaults_Click");
            Assert.Equal(new[] { "SPN 2000  FMI 5  Count 2", "SPN 168  FMI 1  Count 12" }, Items("lbPrev"));
            Click(diagnostics, "bnDM3ClearFaults_Click");
            Click(diagnostics, "bnPrevClear_Click");
            Click(diagnostics, "bnDM2ReadFaults_Click");
            Assert.Equal(new[] { "No previously active faults." }, Items("lbPrev"));
        }

        [Fact]
        public void ManyFaultsArriveWholeThroughTheTransportProtocol()
        {
            StringBuilder dtcs = new StringBuilder();
            for (int i = 1; i <= 40; i++)
                dtcs.AppendFormat("{0} {1} {2}\n", 500000 + i, i % 32, i);
            File.WriteAllText(StatePath("dtc_active.txt"), dtcs.ToString());
            Click(diagnostics, "bnDM1ReadFaults_Click");
            Assert.Equal(40, Items("lbActive").Length);
            Assert.Equal("SPN 500040  FMI 8  Count 40", Items("lbActive")[39]);
        }

        [Fact]
        public void ExecuteTestShowsTheResultAndRefusesThePlaceholder()
        {
            Click(diagnostics, "bnTestExec_Click");
            // Index 0 is the placeholder entry and is refused.
            Assert.Equal("Invalid selection for DM7 Test ID.", errors.Single());
            Field<ComboBox>(diagnostics, "cboTest").SelectedIndex = 1;
            Click(diagnostics, "bnTestExec_Click");
            Assert.Equal(new[] { "Test 1: Passed - SPN 520 FMI 14 Value 87 (Min 50, Max 100)" }, Items("lbTest"));
        }

        [Fact]
        public void UnsupportedTestIsReportedNotListed()
        {
            // An empty tests.txt means no test is supported. A box appears and nothing is listed.
            File.WriteAllText(StatePath("tests.txt"), "");
            Field<ComboBox>(diagnostics, "cboTest").SelectedIndex = 1;
            using (Boxes boxes = new Boxes())
            {
                Click(diagnostics, "bnTestExec_Click");
                Assert.Single(boxes.Texts);
            }
            Assert.Empty(Items("lbTest"));
        }

        [Fact]
        public void ListsSaveToFileAndEmptyOnesAreRefused()
        {
            string file = Path.Combine(Work, "faults.txt");
            diagnostics.FileNameRequest += (s, e) => e.PathAndFileName = file;
            Click(diagnostics, "bnDM2ReadFaults_Click");
            Click(diagnostics, "bnPrevSaveFile_Click");
            Assert.Equal(Items("lbPrev"), File.ReadAllLines(file));
            Click(diagnostics, "bnActiveSaveClipboard_Click");
            Click(diagnostics, "bnTestSaveClipboard_Click");
            // The active and test lists are both empty here, so each clipboard save is refused.
            Assert.Equal(new[] { "Nothing to save to Windows Clipboard.", "Nothing to save to Windows Clipboard." }, errors);
        }
    }
}
