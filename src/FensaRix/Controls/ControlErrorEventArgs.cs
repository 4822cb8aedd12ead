/*
 * Carries the message of a control error event, empty unless given.
 */
using System;

namespace FensaRix.Controls
{
	public class ControlErrorEventArgs : EventArgs
	{
		public string Text = "";

		public ControlErrorEventArgs() { }

		public ControlErrorEventArgs(string pText)
		{
			Text = pText;
		}
	}
}
