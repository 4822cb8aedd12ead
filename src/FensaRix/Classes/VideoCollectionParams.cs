using System;
using System.IO;                        // for StreamWriter, et al
using System.Text;                      // for StringBuilder
using System.Windows.Forms;             // for Control, et al
using System.Xml;                       // for XmlDocument, et al

namespace FensaRix.Classes
{
	public class AppGlobal
	{
		public static string	StartupPath()
		{
			return System.Windows.Forms.Application.StartupPath;
		}
		
		/// <summary>
		/// All four dialog helpers trim the text and are owned by pForm, which keeps them on top of
		/// that form.
		/// </summary>
		public static void		ErrMsg(Form	pForm,	string	pText)
		{
			MessageBox.Show((IWin32Window)	pForm,
				            pText.Trim(),
				           	"Error",
						    MessageBoxButtons.OK,
						    MessageBoxIcon.Warning);
		}
		
		public static void		AlertMsg(Form	pForm,	string	pText)
		{
			MessageBox.Show((IWin32Window)	pForm,
				            pText.Trim(),
				           	"Attention",
						    MessageBoxButtons.OK,
						    MessageBoxIcon.Asterisk);
		}
		
		/// <summary>
		/// Button2 makes No the default, so pressing Enter does not confirm.
		/// </summary>
		public static DialogResult		YesNoMsg(Form	pForm,	string	pText)
		{
			return MessageBox.Show((IWin32Window)	pForm,
				            pText.Trim(),
				           	"Attention",
						    MessageBoxButtons.YesNo,
						    MessageBoxIcon.Question,
						    MessageBoxDefaultButton.Button2);				
		}
		
		/// <summary>
		/// Button3 makes Cancel the default.
		/// </summary>
		public static DialogResult		YesNoCancelMsg(Form	pForm,	string	pText)
		{
			return MessageBox.Show((IWin32Window)	pForm,
				            pText.Trim(),
				           	"Attention",
						    MessageBoxButtons.YesNoCancel,
						    MessageBoxIcon.Question,
						    MessageBoxDefaultButton.Button3);				
		}
		
		/// <summary>
		/// The value is only assigned when it changes, so EnabledChanged handlers don't fire
		/// needlessly.
		/// </summary>
		public static void		DisableControl(Control	pCtrl)
		{
			if (true == pCtrl.Enabled)
				pCtrl.Enabled = false;
		}
		
		public static void		EnableControl(Control	pCtrl)
		{
			if (false == pCtrl.Enabled)
				pCtrl.Enabled = true;
		}
		
		/// <summary>
		/// The text is only assigned when it differs, so TextChanged handlers don't fire
		/// needlessly.
		/// </summary>
		public static void		SetControlText(Control	pCtrl,	string pText)
		{
			if (pCtrl.Text != pText)
				pCtrl.Text = pText;
		}
		
		/// <summary>
		/// The box text is rewritten even when the range check fails. For example, " +007 " becomes
		/// "7". Returns true only when min &lt;= value &lt;= max.
		/// </summary>
		public static bool		ValidateIntegerValue(TextBox	txt,	int	min,	int	max)
		{
			int		dx;
			
			// Value present?
			txt.Text = txt.Text.Trim();
			
			if ("" == txt.Text)
				return false;
			
			// Convert to integer.
			try
			{
				dx = Convert.ToInt32(txt.Text, 10);
			}
			catch
			{
				// Any parse failure, including overflow beyond int range, counts as invalid and
				// leaves the trimmed text in place.
				return false;
			}

			// Make sure text is identical to "[+-]\d*"

			txt.Text = dx.ToString();
			
			// Make sure it falls between the requested values.
			if (dx < min)
				return false;
			
			if (dx > max)
				return false;
				
			return true;
		}
		
		/* MoveListToClipboard
		 * 
		 * Places the list items into the clipboard, separated by newlines.
		*/
		public static int		MoveListToClipboard(ListBox	lb)
		{
			StringBuilder 		sb = null;
			int					dx;
			
			if (lb.Items.Count < 1)
				return 1;
			
			sb = new StringBuilder();
			
			for (dx = 0; dx < lb.Items.Count; dx++)
			{
				// The separator goes before every item except the first, so there is no trailing
				// newline.
				if (0 != dx)
					sb.Append("\r\n");
				
				sb.Append((string)lb.Items[dx]);
			}
			
			Clipboard.SetText(sb.ToString(), TextDataFormat.Text);
			
			return 0;
		}
		
		/// <summary>
		/// Returns 1 when the box is empty, and 0 otherwise.
		/// </summary>
		public static int		MoveTextToClipboard(TextBox	tb)
		{
			if ("" == tb.Text)
				return 1;
			
			Clipboard.SetText(tb.Text, TextDataFormat.Text);
			
			return 0;
		}
		
		
		/// <summary>
		/// Returns 1 for an empty list, and 2 for a blank path or a file that cannot be opened. An
		/// existing file is overwritten.
		/// </summary>
		public static int		MoveListToFile(ListBox	lb,	string	pPathAndFileName)
		{
			string				s = "";
			StreamWriter		f = null;
			int					dx;
			
			if (lb.Items.Count < 1)
				return 1;
			
			if ("" == pPathAndFileName.Trim())
				return 2;
			
			// open output file...
			try
			{
				f = new StreamWriter(pPathAndFileName.Trim());
			}
			catch
			{
				return 2;
			}
			
			// Write each line; the file is closed even when a write fails.
			try
			{
				for (dx = 0; dx < lb.Items.Count; dx++)
				{
					s = (string)lb.Items[dx];
					f.WriteLine(s);
				}
			}
			finally
			{
				// Close
				f.Close();
			}
			
			return 0;
		}
		
