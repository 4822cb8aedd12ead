using System;
using System.Windows.Forms;
using FensaRix.Forms;

namespace FensaRix
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{
			Application.EnableVisualStyles();
			// Must be called before any window is created.
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new frmMain(Args));
		}
	}
}
