using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    public class ImagesTests : Harness
    {
        readonly ucImages images = new ucImages();
        readonly List<string> errors = new List<string>();

        public ImagesTests()
        {
            images.DisplayControlError += (s, e) => errors.Add(e.Text);
            // Errors are collected rather than shown, and Load runs as it does when the form
            // opens.
            Call(images, "ucImages_Load", images, EventArgs.Empty);
        }

        PictureBox Picture
        {
            get { return Field<PictureBox>(images, "pbSnapshot"); }
        }

        void Module(string type, int moduleType)
        {
            // Replaces module.txt with only the type line, then selects the matching type on the
            // page.
            File.WriteAllText(StatePath("module.txt"), "type=" + type + "\n");
            images.SelectValue(moduleType);
        }

        /// <summary>Gets a snapshot as the button does and waits for the worker to end.</summary>
        void Snapshot(int quality, bool overlay)
        {
            Field<CheckBox>(images, "chkOverlay").Checked = overlay;
            // The quality is an index into cboQuality, not a level.
            Field<ComboBox>(images, "cboQuality").SelectedIndex = quality;
            Click(images, "bnGetSnapshot_Click");
            // The button is enabled again only when the worker ends, so this marks the end of the
            // transfer.
            Assert.True(Pump(() => Field<Button>(images, "bnGetSnapshot").Enabled, 30000));
        }

        [Fact]
        public void JpegSnapshotWithAndWithoutOverlay()
        {
            Module("4", 2);
            Snapshot(1, false);
            // The bytes kept match the module's file exactly.
            Assert.Equal(File.ReadAllBytes(StatePath("snapshot2.jpg")), Field<byte[]>(images, "CurrentImageBytes"));
            Assert.Equal(new Size(752, 480), Picture.Image.Size);
            Image first = Picture.Image;
            Snapshot(3, true);
            Assert.Equal(File.ReadAllBytes(StatePath("snapshot3.jpg")), Field<byte[]>(images, "CurrentImageBytes"));
            // The snapshot replaced is let go.
            Assert.Throws<ArgumentException>(() => first.Width);
        }

        [Fact]
        public void FullQualityOnSafeTrak3IsRawGreyscale()
        {
            // The module type is changed in the page's own combo.
            Module("3", 2);
            Field<ComboBox>(images, "cbSafeTrakType").SelectedIndex = 0;
            Snapshot(4, false);
            // At this quality the overlay box is disabled.
            Assert.False(Field<CheckBox>(images, "chkOverlay").Enabled);
            byte[] raw = File.ReadAllBytes(StatePath("snapshot2.raw"));
            Bitmap picture = (Bitmap)Picture.Image;
            // The raw file is one byte per pixel, 752 per row: pixel (300, 100) is byte 100 * 752
            // + 300 = 75500.
            Assert.Equal(raw[100 * 752 + 300], picture.GetPixel(300, 100).R);
            string file = Path.Combine(Work, "snapshot.bmp");
            images.FileNameRequest += (s, e) => e.PathAndFileName = file;
            Click(images, "bnSaveFile_Click");
            // The last pixel (751, 479) is byte 479 * 752 + 751 = 360959, the last of 752 * 480,
            // so the whole frame was saved.
            using (Bitmap saved = new Bitmap(file))
                Assert.Equal(raw[479 * 752 + 751], saved.GetPixel(751, 479).R);
        }

        [Fact]
        public void CancelKeepsThePreviousPicture()
        {
            Module("4", 2);
            Snapshot(1, false);
            Image before = Picture.Image;
            Module("3", 0);
            Field<ComboBox>(images, "cboQuality").SelectedIndex = 4;
            // Cleared so the wait below sees only bytes from this transfer.
            SAfeImage.SAfeImages.CurrentBytes = 0;
            Click(images, "bnGetSnapshot_Click");
            // Cancels only once bytes have started to arrive, so a transfer is in progress.
            Assert.True(Pump(() => SAfeImage.SAfeImages.CurrentBytes > 0, 10000));
            Click(images, "bnCancel_Click");
            Assert.True(Pump(() => Field<Button>(images, "bnGetSnapshot").Enabled, 10000));
            // The same Image object, not a copy.
            Assert.Same(before, Picture.Image);
            Assert.Equal(File.ReadAllBytes(StatePath("snapshot2.jpg")), Field<byte[]>(images, "CurrentImageBytes"));
            // A cancel is not reported as an error.
            Assert.Empty(errors);
        }

        [Fact]
        public void FailedTransferIsReportedAndKeepsThePicture()
        {
            Module("4", 2);
            Snapshot(1, false);
            Image before = Picture.Image;
            // Takes effect on the next transfer without reloading the page.
            SetConfig("CAN_DriverDll", "NOSUCH.dll");
            Snapshot(1, false);
            Assert.Equal(new[] { "Unable to get the snapshot from SafeTrak." }, errors);
            Assert.Same(before, Picture.Image);
        }

        [Fact]
        public void SaveToFileWritesTheJpegAndClearEmptiesThePicture()
        {
            Module("4", 2);
            Snapshot(2, false);
            string file = Path.Combine(Work, "snapshot.jpg");
            images.FileNameRequest += (s, e) => e.PathAndFileName = file;
            Click(images, "bnSaveFile_Click");
            Assert.Equal(File.ReadAllBytes(StatePath("snapshot2.jpg")), File.ReadAllBytes(file));
            Click(images, "bnClear_Click");
            Assert.Null(Picture.Image);
        }

        [Fact]
        public void VideoSetupKeepsTheSavedLength()
        {
            // The settings file sits next to the executable and is deleted at the end.
            string saved = Path.Combine(Application.StartupPath, "videocollectioncfg.xml");
            FensaRix.Classes.VideoCollectionParams settings = new FensaRix.Classes.VideoCollectionParams();
            settings.Path = Work;
            settings.CaptureLength = 25;
            using (FensaRix.Forms.frmVideoSetup setup = new FensaRix.Forms.frmVideoSetup())
            {
                setup.Params = settings;
                Call(setup, "frmVideoSetup_Load", setup, EventArgs.Empty);
                Click(setup, "bnOk_Click");
            }
            Assert.Equal(25, settings.CaptureLength);
            // A path given with spaces around it loads too.
            FensaRix.Classes.VideoCollectionParams loaded = new FensaRix.Classes.VideoCollectionParams();
            Assert.True(loaded.Load(" " + saved + " "));
            Assert.Equal(25, loaded.CaptureLength);
            File.Delete(saved);
        }

        [Fact]
        public void MistakesAreReported()
        {
            Click(images, "bnGetSnapshot_Click");
            Click(images, "bnSaveFile_Click");
            Click(images, "bnSaveClipboard_Click");
            // One message per button, in click order; no quality was selected and no picture was
            // taken.
            Assert.Equal(new[] { "Invalid selection for image quality.", "No image to save.", "Nothing to save to Windows Clipboard." }, errors);
        }
    }
}
