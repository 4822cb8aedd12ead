using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    /// <summary>
    /// Drives the VDR control through its private handlers against the harness's simulated device
    /// files, which StatePath locates.
    /// </summary>
    public class VdrTests : Harness
    {
        readonly ucVDR vdr = new ucVDR();
        readonly string Out;

        public VdrTests()
        {
            // A fresh folder per test, so one test's downloads never satisfy or collide with
            // another test's file checks.
            Out = Path.Combine(Work, "vdr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Out);
            // The download threads hand their label and list updates to the control's thread.
            Assert.NotEqual(IntPtr.Zero, vdr.Handle);
        }

        public override void Dispose()
        {
            // Recursive, because downloads leave clips in the folder.
            Directory.Delete(Out, true);
            base.Dispose();
        }

        ListView List
        {
            get { return Field<ListView>(vdr, "lvFileList"); }
        }

        string[] Rows()
        {
            // One string per row, with the sub-item texts joined by spaces, e.g. "VDR0003 Newest".
            return List.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        void ReadLog()
        {
            // The Load handler runs first, as it does on screen, before the log is read.
            Call(vdr, "ucVDR_Load", vdr, EventArgs.Empty);
            Click(vdr, "bnReadVDRLog_Click");
        }

        bool Idle()
        {
            // The flag stays true while a worker thread runs. Tests also wait for a message box,
            // because the flag alone can clear before the final report is shown.
            return !Field<bool>(vdr, "m_bInThread");
        }

        /// <summary>Checks the rows and downloads them as the folder prompt does for Out.</summary>
        void Download(string prefix, string extension, params int[] rows)
        {
            foreach (int row in rows)
                List.Items[row].Checked = true;
            // These fields are set directly in place of the folder prompt.
            vdr.GetType().GetField("m_sDirectoryPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(vdr, Out);
            vdr.GetType().GetField("m_sFileExtension", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(vdr, extension);
            Call(vdr, "DisableControlsInVdrTab");  // as the button does before its folder prompt
            // The prefix and extension form the local name, e.g. "vdr" and ".mov" on row VDR0002
            // give vdr0002.mov.
            Call(vdr, "UpdateListFromSelectedItems", prefix, extension);
            Call(vdr, "StartDownload");
        }

        [Fact]
        public void ReadVdrLogListsClipsNewestFirst()
        {
            ReadLog();
            Assert.Equal(new[] { "VDR0003 Newest", "VDR0002", "VDR0001 Oldest" }, Rows());
            Assert.Contains("vdr_status.txt", Field<Label>(vdr, "lbFileName").Text);
            Assert.Contains("9", Field<Label>(vdr, "lbFileSizeInfo").Text);
        }

        [Fact]
        public void WrappedLogListsTheOldestAfterTheMaximum()
        {
            // With the log wrapped, the list runs from the newest back to 1, then from the highest
            // number down to the oldest.
            File.WriteAllText(StatePath("nand/vdr_status.txt"), "2 9 4\r\n");
            ReadLog();
            Assert.Equal(new[] { "VDR0002 Newest", "VDR0001", "VDR0004", "VDR0003 Oldest" }, Rows());
        }

        [Fact]
        public void OdometerValuesAreConverted()
        {
            File.WriteAllText(StatePath("nand/odo0002.txt"), "");  // an empty file is left out
            ReadLog();
            // Yes answers the units prompt that the first message box shows.
            using (Boxes boxes = new Boxes(DialogResult.Yes))
            {
                Click(vdr, "bnReadOdometerInfo_Click");
                // The wait ends only once the worker is done and the odometer column has filled.
                Assert.True(Pump(() => Idle() && List.Items[0].SubItems.Count > 2, 10000));
                Assert.Contains("Kilometers", boxes.Texts[0]);
            }
            // odo0003.txt holds 124625 metres.
            Assert.Contains("124.6", List.Items[0].SubItems[2].Text);
            // The row whose odometer file is empty has gone from the list.
            Assert.Equal(new[] { "VDR0003", "VDR0001" }, List.Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void SelectedClipsAndDataArriveByteForByte()
        {
            // 600 bytes: three chunks; 506: exactly two full chunks, ended by the status frame.
            ReadLog();
            using (Boxes boxes = new Boxes())
            {
                // In newest-first order, rows 1 and 2 are VDR0002 and VDR0001.
                Download("vdr", ".mov", 1, 2);
                // No odometer read beside a download: both use the same lists and channel.
                Assert.False(Field<Button>(vdr, "bnReadOdometerInfo").Enabled);
                Assert.True(Pump(() => Idle() && boxes.Count > 0, 15000));
                Assert.Contains("2 Files downloaded successfully", boxes.Texts[0]);
            }
            Assert.Equal(File.ReadAllBytes(StatePath("nand/vdr0002.mov")), File.ReadAllBytes(Path.Combine(Out, "vdr0002.mov")));
            Assert.Equal(File.ReadAllBytes(StatePath("nand/vdr0001.mov")), File.ReadAllBytes(Path.Combine(Out, "vdr0001.mov")));
            using (Boxes boxes = new Boxes())
            {
                // A second download reuses the same list with another prefix and extension.
                Download("edr", ".csv", 0);
                Assert.True(Pump(() => Idle() && boxes.Count > 0, 15000));
            }
            Assert.Equal(File.ReadAllBytes(StatePath("nand/edr0003.csv")), File.ReadAllBytes(Path.Combine(Out, "edr0003.csv")));
        }

        [Fact]
        public void ExistingFileIsOverwrittenOnlyWhenTheUserAgrees()
        {
            ReadLog();
            File.WriteAllText(Path.Combine(Out, "vdr0003.mov"), "old");
            // No declines the overwrite, so the report counts zero files and the old content
            // stays.
            using (Boxes boxes = new Boxes(DialogResult.No))
            {
                Download("vdr", ".mov", 0);
                Assert.True(Pump(() => Idle() && boxes.Count > 1, 15000));
                Assert.Contains("overwrite", boxes.Texts[0]);
                Assert.Contains("0 File downloaded successfully", boxes.Texts[1]);
            }
            Assert.Equal("old", File.ReadAllText(Path.Combine(Out, "vdr0003.mov")));
        }

        [Fact]
        public void MissingClipFailsAfterItsRetries()
        {
            // A longer wait, since the missing clip is retried before it counts as failed.
            File.Delete(StatePath("nand/vdr0002.mov"));
            ReadLog();
            using (Boxes boxes = new Boxes())
            {
                Download("vdr", ".mov", 1);
                Assert.True(Pump(() => Idle() && boxes.Count > 0, 20000));
                Assert.Contains("0 File downloaded successfully", boxes.Texts[0]);
            }
            Assert.False(File.Exists(Path.Combine(Out, "vdr0002.mov")));
        }

        [Fact]
        public void CancelStopsTheDownloadAndDeletesThePartialFile()
        {
            // A large clip keeps the transfer going long enough for the cancel to land mid-file.
            File.WriteAllBytes(StatePath("nand/vdr0003.mov"), new byte[400000]);
            ReadLog();
            using (Boxes boxes = new Boxes())
            {
                Download("vdr", ".mov", 0);
                // Cancel only once the partial file exists, so its deletion is what gets checked.
                Assert.True(Pump(() => File.Exists(Path.Combine(Out, "vdr0003.mov")), 5000));
                Click(vdr, "bnCancelDownload_Click");
                Assert.True(Pump(() => Idle() && boxes.Count > 0, 10000));
            }
            Assert.False(File.Exists(Path.Combine(Out, "vdr0003.mov")));
        }

        [Fact]
        public void CancelAtTheOverwritePromptStopsTheRest()
        {
            ReadLog();
            File.WriteAllText(Path.Combine(Out, "vdr0003.mov"), "old");
            Download("vdr", ".mov", 0, 1);
            // Waits for the overwrite prompt itself to be on screen, so the cancel arrives while
            // the prompt is open.
            Assert.True(Pump(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Text == "FensaRix"), 5000));
            Click(vdr, "bnCancelDownload_Click");
            // Yes answers the pending overwrite prompt and OK answers the closing report. The
            // second clip must never be fetched.
            using (Boxes boxes = new Boxes(DialogResult.Yes, DialogResult.OK))
                Assert.True(Pump(() => Idle() && boxes.Count > 1, 15000));
            Assert.False(File.Exists(Path.Combine(Out, "vdr0002.mov")));
        }

        [Fact]
        public void PreviewShowsTheClipsPictureThenClears()
        {
            ReadLog();
            List.Items[1].Checked = true;
            PictureBox preview = Field<PictureBox>(vdr, "pbPreview");
            using (Boxes boxes = new Boxes())
            {
                Click(vdr, "bnViewPreview_Click");
                Assert.True(Pump(() => Idle() && boxes.Count > 0, 10000));
                Assert.Contains("1 File downloaded successfully", boxes.Texts[0]);
            }
            // Width of the simulated clip's preview picture.
            Assert.Equal(320, preview.Image.Width);
            Click(vdr, "bnClear_Click");
            Assert.Null(preview.Image);
        }

        [Fact]
        public void PreviewAndDownloadRefuseWrongSelections()
        {
            ReadLog();
            using (Boxes boxes = new Boxes())
            {
                // With nothing checked this gives the first message. Two checked clips then give
                // the second.
                Click(vdr, "bnReadSelectedClips_Click");
                List.Items[0].Checked = true;
                List.Items[1].Checked = true;
                Click(vdr, "bnViewPreview_Click");
                Assert.True(Pump(() => boxes.Count > 1, 3000));
                Assert.StartsWith("Please select a VDR clip", boxes.Texts[0]);
                Assert.StartsWith("Please select a single VDR clip", boxes.Texts[1]);
            }
        }

        [Fact]
        public void LoggingRecordsTheTransfer()
        {
            // Logging must be on before the transfer for the chunk lines to be written under Work.
            vdr.EnableLog();
            ReadLog();
            using (Boxes boxes = new Boxes())
            {
                Download("vdr", ".mov", 0);
                Assert.True(Pump(() => Idle() && boxes.Count > 0, 15000));
            }
            Assert.Contains("Chunk Received Successfully", File.ReadAllText(Path.Combine(Work, "Fensarix_Log", "VDR_Download_Log.txt")));
        }
    }
}
