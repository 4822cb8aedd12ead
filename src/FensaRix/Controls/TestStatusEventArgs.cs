/*
 * Carries one InTest flag for a test status event, false by default.
 */
using System;

namespace FensaRix.Controls
{
	public class TestStatusEventArgs : EventArgs
	{
		public bool InTest = false;

		public TestStatusEventArgs() {}

		public TestStatusEventArgs(bool pInTest)
		{
			InTest = pInTest;
		}
	}
}
