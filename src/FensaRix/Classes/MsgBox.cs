using System.Windows.Forms;

namespace FensaRix.Classes
{
    /// <summary>
    /// Message boxes for CyclopsFlashProc, built on AppGlobal's.
    /// </summary>
    public static class MsgBox
    {
        /// <summary>
        /// Style 0 tells and returns 0. Style 1 asks: 1 = Yes (send this file), 2 = No (skip it),
        /// 3 = Cancel (stop).
        /// </summary>
        public static int CustomMessage(string text, int style)
        {
            if (style != 1)
            {
                AppGlobal.AlertMsg(null, text);
                return 0;
            }
            switch (AppGlobal.YesNoCancelMsg(null, text))
            {
                case DialogResult.Yes:
                    return 1;
                case DialogResult.No:
                    return 2;
                default:
                    return 3;
            }
        }
    }
}
