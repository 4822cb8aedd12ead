using System;
using System.Windows.Forms;
using FensaRix.Classes;
using FensaRix.Controls;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;
using System.Runtime.InteropServices.ComTypes;
using System.Linq;
using System.Reflection;

namespace FensaRix.Forms
{
    public partial class frmMain : Form
    {
        /***************************************************************************
* Enumeration defined for Version
***************************************************************************/
        public enum VERSION
        {
            FULL_VERSION,
            ONLANE_VIDEO_VERSION,
            FENSARIX_LITE_VERSION,
            MAX_VERSION
        };
        /// <summary>
        /// This default decides which pages exist. Field initializers run before the constructor
        /// body, so InitializeComponent already sees this value. The designer only creates the tab
        /// pages and controls that belong to this edition.
        /// </summary>
        public VERSION m_enumVersion = VERSION.ONLANE_VIDEO_VERSION;
        public frmMain(string[] Args)
        {
            /***************************************************************************
             * Constructor of the main form
             ***************************************************************************/
            InitializeComponent();

            // A first argument of "1" (surrounding spaces ignored) turns on logging. Checking the
            // length first keeps an empty argument list from being indexed.
            if ((Args.GetLength(0) != 0) && (Args[0].Trim() == "1")) 
            { 
                //if log required, call enable log only 
                ucVDR1.EnableLog(); 
                Commands.EnableLog();
            }

            //write version to config.ini
            WritePrivateProfileString("CONFIG", "LimitedVersion", m_enumVersion.ToString(), m_sConfigPath);

            // Only controls created for this edition are hooked. Controls that belong to other
            // editions are never created here and stay null.
            switch (m_enumVersion)
            {
                /***************************************************************************
                * case defined for Fensarix lite version
                ***************************************************************************/
                case VERSION.FENSARIX_LITE_VERSION:
                    ucDiagnostics1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    break;
                /***************************************************************************
                * case defined for Full version
                ***************************************************************************/
                case VERSION.FULL_VERSION:
                    ucDiagnostics1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    ucImages1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    ucMonitor1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    ucVIOP1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    ucCalibration1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    ucDebug1.FileNameRequest += new FileNameRequestDelegate(Control_FileNameRequest);
                    break;
                /***************************************************************************
               * Default case
               ***************************************************************************/
                default: 
                    {
                        try
                        {
                            // OpenExisting throws if no mutex with this name exists. This edition
                            // therefore starts only when another process has already created it.
                            // Otherwise it shows a message and exits with code 0.
                            System.Threading.Mutex mMutex = System.Threading.Mutex.OpenExisting("{82F1091B-CA75-43BD-B1E1-C870612D5A57}");
                        }
                        catch (System.Threading.WaitHandleCannotBeOpenedException wEx)
                        {
                            MessageBox.Show("Unable to load application since not started from TOOLBOX Main Screen.", "OnLaneVideo");
                            Environment.Exit(0);
                        }
                        break;
                    }
            }
            /***************************************************************************
           * UCgeneral event registration
           ***************************************************************************/
            ucGeneral1.DisplayControlError += new DisplayControlErrorDelegate(Control_DisplayControlError);
            // ucGeneral1 exists in every edition, so it is registered above. These pages exist
            // only in the editions listed.
            switch (m_enumVersion)
            {
                /***************************************************************************
                * UC Diagnostics, Images and Monitor registration of DisplayControlError event
                ***************************************************************************/
                case VERSION.FULL_VERSION:
                    ucDiagnostics1.DisplayControlError += new DisplayControlErrorDelegate(Control_DisplayControlError);
                    ucImages1.DisplayControlError += new DisplayControlErrorDelegate(Control_DisplayControlError);
                    ucMonitor1.DisplayControlError += new DisplayControlErrorDelegate(Control_DisplayControlError);
                    break;
                /***************************************************************************
                * case for FensaRix Lite version
                ***************************************************************************/
                case VERSION.FENSARIX_LITE_VERSION:
                    ucDiagnostics1.DisplayControlError += new DisplayControlErrorDelegate(Control_DisplayControlError);
                    break;
            }
            /***************************************************************************
            * Window title according to the version
            ***************************************************************************/
            if ((m_enumVersion == VERSION.FULL_VERSION) || (m_enumVersion == VERSION.FENSARIX_LITE_VERSION))
            {
                this.Text = "FensaRix      v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            else
            {
               
                this.Text = "OnLane Video    v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        /// <summary>
        /// Built from the working directory when the class is first used, not from the executable's
        /// folder. The constructor writes the edition here before the form loads.
        /// </summary>
        public static string m_sConfigPath = System.IO.Directory.GetCurrentDirectory() + "\\config.ini";
        /// <summary>
        /// Returns true if any page that exists in this edition reports a hardware connection. The
        /// Selecting handler uses this to block page changes.
        /// </summary>
        private bool GetConnectedStatus()
        {
            /***************************************************************************
             * Function to check whether any tab page is connected to the hardware
             ***************************************************************************/
            bool ConnStatus = false;
            // General and VDR exist in every edition, so they are checked before the
            // edition-specific pages.
            if (ucGeneral1.m_bHwConnected)
            {
                ConnStatus = true;
            }
            else if (ucVDR1.m_bHwConnected)
            {
                ConnStatus = true;
            }
            /***************************************************************************
            * case for Full version and check its tab pages
             ***************************************************************************/
            switch (m_enumVersion)
            {

                case VERSION.FULL_VERSION:
                    if (ucMonitor1.m_bHwConnected)
                        ConnStatus = true;
                    else if (ucImages1.m_bHwConnected)
                        ConnStatus = true;
                    else if (ucVIOP1.m_bHwConnected)
                        ConnStatus = true;
                    else if (ucCalibration1.m_bHwConnected)
                        ConnStatus = true;
                    else if (ucDebug1.m_bHwConnected)
                        ConnStatus = true;
                    else if (ucDiagnostics1.m_bHwConnected)
                        ConnStatus = true;
                    break;
                /***************************************************************************
             * case for FensaRix Lite version and check its tab pages
             ***************************************************************************/
                case VERSION.FENSARIX_LITE_VERSION:
                    if (ucDiagnostics1.m_bHwConnected)
                        ConnStatus = true;
                    break;
            }
            return ConnStatus;
        }
        /// <summary>
        /// Index 1 is the page right after General. In the full edition that is the Bus Monitor; in
        /// the OnLane Video edition, which has only General and VDR, it is VDR.
        /// </summary>
        private const int TAB_AFTER_GENERAL = 1;

        /// <summary>
        /// No CharSet is given, so the strings are marshalled as ANSI. The call writes the key into
        /// the named section of the ini file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern long WritePrivateProfileString(string lpSection, string lpKeyName, string lpValue, string lpFilePath);

        private void ucGeneral1_Load(object sender, EventArgs e)
        {
        }

        
        /***************************************************************************
         * Loading the Main Form
         ***************************************************************************/
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Calls a constructor to initialize the object.
            Classes.IniFile ini = new Classes.IniFile("config.ini");
            // Only the OnLane Video edition opens on the second page. The other editions keep the
            // designer's index 0.
            if (m_enumVersion == VERSION.ONLANE_VIDEO_VERSION)
            {
                /***************************************************************************
                 * For Onlane video the default tab selection is the tab
                 * following the General tab.
                 ***************************************************************************/
                tcMain.SelectedIndex = TAB_AFTER_GENERAL;           
            }
        }
        #region Events from Controls
        private void Control_DisplayControlError(object sender, ControlErrorEventArgs e)
        {
            /***************************************************************************
            * Invokes when control sends out an error event
            ***************************************************************************/
            AppGlobal.ErrMsg(this, e.Text); //shows the text 
        }
        /// <summary>
        /// Fills the shared dialog from the request and writes the chosen path back into the event
        /// args. An empty PathAndFileName tells the requesting page that the user cancelled. Every
        /// dialog property is set again on each call, so values from an earlier request never carry
        /// over.
        /// </summary>
        private void Control_FileNameRequest(object sender, FileNameRequestEventArgs e)
        {
            /***************************************************************************
            * Invokes when control ask for a file to open or save
            ***************************************************************************/
            if (e.SaveFile)
            {/***************************************************************************
                 * frame save file dialog box
               ***************************************************************************/
                
                saveFileDialog1.DefaultExt = e.DefaultExtension; //gets the file name extension
                saveFileDialog1.FileName = e.InitialFileName; //gets the initial file name selected by the file dialog box
                saveFileDialog1.Filter = e.Filter; //gets the file type the save file dialog box displays
                saveFileDialog1.FilterIndex = e.FilterIndex; //gets the index of the filter currently selected in the save file dialog box
                saveFileDialog1.InitialDirectory = e.InitialPath; //gets the initial directory displayed by the save file dialog box
                saveFileDialog1.Title = e.Title; //gets the file dialog title
                // Shown modally, owned by this form.
                if (saveFileDialog1.ShowDialog(this) != DialogResult.OK)
                {/***************************************************************************
                * show save file dialog box 
               ***************************************************************************/
                    e.PathAndFileName = "";
                }
                else
                {
                    e.PathAndFileName = saveFileDialog1.FileName;
                }
            }
            else
            {/***************************************************************************
                 * frame open file dialog box
               ***************************************************************************/
                openFileDialog1.DefaultExt = e.DefaultExtension; //gets the file name extension
                openFileDialog1.FileName = e.InitialFileName; //gets the file name selected by the file dialog box
                openFileDialog1.Filter = e.Filter; //gets the file type the open file dialog box displays
                openFileDialog1.FilterIndex = e.FilterIndex; //gets the index of the filter currently selected in the open file dialog box
                openFileDialog1.InitialDirectory = e.InitialPath; //gets the initial directory displayed by the open file dialog box
                openFileDialog1.Title = e.Title;//gets the file dialog title
                if (openFileDialog1.ShowDialog(this) != DialogResult.OK)
                {/***************************************************************************
               * show open file dialog box 
              ***************************************************************************/ 
                    e.PathAndFileName = "";
                }
                else
                {
                    e.PathAndFileName = openFileDialog1.FileName;
                }
            }
        }
        /// <summary>
        /// Same contract as file requests: an empty SelectedPath means the user cancelled.
        /// MakeDirectory decides whether the New Folder button is offered.
        /// </summary>
        private void Control_DirectoryRequest(object sender, DirectoryRequestEventArgs e)
        {
            folderBrowserDialog1.Description = e.Title;
            folderBrowserDialog1.SelectedPath = e.InitialPath;
            folderBrowserDialog1.ShowNewFolderButton = e.MakeDirectory;
            if (folderBrowserDialog1.ShowDialog(this) != DialogResult.OK)
            {
                e.SelectedPath = "";
            }
            else
            {
                e.SelectedPath = folderBrowserDialog1.SelectedPath;
            }
        }
        #endregion
        
        /***************************************************************************
         * Function prevents tab switching while a connection is in progress
         ***************************************************************************/
        private void tcMain_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // While any page is talking to the hardware, every switch is warned of and cancelled,
            // so the page being left stays in front with its header.
            if (GetConnectedStatus())
            {
                String sTitle = "FensaRix";
                // The message title follows SAfeData's own limited-version check, not
                // m_enumVersion.
                if (SAfeData.Data.CheckLimitedVersion())
                {/***************************************************************************
                 * Display Version as OnlaneVideo For limited version
                ***************************************************************************/
                    sTitle = "OnLane Video";
                }/***************************************************************************
                 * Message Box is displayed if connection is in progress
                 ***************************************************************************/
                MessageBox.Show("CAN communication is in progress, Please wait for it to complete (or)" +
                    " 'Stop' the communication to switch between other Tabs", sTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;/***************************************************************************
                 * Stay on the tab page being left. Mono marks the clicked header while the
                 * message is shown and does not repaint it when the change is cancelled.
                ***************************************************************************/
                tcMain.Invalidate();
            }
        }
        /***************************************************************************
         * Passes the selected SafeTrak type on to the other tab pages
         ***************************************************************************/
        private void SafeTrakTypeChanged(int index)
        {
            // Raised by a page's ModuleTypeEvent and passed on to every page of this edition,
            // including the page that raised it. Pages that do not exist in the edition are
            // skipped.
            switch (m_enumVersion)
            {
                case VERSION.FENSARIX_LITE_VERSION:
                    ucDiagnostics1.SelectValue(index);
                    break;
                case VERSION.FULL_VERSION:
                    ucVIOP1.SelectValue(index);
                    ucCalibration1.SelectValue(index);
                    ucMonitor1.SelectValue(index);
                    ucImages1.SelectValue(index);
                    ucDiagnostics1.SelectValue(index);
                    break;
            }
        }
    }
}
