using System;
using System.IO;
using System.Windows.Forms;
using FensaRix.Classes;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    public class CalibrationTests : Harness
    {
        readonly CyclopsFlashProc flash = new CyclopsFlashProc();
        readonly string Folder;

        public CalibrationTests()
        {
            Folder = Path.Combine(Work, "cal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public override void Dispose()
        {
            Directory.Delete(Folder, true);
            base.Dispose();
        }

        void AssertSame(string name)
        {
            Assert.Equal(File.ReadAllBytes(StatePath(name)), File.ReadAllBytes(Path.Combine(Folder, name)));
        }

        [Fact]
        public void SaveThreeAndFourFilesByteForByte()
        {
            File.WriteAllBytes(Path.Combine(Folder, "calib.bin"), new byte[5000]);  // a longer old file
            using (Boxes boxes = new Boxes())
            {
                flash.SaveCurrentThreeToFile(Folder);
                Assert.Equal(new[] { "Saved calib.bin", "Saved config.txt", "Saved param.txt" }, boxes.Texts);
            }
            AssertSame("calib.bin");
            AssertSame("config.txt");
            AssertSame("param.txt");
            Assert.False(File.Exists(Path.Combine(Folder, "ldatprms.txt")));
            using (Boxes boxes = new Boxes())
                flash.SaveCurrentFourToFile(Folder);
            AssertSame("ldatprms.txt");
        }

        [Fact]
        public void WriteFromFileSendsWhatIsAnsweredYes()
        {
            File.WriteAllText(Path.Combine(Folder, "calib.bin"), "new calibration");
            File.WriteAllText(Path.Combine(Folder, "config.txt"), "sedan_width 2000\n");
            File.WriteAllText(Path.Combine(Folder, "param.txt"), "lane_model 3\n");
            string config = File.ReadAllText(StatePath("config.txt"));
            using (Boxes boxes = new Boxes(DialogResult.Yes, DialogResult.OK, DialogResult.No, DialogResult.Yes, DialogResult.OK))
            {
                flash.SaveCurrentThreeToSafeTrak(Folder);
                Assert.Equal("Would you like to write the calib.bin File", boxes.Texts[0]);
                Assert.Equal("calib.bin sent to safetrak", boxes.Texts[1]);
            }
            AssertSame("calib.bin");
            AssertSame("param.txt");
            Assert.Equal(config, File.ReadAllText(StatePath("config.txt")));
        }

        [Fact]
        public void CancelOrMissingFilesSendNothing()
        {
            byte[] calib = File.ReadAllBytes(StatePath("calib.bin"));
            File.WriteAllText(Path.Combine(Folder, "calib.bin"), "new calibration");
            using (Boxes boxes = new Boxes(DialogResult.Cancel))
            {
                flash.SaveCurrentFourToSafeTrak(Folder);
                Assert.Single(boxes.Texts);
            }
            Assert.Equal(calib, File.ReadAllBytes(StatePath("calib.bin")));
            File.Delete(Path.Combine(Folder, "calib.bin"));
            using (Boxes boxes = new Boxes())
            {
                flash.SaveCurrentFourToSafeTrak(Folder);
                Assert.Empty(boxes.Texts);
            }
        }

        [Fact]
        public void EditCalibrationRunsCalpickThroughIpMonitor()
        {
            byte[] calib = File.ReadAllBytes(StatePath("calib.bin"));
            // IP_Monitor starts calpick.exe from the program's folder: here the test host's.
            string calpick = Path.Combine(Application.StartupPath, "calpick.exe");
            File.Copy(Path.Combine(Work, "calpick.exe"), calpick, true);
            using (ucCalibration calibration = new ucCalibration())
            {
                IntPtr handle = calibration.Handle;
                Click(calibration, "bnEditCal_Click");
                Assert.False(calibration.bnEditCal.Enabled);
                Assert.True(Pump(() => calibration.bnEditCal.Enabled, 60000));
                Assert.StartsWith("Calibration - ", Field<GroupBox>(calibration, "gbCalibration").Text);
            }
            File.Delete(calpick);
            Pump(() => false, 2000);  // the module reboots after the new calibration
            // calpick puts the bottom of the lane box at 7/8 of the 480-row picture.
            Assert.Contains("dcblr 420", File.ReadAllText(StatePath("config.txt")));
            Assert.NotEqual(calib, File.ReadAllBytes(StatePath("calib.bin")));
        }
    }
}
