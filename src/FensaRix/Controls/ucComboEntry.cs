using System;
using System.Windows.Forms;

namespace FensaRix.Controls
{
    public partial class ucComboEntry : UserControl
    {
        /// <summary>
        /// -1 means no value is chosen. Combo item 0 is a placeholder, so combo index = prvIndex +
        /// 1.
        /// </summary>
        private int prvIndex = -1;
        private string prvTitle = "";
        public ucComboEntry()
        {
            InitializeComponent();
        }
        public string Title
        {
            get { return prvTitle; }
            set
            {
                // A null title is stored as an empty string, so Title never returns null.
                if (value == null) { prvTitle = ""; }
                else { prvTitle = value; }
            }
        }
        public string[] Values
        {
            get { return prvValues; }
            set
            {
                prvValues = value;
                // A new value list clears the old selection, because the old index may not fit the
                // new list.
                prvIndex = -1;
            }
        }
        public int Index
        {
            get { return prvIndex; }
            set
            {
                // Not range-checked here. Display turns an index past the end of the list back
                // into -1.
                prvIndex = value;
            }
        }
        public void Display()
        {
            int i = 0;
            cboValue.BeginUpdate();
            cboValue.Items.Clear();
            // The placeholder at position 0 shifts every value down by one.
            cboValue.Items.Add("Select Value*");
            if (prvValues != null) 
            {
                for (i = 0; i < prvValues.Length; i++)
                {
                    cboValue.Items.Add(prvValues[i].Trim());
                }
            }
            cboValue.EndUpdate(); 
            // If the list is missing or the index is past its end, the placeholder is shown
            // instead. Example: prvIndex 2 selects combo item 3.
            if (prvValues == null) { prvIndex = -1; }
            else if (prvIndex >= prvValues.Length) { prvIndex = -1; }
            cboValue.SelectedIndex = prvIndex + 1;
            cboValue.Focus();
            this.Visible = true;
        }

        private string[] prvValues;
        /***************************************************************************
         * Notifies when there is any error
         ***************************************************************************/
        public event DisplayControlErrorDelegate DisplayControlError;
        private void ShowError(string pText)
        {
            // The error text is trimmed before it is passed on. No event is raised if nobody is
            // subscribed.
            if (DisplayControlError != null) { DisplayControlError(this, new ControlErrorEventArgs(pText.Trim())); }
        }
        /***************************************************************************
         * Notifies when the wizard entry control is completed
         ***************************************************************************/
        public event EntryControlCompleteDelegate EntryControlComplete;
        private void ControlComplete(bool pOk)
        {
            if (EntryControlComplete != null)
            {
                if (pOk) { EntryControlComplete(this, new EntryControlCompleteEventArgs(DialogResult.OK)); }
                else { EntryControlComplete(this, new EntryControlCompleteEventArgs(DialogResult.Cancel)); }
            }
        }
        private void bnCancel_Click(object sender, EventArgs e)
        {
            // Cancel reports DialogResult.Cancel and leaves Index unchanged.
            ControlComplete(false);
            this.Visible = false;
        }
        private void bnOk_Click(object sender, EventArgs e)
        {
            // The placeholder is refused and the control stays open for another choice.
            if (cboValue.SelectedIndex < 1) { ShowError("Invalid selection."); return; }
            // Converts back from combo position. Item 3 gives Index 2.
            prvIndex = cboValue.SelectedIndex - 1;
            ControlComplete(true);
            this.Visible = false;
        }
    }
}
