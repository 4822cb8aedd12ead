/*
 * Holds a folder request's title, start path and MakeDirectory flag, plus a SelectedPath field
 * that both constructors leave empty.
 */
using System;

namespace FensaRix.Controls
{
	public class DirectoryRequestEventArgs : EventArgs
	{
		public bool MakeDirectory = false;
		public string InitialPath = "";
		public string SelectedPath = "";
		public string Title = "";

		public DirectoryRequestEventArgs() { }

		public DirectoryRequestEventArgs(string pInitialPath, string pTitle, bool pMakeDirectory)
		{
			Title = pTitle;
			InitialPath = pInitialPath;
			MakeDirectory = pMakeDirectory;
		}
	}
}
