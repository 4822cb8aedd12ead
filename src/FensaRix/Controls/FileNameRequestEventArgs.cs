/*
 * Holds the settings of a file name request: the SaveFile flag, filter, FilterIndex (1 by
 * default), start folder, file name and title. Neither constructor sets PathAndFileName or
 * DefaultExtension, so both stay empty until assigned.
 */
using System;


namespace FensaRix.Controls
{
	public class FileNameRequestEventArgs : EventArgs
	{
		public bool SaveFile = false;
		public string Filter = "";
		public int FilterIndex = 1;
		public string InitialPath = "";
		public string InitialFileName = "";
		public string PathAndFileName = "";
		public string DefaultExtension = "";
		public string Title = "";

		public FileNameRequestEventArgs() { }

		public FileNameRequestEventArgs( bool pSaveFile, string pFilter, int pFilterIndex, string pInitialPath, string pInitialFileName, string pTitle)
		{
			SaveFile = pSaveFile;
			Filter = pFilter;
			FilterIndex = pFilterIndex;
			InitialPath = pInitialPath;
			InitialFileName = pInitialFileName;
			Title = pTitle;
		}
	}
}
