using System;
using System.Windows.Forms;

namespace FensaRix.Controls
{
    /// <summary>
    /// Number entry with OK and Cancel, the sibling of ucComboEntry.
    /// </summary>
    public class ucTextEntry : UserControl
    {
        private string prvTitle = "";
        private NumericUpDown nudValue;
        private Button bnOk;
        private Button bnCancel;

        public ucTextEntry()
        {
            nudValue = new NumericUpDown();
            nudValue.SetBounds(0, 2, 136, 21);
            bnOk = new Button();
            bnOk.Text = "OK";
            bnOk.SetBounds(136, 0, 32, 24);
            bnOk.Click += new EventHandler(bnOk_Click);
            bnCancel = new Button();
            bnCancel.Text = "X";
            bnCancel.SetBounds(168, 0, 32, 24);
            bnCancel.Click += new EventHandler(bnCancel_Click);
            this.Controls.Add(nudValue);
            this.Controls.Add(bnOk);
            this.Controls.Add(bnCancel);
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Size = new System.Drawing.Size(200, 24);
        }

        public string Title
        {
            get { return prvTitle; }
            set
            {
                // Null is stored as an empty string, so Title never returns null.
                if (value == null) { prvTitle = ""; }
                else { prvTitle = value; }
            }
        }

        public int Minimum
        {
            // NumericUpDown holds a decimal. The cast truncates any fractional part.
            get { return (int)nudValue.Minimum; }
            // Raising Minimum above the current value moves the value up to the new Minimum.
            set { nudValue.Minimum = value; }
        }

        public int Maximum
        {
            get { return (int)nudValue.Maximum; }
            set { nudValue.Maximum = value; }
        }

        public int Value
        {
            get { return (int)nudValue.Value; }
            // The value is clamped because NumericUpDown.Value throws ArgumentOutOfRangeException
            // outside the range. With Minimum 0 and Maximum 100, setting 150 stores 100.
            set { nudValue.Value = Math.Max(nudValue.Minimum, Math.Min(nudValue.Maximum, value)); }
        }

        public void Display()
        {
            nudValue.Focus();
            this.Visible = true;
        }

        public event DisplayControlErrorDelegate DisplayControlError;
        private void ShowError(string pText)
        {
            if (DisplayControlError != null) { DisplayControlError(this, new ControlErrorEventArgs(pText.Trim())); }
        }

        public event EntryControlCompleteDelegate EntryControlComplete;
        private void ControlComplete(bool pOk)
        {
            if (EntryControlComplete != null)
            {
                // Completion is raised before the control hides, so handlers still see it visible.
                if (pOk) { EntryControlComplete(this, new EntryControlCompleteEventArgs(DialogResult.OK)); }
                else { EntryControlComplete(this, new EntryControlCompleteEventArgs(DialogResult.Cancel)); }
            }
        }

        private void bnCancel_Click(object sender, EventArgs e)
        {
            ControlComplete(false);
            this.Visible = false;
        }

        private void bnOk_Click(object sender, EventArgs e)
        {
            if (nudValue.Text.Trim() == "") { ShowError("Invalid value."); }
            ControlComplete(true);
            this.Visible = false;
        }
    }
}