		/// <summary>
		/// Uses the same return codes as MoveListToFile. The text is written exactly as it is,
		/// without a final newline.
		/// </summary>
		public static int		MoveTextToFile(TextBox	tb,	string	pPathAndFileName)
		{
			StreamWriter		f = null;
			
			if ("" == tb.Text)
				return 1;
			
			if ("" == pPathAndFileName.Trim())
				return 2;
			
			// open output file...
			try
			{
				f = new StreamWriter(pPathAndFileName.Trim());
			}
			catch
			{
				return 2;
			}
			
			// Write; the file is closed even when the write fails.
			try
			{
				f.Write(tb.Text);
			}
			finally
			{
				// Close
				f.Close();
			}
			
			return 0;
		}
	}
	
	/*
	* Class: VideoCollectionParams
	* 
	* Contains the parameters for a given video collection run.
	* These are:
	*   -  Path:              path of where the files will written when done collecting.
	*   -  Filename Prefix:   Alias given to the session.
	*   -  Capture length:    Length of the collection in seconds.
	*                         
 */
	
	public class VideoCollectionParams
	{
		public string		Path;
		public string		Prefix;
		public int			CaptureLength;
		
		/// <summary>
		/// The defaults are the startup folder, no prefix and a capture length of 10 seconds. Load
		/// keeps these for any element it does not find.
		/// </summary>
		public VideoCollectionParams()
		{
			Path = AppGlobal.StartupPath();
			Prefix = "";
			CaptureLength = 10;
		}
		
		/// <summary>
		/// Builds a yyyyMMdd_HHmmss stamp from local time. For example, 15:05:09 on the ninth day
		/// of a month ends "09_150509".
		/// </summary>
		public void			GenPrefix()
		{
			// The clock is read once, so every field comes from the same moment.
			DateTime now = DateTime.Now;
			Prefix = now.Year.ToString("0000");
			Prefix += now.Month.ToString("00");
			Prefix += now.Day.ToString("00");
			Prefix += "_";
			Prefix += now.Hour.ToString("00");
			Prefix += now.Minute.ToString("00");
			Prefix += now.Second.ToString("00");
		}
		
		/* Load
		 * 
		 * Loads the parameters from a saved XML file.
		 */
		public bool			Load(string	pPathAndFile)
		{
			XmlDocument	doc = null;
			XmlNode		node = null;
			
			if (false == System.IO.File.Exists(pPathAndFile.Trim()))
				return false;
			
			doc = new XmlDocument();
			// A null resolver means loading never fetches external DTDs or entities.
			doc.XmlResolver = null;
			
			try
			{
				doc.Load(pPathAndFile.Trim());
			}
			catch
			{
				return false;
			}
			
			// Correct sub-root element?
			node = doc.DocumentElement;
			
			if (node.Name.Trim().ToLower() != "config")
				return false;
			
			if (null == node.ChildNodes)
				return false;
			
			if (node.ChildNodes.Count < 1)
				return false;
			
			// Get the videocollectionparams element (what we traverse)
			node	= node.ChildNodes[0];
			
			if (node.Name.Trim().ToLower() != "videocollectionparams")
				return false;
			
			if (null == node.ChildNodes)
				return false;
			
			if (node.ChildNodes.Count < 1)
				return false;
			
			node = node.ChildNodes[0];
			
			while (null != node)
			{
				// Element names are matched case-insensitively, unknown elements are skipped, and
				// a later duplicate overwrites an earlier one.
				if ("path" == node.Name.Trim().ToLower())
				{
					Path = node.InnerText.Trim();
					
					// A blank path falls back to the startup folder rather than staying empty.
					if ("" == Path)
						Path = AppGlobal.StartupPath();
				}
				
				if ("prefix" == node.Name.Trim().ToLower())
				{
					Prefix = node.InnerText.Trim();
				}
				
				if ("capturelength" == node.Name.Trim().ToLower())
				{
					try
					{
						CaptureLength = Convert.ToInt32(node.InnerText.Trim(), 10);
					}
					catch
					{
						// A non-numeric or overflowing length resets to 10, not to the previous
						// value.
						CaptureLength = 10;
					}
				}
				
				node = node.NextSibling;
			}
			
			// The result is true even if none of the three elements were present.
			return true;
		}
		
		/* Save
		 * 
		*/
		public bool			Save(string	pPathAndFile)
		{
			XmlDocument		doc = null;
			XmlNode			node = null;
			XmlNode			root = null;
			XmlNode			next = null;
			
			// Reinitialize & create XML document
			doc = new XmlDocument();
			doc.LoadXml("<?xml version='1.0' encoding='UTF-8'?><config></config>");
			root = doc.DocumentElement;
			
			// create children elements
			next = doc.CreateElement("videocollectionparams");
			root.AppendChild(next);
			
			node = doc.CreateElement("path");
			node.InnerText = Path;
			next.AppendChild(node);
			
			node = doc.CreateElement("prefix");
			node.InnerText = Prefix;
			next.AppendChild(node);
			
			node = doc.CreateElement("capturelength");
			node.InnerText = CaptureLength.ToString();
			next.AppendChild(node);
			
			// close up and save file
			doc.AppendChild(root);
			
			// A failure to delete is ignored here. Save itself reports any failure to write by
			// returning false.
			if (true == System.IO.File.Exists(pPathAndFile.Trim()))
			{
				try
				{
					System.IO.File.Delete(pPathAndFile.Trim());
				}
				catch
				{
				}
			}
			
			try
			{
				doc.Save(pPathAndFile.Trim());
			}
			catch
			{
				return false;
			}
			
			return true;
		}
		
		public int	CalculateFrames()
		{
			return 0;
		}
		
		public int	CalculateSize()
		{
			return 0;
		}
	}
}
