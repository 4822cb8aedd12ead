/*
 * Holds a trimmed text value and mirrors it into an optional bound control. It also shows an
 * activity glyph in a second control, which advances on every set of Text, so each update is
 * visible even when the value repeats.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Windows.Forms;

namespace FensaRix.Controls
{
    public class DataElement
    {
        private string prvText = "";
        /// <summary>
        /// Counts sets of Text modulo 8. Values 0 to 7 map to |, /, -, \, |, /, -, \, so the glyph
        /// turns twice per cycle.
        /// </summary>
        private int prvSpin = 0;
        private Control prvCtrlText = null;
        private Control prvCtrlSpinner = null;
        public string Text
        {
            get
            {
                return this.prvText;
            }
            set
            {
                // Null is stored as empty text, so the getter never returns null.
                if (value == null)
                {
                    prvText = "";
                }
                else
                {
                    prvText = value.Trim();
                }
                prvSpin++;
                if (prvSpin > 7)
                {
                    prvSpin = 0;
                }
                if (prvCtrlText != null)
                {
                    prvCtrlText.Text = this.prvText;
                }
                if (prvCtrlSpinner != null)
                {
                    prvCtrlSpinner.Text = SpinnerTextValue();
                }
            }
        }

        public string Spinner
        {
            get
            {
                return SpinnerTextValue();
            }
        }
        public Control CtrlText
        {
            get
            {
                return prvCtrlText;
            }
            // Binding a control pushes the current text into it at once, without advancing the
            // spinner.
            set
            {
                prvCtrlText = value;
                if (prvCtrlText != null)
                {
                    prvCtrlText.Text = this.prvText;
                }
            }
        }

        public Control CtrlSpinner
        {
            get
            {
                return prvCtrlSpinner;
            }
            set
            {
                prvCtrlSpinner = value;
                if (prvCtrlSpinner != null)
                {
                    prvCtrlSpinner.Text = SpinnerTextValue();
                }
            }
        }
        private string SpinnerTextValue()
        {
            // Values 0 and 4 fall through to "|".
            if (prvSpin == 1 || prvSpin == 5)
            {
                return "/";
            }
            else if (prvSpin == 2 || prvSpin == 6)
            {
                return "-";
            }
            else if (prvSpin == 3 || prvSpin == 7)
            {
                return "\\";
            }
            return "|";
        }
    }
}
