using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using SAfeDMs;
using SAfeData;
using FensaRix.Classes;

namespace FensaRix.Controls
{
    public partial class ucDiagnostics : UserControl
    {
        private IContainer components;
        public bool m_bHwConnected;
        private int prvTestMode;
        private string m_sPath = "";
        private string m_sConfigFile = "";
        private string m_sSection = "ST3_Item";
        private int m_iCurrentSafeTrakSelection;

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        #region update-test-status-event

        public event UpdateTestStatusDelegate UpdateTestStatus;
        #endregion

        #region control-error-delegate
        public event DisplayControlErrorDelegate DisplayControlError;
        #endregion

        #region file-name-request-event

        public event FileNameRequestDelegate FileNameRequest;
        #endregion

        #region module-type-delegate
        public event ModuleTypeDelegate ModuleTypeEvent;
        #endregion

        public ucDiagnostics()
        {
            InitializeComponent();
            // The working directory is captured once here. Later directory changes do not move the
            // configuration files, while the file dialogs start at AppGlobal.StartupPath().
            m_sPath = System.IO.Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Changing the index raises cbSafeTrakType_SelectedIndexChanged, which reloads the test
        /// list and raises ModuleTypeEvent.
        /// </summary>
        public void SelectValue(int index)
        {
            cbSafeTrakType.SelectedIndex = index;
        }

        /// <summary>
        /// With no subscriber, the message is dropped without notice.
        /// </summary>
        private void ShowError(string pText)
        {
            if (DisplayControlError != null)
            {
                DisplayControlError(this, new ControlErrorEventArgs(pText.Trim()));
            }
        }

        private void SignalTestStatus(bool pInTest)
        {
            if (UpdateTestStatus != null)
            {
                UpdateTestStatus(this, new TestStatusEventArgs(pInTest));
            }
        }

        private string GetFileNameOpen()
        {
            FileNameRequestEventArgs lEventData = new FileNameRequestEventArgs();
            if (FileNameRequest != null)
            {
                lEventData.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                lEventData.FilterIndex = 1;
                lEventData.DefaultExtension = "TXT";
                lEventData.InitialFileName = "*.txt";
                lEventData.InitialPath = AppGlobal.StartupPath();
                lEventData.SaveFile = false;
                lEventData.Title = "Open Log File";
                FileNameRequest(this, lEventData);
                return lEventData.PathAndFileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// An empty result means the request was not answered or no name was chosen; SaveToFile
        /// then returns without writing.
        /// </summary>
        private string GetFileNameSave()
        {
            FileNameRequestEventArgs lEventData = new FileNameRequestEventArgs();
            if (FileNameRequest != null)
            {
                lEventData.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                lEventData.FilterIndex = 1;
                lEventData.DefaultExtension = "TXT";
                lEventData.InitialFileName = "*.txt";
                lEventData.InitialPath = AppGlobal.StartupPath();
                lEventData.SaveFile = true;
                lEventData.Title = "Save Log File";
                FileNameRequest(this, lEventData);
                return lEventData.PathAndFileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Return code 1 means the list was empty and 2 means the copy failed. Any other value
        /// produces no message.
        /// </summary>
        private void SaveToClipboard(ListBox lb)
        {
            int lRet = 0;

            lRet = AppGlobal.MoveListToClipboard(lb);
            if (lRet == 1)
            {
                ShowError("Nothing to save to Windows Clipboard.");
            }

            if (lRet == 2)
            {
                ShowError("Unable to save data to Windows Clipboard.");
            }
        }

        private void SaveToFile(ListBox lb)
        {
            int lRet = 0;
            string lFile = "";

            lFile = GetFileNameSave();
            if (lFile == "")
            {
                return;
            }

            lRet = AppGlobal.MoveListToFile(lb, lFile);
            if (lRet == 1)
            {
                ShowError("Nothing to save to file.");
            }
            if (lRet == 2)
            {
                ShowError("Unable to save data to file.");
            }
        }

        private void FillTestList()
        {
            cboTest.Items.Clear();
            cboTest.Items.Add("*Select DM7 Test ID*");
            try
            {
                StringBuilder lStr = new StringBuilder();
                lStr.Capacity = 512;

                //--------------------------------------------------------------
                //	See if the configuration file is reachable.  
                //--------------------------------------------------------------
                try
                {
                    // The file is opened only to check that it can be reached and is closed at
                    // once. The return in the catch leaves the method before the final
                    // SelectedIndex assignment, so only the placeholder is listed.
                    System.IO.FileStream lFile =  System.IO.File.Open(m_sConfigFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    lFile.Close();
                }
                catch
                {
                    string msgTitle = "FensaRix";

                    if (Data.CheckLimitedVersion())
                    {
                        msgTitle = "OnLane Video";
                    }

                    MessageBox.Show("Configuration File Not Found!!", msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                //--------------------------------------------------------------
                //	Get the maximum number of items.
                //--------------------------------------------------------------
                GetPrivateProfileString(
                    "MaxItem",
                    "Count",
                    "0",
                    lStr,
                    (uint)lStr.Capacity,
                    m_sConfigFile);

                // A missing section or key yields the default "0", so the loop is skipped and only
                // the placeholder remains. Non-numeric text throws and reaches the outer "Unable
                // To Parse" handler.
                uint lMaxItems = (uint)Convert.ToInt32(lStr.ToString(), 10);

                //--------------------------------------------------------------
                //	Add each item into the list String.
                //--------------------------------------------------------------
                for(uint i = 1; i <= lMaxItems; i++)
                {
                    //----------------------------------------------------------
                    //	Make the full item name.
                    //----------------------------------------------------------
                    string lItemTitle = "";
                    string lTestId = "";
                    string lIsVisible = "";
                    StringBuilder lOut = new StringBuilder();
                    lOut.Capacity = 512;
                    string lKey = "Visible";
                    // Sections are the prefix plus a 1-based index, e.g. "ST3_Item1" through
                    // "ST3_Item<Count>" for the ST3 file.
                    string lSheet = string.Format("{0}{1}",m_sSection,i);
                   
                    // The default is "0", so an item without a Visible key is hidden. Only the
                    // exact text "1" lists the item.
                    GetPrivateProfileString(
                        lSheet,
                        lKey,
                        "0",
                        lOut,
                        (uint)lOut.Capacity,
                        m_sConfigFile);

                    lIsVisible = lOut.ToString();

                    if (lIsVisible == "1")
                    {
                        //-------------------------------------------------
                        //	Get the test id.
                        //-------------------------------------------------
                        lKey = "Test_Id";
                        
                        // lOut is reused; each call overwrites the buffer, and values longer than
                        // the capacity are cut short by the API. A missing Test_Id shows as "0".
                        GetPrivateProfileString(
                            lSheet,
                            lKey,
                            "0",
                            lOut,
                            (uint)lOut.Capacity,
                            m_sConfigFile);

                        lTestId = lOut.ToString();

                        //-------------------------------------------------
                        //	Get the title.
                        //-------------------------------------------------
                        lKey = "Title";

                        GetPrivateProfileString(
                            lSheet,
                            lKey,
                            "0",
                            lOut,
                            (uint)lOut.Capacity,
                            m_sConfigFile);

                        lItemTitle = lTestId + " - " + lOut.ToString();

                        cboTest.Items.Add(lItemTitle);
                    }
                }
            }
            catch
            {
                string msgTitle = "FensaRix";

                if (Data.CheckLimitedVersion())
                {
                    msgTitle = "OnLane Video";
                }

                MessageBox.Show("Unable To Parse - Invalid Configuration File!!", msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            cboTest.SelectedIndex = 0;

            return;
        }

        private void DM1Read()
        {
            object[] lInfo;

            // These five buttons stay disabled until timActive_Tick re-enables them, which blocks
            // a second request while one is pending.
            bnDM1ClearFaults.Enabled = false;
            bnDM1ReadFaults.Enabled = false;
            bnActiveClear.Enabled = false;
            bnActiveSaveFile.Enabled = false;
            bnActiveSaveClipboard.Enabled = false;

            try
            {
                // Results are appended, so repeated reads accumulate until Clear Log empties the
                // list. A failure is reported, and the buttons are still re-enabled by the timer.
                lInfo = (object[])DMs.GetDM1();

                lbActive.Items.AddRange(lInfo);

                if (lbActive.Items.Count > 0)
                {
                    lbActive.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                ShowError("Unable to read active faults. " + e.Message);
            }

            // The buttons come back only on the next timActive tick. Its interval is not set in
            // the designer, so the Windows Forms default applies.
            timActive.Enabled = true;
        }

        private void DM11Clear()
        {
            bnDM1ClearFaults.Enabled = false;
            bnDM1ReadFaults.Enabled = false;
            bnActiveClear.Enabled = false;
            bnActiveSaveFile.Enabled = false;
            bnActiveSaveClipboard.Enabled = false;

            try
            {
                DMs.SetDM11();
            }
            catch (Exception e)
            {
                ShowError("Unable to clear active faults. " + e.Message);
            }

            timActive.Enabled = true;
        }

        private void DM2Read()
        {
            object[] lInfo;

            bnDM2ClearFaults.Enabled = false;
            bnDM2ReadFaults.Enabled = false;
            bnPrevClear.Enabled = false;
            bnPrevSaveFile.Enabled = false;
            bnPrevSaveClipboard.Enabled = false;

            try
            {
                // This read appends to lbPrev and is re-enabled by timPrev in the same way as the
                // active-fault read.
                lInfo = DMs.GetDM2();
                lbPrev.Items.AddRange(lInfo);
                if (lbPrev.Items.Count > 0)
                {
                    lbPrev.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                ShowError("Unable to read previous faults. " + e.Message);
            }

            timPrev.Enabled = true;
        }

        private void DM3Clear()
        {
            bnDM2ClearFaults.Enabled = false;
            bnDM2ReadFaults.Enabled = false;
            bnPrevClear.Enabled = false;
            bnPrevSaveFile.Enabled = false;
            bnPrevSaveClipboard.Enabled = false;

            try
            {
                DMs.SetDM3();
            }
            catch (Exception e)
            {
                ShowError("Unable to clear previous faults. " + e.Message);
            }

            timPrev.Enabled = true;
        }

        private void DM1SaveClipboard()
        {
            SaveToClipboard(lbActive);
        }

        private void DM1SaveFile()
        {
            SaveToFile(lbActive);
        }

        private void DM1ClearLog()
        {
            lbActive.Items.Clear();
        }

        private void DM2SaveClipboard()
        {
            SaveToClipboard(lbPrev);
         }

        private void DM2SaveFile()
        {
            SaveToFile(lbPrev);
        }

        private void DM2ClearLog()
        {
            lbPrev.Items.Clear();
        }

        private void TestExecute()
        {
            string lSelectedText = "";
            int lStartPos = 0;

            // Index 0 is the "*Select DM7 Test ID*" placeholder and -1 means no selection, so both
            // are rejected.
            if (cboTest.SelectedIndex < 1)
            {
                ShowError("Invalid selection for DM7 Test ID.");
                cboTest.Focus();
                return;
            }

            lSelectedText = (string)cboTest.Items[cboTest.SelectedIndex];
            
            //----------------------------------------------------------------------
            // See if there is a dash for the separator
            //----------------------------------------------------------------------
            lStartPos = lSelectedText.IndexOf('-');

            //----------------------------------------------------------------------
            // Look for a space as a separator
            //----------------------------------------------------------------------
            if (lStartPos < 0)
            {
                // A space is the fallback separator. With neither a dash nor a space, the whole
                // item text is parsed as the id.
                lStartPos = lSelectedText.IndexOf(' ');
            }

            if (lStartPos > -1)
            {
                lSelectedText = lSelectedText.Substring(0, lStartPos);
            }

            lSelectedText = lSelectedText.Trim();
            if (lSelectedText == "")
            {
                ShowError("Bad / invalid value for DM7 Test ID.");
                cboTest.Focus();
                return;
            }

            try
            {
                // Non-digit text or a value beyond the int range throws here and is reported as a
                // bad id. No buttons have been disabled yet at this point.
                prvTestMode = Convert.ToInt32(lSelectedText, 10);
            }
            catch
            {
                ShowError("Bad / invalid value for DM7 Test ID.");
                cboTest.Focus();
                return;
            }

            bnTestClear.Enabled = false;
            bnTestExec.Enabled = false;
            bnTestSaveClipboard.Enabled = false;
            bnTestSaveFile.Enabled = false;

            try
            {
                // Unlike the fault reads, each test run replaces the previous result rather than
                // appending to it.
                lbTest.Items.Clear();

                string lResults = "";
                // Test ids 57 to 60 inclusive are never sent to GetDM7; a fixed text is listed in
                // their place. Only ids outside that range are cast to ushort and sent.
                if (prvTestMode < 57 || prvTestMode > 60)
                {
                    lResults = DMs.GetDM7((ushort)prvTestMode);
                }
                else
                {
                    lResults = "Unused Test Ids!!";
                }

                lbTest.Items.Add(lResults);
            }

            catch(Exception e)
            {
                string msgTitle = "FensaRix";

                if (Data.CheckLimitedVersion())
                {
                    msgTitle = "OnLane Video";
                }


                MessageBox.Show(e.Message, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            // After a failed test too, so the test buttons come back.
            timTest.Enabled = true;
        }

        private void TestSaveClipboard()
        {
            SaveToClipboard(lbTest);
        }

        private void TestSaveFile()
        {
            SaveToFile(lbTest);
        }

        private void TestClearLog()
        {
            lbTest.Items.Clear();
        }

        private void MoveControls()
        {
            int iTop = 0, iLeft = 0, iHeight = 0, iWidth = 0;

            iWidth = gbDTC.Width;
            iHeight = gbTests.Top + gbTests.Height;

            // With the designer sizes (control 624x694, gbDTC width 608, gbTests bottom
            // 417+199=616), iTop = 347-308 = 39 and iLeft = 312-304 = 8.
            iTop = (this.Height / 2) - (iHeight / 2);
            iLeft = (this.Width / 2) - (iWidth / 2);

            //--------------------------------------------------------------
            //	Keep a small margin when there is not enough room 
            //	for centering.
            //--------------------------------------------------------------
            if (iLeft < 8) iLeft = 8;
            if (iTop < 8) iTop = 8;

            this.gbSafeTrakType.Top = iTop;
            // The type box is centred on the whole control and does not get the 8 px margin clamp.
            this.gbSafeTrakType.Left = (this.Width / 2) - (gbSafeTrakType.Width / 2);

            gbDTC.Top = iTop + gbSafeTrakType.Height + 5;
            gbDTC.Left = iLeft;

            // gbTests is stacked below gbDTC with a 5 px gap, matching the 5 px gap between the
            // type box and gbDTC.
            gbTests.Top = iTop + gbSafeTrakType.Height + gbDTC.Height + 10;
            gbTests.Left = iLeft;
        }

        private void bnDM1ReadFaults_Click(object sender, EventArgs e)
        {
            // m_bHwConnected is true only for the duration of the synchronous call and is cleared
            // afterwards, even if the call reports an error.
            SetHwConnected(true);
            DM1Read();
            SetHwConnected(false);
        }

        private void bnDM11ClearFaults_Click(object sender, EventArgs e)
        {
            SetHwConnected(true);
            DM11Clear();
            SetHwConnected(false);
        }

        private void bnDM2ReadFaults_Click(object sender, EventArgs e)
        {
            SetHwConnected(true);
            DM2Read();
            SetHwConnected(false);
        }

        private void bnDM3ClearFaults_Click(object sender, EventArgs e)
        {
            SetHwConnected(true);
            DM3Clear();
            SetHwConnected(false);
        }

        private void bnActiveSaveClipboard_Click(object sender, EventArgs e)
        {
            DM1SaveClipboard();
        }

        private void bnActiveSaveFile_Click(object sender, EventArgs e)
        {
            DM1SaveFile();
        }

        private void bnActiveClear_Click(object sender, EventArgs e)
        {
            DM1ClearLog();
        }

        private void bnPrevSaveClipboard_Click(object sender, EventArgs e)
        {
            DM2SaveClipboard();
        }

        private void bnPrevSaveFile_Click(object sender, EventArgs e)
        {
            DM2SaveFile();
        }

        private void bnPrevClear_Click(object sender, EventArgs e)
        {
            DM2ClearLog();
        }

        private void bnTestSaveClipboard_Click(object sender, EventArgs e)
        {
            TestSaveClipboard();
        }

        private void bnTestSaveFile_Click(object sender, EventArgs e)
        {
            TestSaveFile();
        }

        private void bnTestClear_Click(object sender, EventArgs e)
        {
            TestClearLog();
        }

        private void bnTestExec_Click(object sender, EventArgs e)
        {
            // TestExecute also disables this button. It is re-enabled directly here after the call
            // returns, whether or not the test ran.
            bnTestExec.Enabled = false;
            SetHwConnected(true);
            TestExecute();
            SetHwConnected(false);
            bnTestExec.Enabled = true;
        }

        private void cboTest_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void timActive_Tick(object sender, EventArgs e)
        {
            timActive.Enabled = false;

            bnDM1ClearFaults.Enabled = true;
            bnDM1ReadFaults.Enabled = true;
            bnActiveClear.Enabled = true;
            bnActiveSaveFile.Enabled = true;
            bnActiveSaveClipboard.Enabled = true;
        }

        private void timPrev_Tick(object sender, EventArgs e)
        {
            timPrev.Enabled = false;

            bnDM2ClearFaults.Enabled = true;
            bnDM2ReadFaults.Enabled = true;
            bnPrevClear.Enabled = true;
            bnPrevSaveFile.Enabled = true;
            bnPrevSaveClipboard.Enabled = true;
        }

        private void timTest_Tick(object sender, EventArgs e)
        {
            timTest.Enabled = false;

            bnTestClear.Enabled = true;
            bnTestExec.Enabled = true;
            bnTestSaveClipboard.Enabled = true;
            bnTestSaveFile.Enabled = true;
        }

        private void ucDiagnostics_Load(object sender, EventArgs e)
        {
            // The path and section must be set before the list is filled, because FillTestList
            // reads both.
            SetConfigurationFilePath();
            FillTestList();
            MoveControls();
            bnDM1ReadFaults.Focus();
        }

        private void ucDiagnostics_Resize(object sender, EventArgs e)
        {
            MoveControls();
        }

        private void cbSafeTrakType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox lCb = (ComboBox)sender;
            int iSelectedIndex = 0;

            // -1 occurs when the text is typed rather than picked; the current module type is then
            // kept.
            if(lCb.SelectedIndex != -1)
            {
                iSelectedIndex = lCb.SelectedIndex;

                m_iCurrentSafeTrakSelection = iSelectedIndex;

                SetConfigurationFilePath();
                FillTestList();

                // This is raised only after the test list has been reloaded for the new type.
                if(ModuleTypeEvent != null)
                {
                    ModuleTypeEvent(iSelectedIndex);
                }
            }
        }

        /// <summary>
        /// An index outside 0 to 2 leaves the previous file and section in place. The initial
        /// selection of 0 matches the field defaults.
        /// </summary>
        private void SetConfigurationFilePath()
        {
            switch(m_iCurrentSafeTrakSelection)
            {
                case 0:
                    m_sConfigFile = m_sPath + @"\ST3_Diagnostic_Config.ini";
                    m_sSection = "ST3_Item";
                    break;
                case 1:
                    m_sConfigFile = m_sPath + @"\ST3+_Diagnostic_Config.ini";
                    m_sSection = "ST3_Plus_Item";
                    break;
                case 2:
                    m_sConfigFile = m_sPath + @"\ST4_Diagnostic_Config.ini";
                    m_sSection = "ST4_Item";
                    break;
            }
        }

        
    }
}
