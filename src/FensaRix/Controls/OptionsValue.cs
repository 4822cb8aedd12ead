using System;
using System.Windows.Forms;

namespace FensaRix.Controls
{
    /// <summary>
    /// One VIOP option row: its title, the module's current value and an editor for the new
    /// value. Type 0 is a bit field and type 2 a whole byte, both chosen from a list; type 1 is a
    /// number of 8 or 16 bits within min..max.
    /// </summary>
    public class OptionsValue : UserControl
    {
        private int prvType;
        private int prvStartBit;
        private int prvSize;
        private string prvTitle = "";
        private string prvCurrentText = "";
        private Label lblTitle;
        private Label lblCurrent;
        private ComboBox cboNewValue;
        private NumericUpDown nudNewValue;

        /// <summary>
        /// Index of the option's first byte in the combined option image.
        /// </summary>
        public int The_Byte;

        /// <summary>
        /// 2 for a 16-bit option, else 1.
        /// </summary>
        public int Number_Of_Bytes;

        /// <summary>
        /// A number option (type 1).
        /// </summary>
        public OptionsValue(string title, int value, int min, int max, int theByte, int startBit, int size, int type)
            : this(title, value.ToString(), theByte, startBit, size, type)
        {
            nudNewValue = new NumericUpDown();
            nudNewValue.Minimum = Math.Min(min, value);
            nudNewValue.Maximum = Math.Max(max, value);
            nudNewValue.Value = value;
            AddEditor(nudNewValue);
        }

        /// <summary>
        /// A list option (type 0 or 2); index is the current entry of options.
        /// </summary>
        public OptionsValue(int index, string title, string currentText, object[] options, int theByte, int startBit, int size, int type)
            : this(title, currentText, theByte, startBit, size, type)
        {
            cboNewValue = new ComboBox();
            cboNewValue.DropDownStyle = ComboBoxStyle.DropDownList;
            cboNewValue.Items.AddRange(options);
            cboNewValue.SelectedIndex = index;
            AddEditor(cboNewValue);
        }

        private OptionsValue(string title, string currentText, int theByte, int startBit, int size, int type)
        {
            prvTitle = title;
            prvCurrentText = currentText;
            The_Byte = theByte;
            prvStartBit = startBit;
            prvSize = size;
            prvType = type;
            Number_Of_Bytes = (size == 16) ? 2 : 1;

            lblTitle = new Label();
            lblTitle.Text = title;
            lblTitle.SetBounds(0, 4, 320, 20);
            lblCurrent = new Label();
            lblCurrent.Text = currentText;
            lblCurrent.SetBounds(326, 4, 150, 20);
            this.Controls.Add(lblTitle);
            this.Controls.Add(lblCurrent);
            this.Size = new System.Drawing.Size(636, 26);
        }

        private void AddEditor(Control pEditor)
        {
            pEditor.SetBounds(481, 2, 150, 21);
            this.Controls.Add(pEditor);
        }

        public string GetTitle()
        {
            return prvTitle;
        }

        /// <summary>
        /// The module's current value as shown.
        /// </summary>
        public string GetValue()
        {
            return prvCurrentText;
        }

        /// <summary>
        /// The 8-character binary byte (leftmost character = bit 0 of StartBit) with this row's new
        /// value put in; for 16 bits part 1 is the high byte and part 2 the low byte.
        /// </summary>
        public string New_Value(string binaryByte, int part)
        {
            int lValue = (prvType == 1) ? (int)nudNewValue.Value : cboNewValue.SelectedIndex;
            if (prvType == 2)
                return Convert.ToString(lValue & 0xFF, 2).PadLeft(8, '0');
            if (prvType == 1)
            {
                if (Number_Of_Bytes == 2 && part == 1)
                    lValue >>= 8;
                return Convert.ToString(lValue & 0xFF, 2).PadLeft(8, '0');
            }
            string lBits = Convert.ToString(lValue, 2).PadLeft(prvSize, '0');
            return binaryByte.Substring(0, prvStartBit) + lBits.Substring(lBits.Length - prvSize)
                + binaryByte.Substring(prvStartBit + prvSize);
        }
    }
}
