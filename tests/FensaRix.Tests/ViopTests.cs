using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    /// <summary>
    /// Reads and writes option blocks through the VIOP control, with rows built from the module
    /// type's ini settings.
    /// </summary>
    public class ViopTests : Harness
    {
        readonly ucVIOP viop = new ucVIOP();
        /// <summary>
        /// Empty until a test sets it. The handler hands it over in place of a file dialog.
        /// </summary>
        string file = "";

        public ViopTests()
        {
            viop.FileNameRequest += (s, e) => e.PathAndFileName = file;
        }

        OptionsValue[] Rows()
        {
            return Field<FlowLayoutPanel>(viop, "flowLayoutPanel1").Controls.Cast<OptionsValue>().ToArray();
        }

        string[] Shown()
        {
            return Rows().Select(r => r.GetTitle() + "=" + r.GetValue()).ToArray();
        }

        /// <summary>
        /// The module type must be chosen before the read, since it decides which rows and bytes
        /// apply.
        /// </summary>
        void Get(int moduleType)
        {
            viop.SelectValue(moduleType);
            Click(viop, "bnGetFromSafeTrak_Click_1");
        }

        /// <summary>
        /// Numeric rows need an int. Any other value type throws on the cast.
        /// </summary>
        static void Edit(OptionsValue row, object value)
        {
            foreach (Control c in row.Controls)
            {
                if (c is ComboBox) ((ComboBox)c).SelectedItem = value;
                if (c is NumericUpDown) ((NumericUpDown)c).Value = (int)value;
            }
        }

        [Fact]
        public void GetCurrentValuesForEachModuleType()
        {
            Get(0);
            Assert.Equal(new[] { "Warning Volume=Medium", "Minimum Speed (km/h)=60", "Lane Departure Warning=Enabled", "Turn Signal Input=Left", "Camera Height (mm)=1500" }, Shown());
            Get(1);
            Assert.Equal(new[] { "Fleet Code=42", "Display Units=Imperial" }, Shown().Take(2));
            Assert.Equal(7, Rows().Length);
        }

        [Fact]
        public void WriteNewValuesChangesTheModulesBlocks()
        {
            Get(1);
            OptionsValue[] rows = Rows();
            Edit(rows[0], 7);
            Edit(rows[2], "High");
            Edit(rows[4], "Disabled");
            Edit(rows[5], "Both");
            Edit(rows[6], 2000);
            // No answers the prompt that follows the write.
            using (Boxes boxes = new Boxes(DialogResult.No))
            {
                Click(viop, "bnWriteValuesSafeTrak_Click_1");
                Assert.StartsWith("Options Written to SafeTrak", boxes.Texts.Single());
            }
            byte[] block = File.ReadAllBytes(StatePath("viop.bin"));
            // 2000 from row 6 lands as 0x07 0xD0, high byte first.
            Assert.Equal(new byte[] { 3, 60, 0x60, 0x07, 0xD0 }, block.Take(5));
            Assert.Equal(0x11, block[5]);  // no item claims it: kept
            // The Fleet Code goes to the customer block, not the VIOP block.
            Assert.Equal(7, File.ReadAllBytes(StatePath("viop_cust.bin"))[0]);
            Assert.Equal("Warning Volume=High", Shown()[2]);
        }

        [Fact]
        public void FileRoundTripAndTheShorterFileAfterTheLonger()
        {
            Get(1);
            file = Path.Combine(Work, "options.eSt3");
            using (Boxes boxes = new Boxes())
                Click(viop, "bnWriteValuesFile_Click_1");
            // An .eSt3 file holds the customer block followed by the VIOP block.
            Assert.Equal(File.ReadAllBytes(StatePath("viop_cust.bin")).Concat(File.ReadAllBytes(StatePath("viop.bin"))), File.ReadAllBytes(file));
            Click(viop, "bnGetFromFile_Click_1");
            Assert.Equal(7, Rows().Length);

            byte[] st3 = File.ReadAllBytes(StatePath("viop.bin"));
            // An .st3 file holds only the VIOP block. A first byte of 1 reads back as Low.
            st3[0] = 1;
            file = Path.Combine(Work, "options.st3");
            File.WriteAllBytes(file, st3);
            viop.SelectValue(0);
            Click(viop, "bnGetFromFile_Click_1");
            Assert.Equal("Warning Volume=Low", Shown()[0]);
            file = Path.Combine(Work, "again.st3");
            using (Boxes boxes = new Boxes())
                Click(viop, "bnWriteValuesFile_Click_1");
            // The shorter file is written without the customer bytes left from the longer one.
            Assert.Equal(st3, File.ReadAllBytes(file));
        }

        [Fact]
        public void BytesNoItemOfTheNewTypeClaimsPassThrough()
        {
            // ST3+ claims VIOP byte 2 and customer byte 1; ST4 claims neither.
            Get(1);
            Get(2);
            using (Boxes boxes = new Boxes(DialogResult.No))
                Click(viop, "bnWriteValuesSafeTrak_Click_1");
            Assert.Equal(60, File.ReadAllBytes(StatePath("viop.bin"))[1]);
            Assert.Equal(42, File.ReadAllBytes(StatePath("viop_cust.bin"))[0]);
        }

        [Fact]
        public void MistakesAreReported()
        {
            using (Boxes boxes = new Boxes())
            {
                // With no rows read yet, both writes fail.
                Click(viop, "bnWriteValuesSafeTrak_Click_1");
                Click(viop, "bnWriteValuesFile_Click_1");
                Assert.StartsWith("Incorrect number of configuration options", boxes.Texts[0]);
                Assert.Equal("Unable To Write VIOP Options To File", boxes.Texts[1]);
            }
            string ini = Path.Combine(Work, "ST3_VIOP_Config.ini");
            // Restored in finally so later tests find the ini.
            File.Move(ini, ini + ".away");
            try
            {
                using (Boxes boxes = new Boxes())
                {
                    Get(0);
                    Assert.Equal("Configuration File Not Found!!", boxes.Texts[0]);
                }
            }
            finally
            {
                File.Move(ini + ".away", ini);
            }
        }

        [Fact]
        public void FailedEncodingLeavesTheFileAlone()
        {
            // ST3 rows and bytes, then the ST3+ type, whose 45 bytes they can't fill.
            Get(0);
            viop.SelectValue(1);
            file = Path.Combine(Work, "kept.st3");
            File.WriteAllText(file, "kept");
            using (Boxes boxes = new Boxes())
            {
                Click(viop, "bnWriteValuesFile_Click_1");
                Assert.StartsWith("Unable To Encode!!", boxes.Texts.Single());
            }
            Assert.Equal("kept", File.ReadAllText(file));
        }

        [Fact]
        public void NumberOnTheLastByteIsRead()
        {
            string ini = Path.Combine(Work, "ST3_VIOP_Config.ini");
            File.Copy(ini, ini + ".away");
            try
            {
                // StartByte counts from 1, so 29 reads block index 28.
                File.WriteAllText(ini, File.ReadAllText(ini + ".away").Replace("MaxItemCount=5", "MaxItemCount=6")
                    + "\r\n[ST3_Item6]\r\nTitle=Last Byte\r\nType=1\r\nMin=0\r\nMax=255\r\nStartByte=29\r\nStartBit=0\r\nSize=8\r\n");
                Get(0);
                Assert.Equal("Last Byte=" + File.ReadAllBytes(StatePath("viop.bin"))[28], Shown().Last());
            }
            finally
            {
                File.Delete(ini);
                File.Move(ini + ".away", ini);
            }
        }

        [Fact]
        public void EachItemTypeEncodesIntoItsBits()
        {
            object[] two = { "Off", "On" }, four = { "A", "B", "C", "D" };
            // Bit positions count from the left. Option D is index 3, binary 11, so two bits at
            // position 1 turn 10100000 into 11100000.
            Assert.Equal("11100000", new OptionsValue(3, "bits", "D", four, 0, 1, 2, 0).New_Value("10100000", 1));
            Assert.Equal("00000011", new OptionsValue(3, "byte", "D", four, 0, 0, 8, 2).New_Value("11111111", 1));
            Assert.Equal("00000001", new OptionsValue(1, "bit", "On", two, 0, 7, 1, 0).New_Value("00000000", 1));
            OptionsValue number = new OptionsValue("number", 2000, 500, 3000, 3, 0, 16, 1);
            Assert.Equal(2, number.Number_Of_Bytes);
            // 2000 is 0x07D0. The second argument picks the item's byte, counting from 1.
            Assert.Equal(new[] { "00000111", "11010000" }, new[] { number.New_Value("00000000", 1), number.New_Value("00000000", 2) });
        }
    }
}
