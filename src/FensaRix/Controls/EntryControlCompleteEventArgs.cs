/*
 * Reports how an entry control finished as a DialogResult, which stays Cancel unless a result is
 * passed in.
 */
using System;
using System.Windows.Forms;

namespace FensaRix.Controls
{
	public class EntryControlCompleteEventArgs : EventArgs
	{
		public DialogResult Result = DialogResult.Cancel;

		public EntryControlCompleteEventArgs() {}

		public EntryControlCompleteEventArgs(DialogResult pResult)
		{
			Result = pResult;
		}
	}
}
