using System;
using System.Drawing;
using FensaRix.Classes;
using Xunit;

namespace FensaRix.Tests
{
    /// <summary>
    /// Needs no config.ini or module state, so it does not derive from Harness.
    /// </summary>
    public class ProgressLabelTests
    {
        [Fact]
        public void PaintsAtEveryValueAndLeavesTheGraphicsToItsHandlers()
        {
            using (ProgressLabel label = new ProgressLabel())
            using (Bitmap bitmap = new Bitmap(200, 20))
            {
                // DrawToBitmap raises Paint once per call: 101 calls for values 0 to 100.
                int painted = 0, resized = 0;
                label.Size = new Size(200, 20);
                label.Text = "Capturing Image Bytes";
                label.Paint += (s, e) => { e.Graphics.FillRectangle(Brushes.Red, 0, 0, 1, 1); painted++; };
                label.Resize += (s, e) => resized++;
                // The bar edge passes over the text.
                for (int v = 0; v <= 100; v++)
                {
                    label.Value = v;
                    label.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 20));
                }
                Assert.Equal(101, painted);
                label.Size = new Size(300, 20);
                // One size change raises Resize once; the paint calls did not raise it.
                Assert.Equal(1, resized);
            }
        }
    }
}
