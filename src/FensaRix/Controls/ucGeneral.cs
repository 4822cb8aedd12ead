using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SAfeData;
using FensaRix.Classes;
using Microsoft.Win32;

namespace FensaRix.Controls
{
    /// <summary>
    /// displays general controls including current system values
    /// </summary>
    public partial class ucGeneral : UserControl
    {
        #region 'variable declarations
        public bool bLaunchAppComplete;

        public event UpdateTestStatusDelegate UpdateTestStatus;
        public event DisplayControlErrorDelegate DisplayControlError;

        /// <summary>
        /// defines object to store status
        /// </summary>
        private string m_sResetStatus = "";
        public bool m_bHwConnected;
        /// <summary>
        /// defines object to store key file path
        /// </summary>
        private string m_sPath = "";

        /// <summary>
        /// enum to store BAUD Rate Value
        /// </summary>
        public enum BAUD_RATES
        {
            BAUD_RATE_125 = 0,
            BAUD_RATE_250,
            BAUD_RATE_500,
            BAUD_RATE_1000,
            /// <summary>
            /// MAX_ITEM is the item count used as a loop bound, not a real item.
            /// </summary>
            MAX_ITEM
        }

        /// <summary>
        /// enum to store Can Device 
        /// </summary>
        public enum CAN_DEVICES
        {
            DEVICE_PUMA = 0,
            DEVICE_CAN,
            MAX_ITEM
        };

        /// <summary>
        /// enum to store HW Item
        /// </summary>
        public enum HW_ITEMS
        {
            HW_ITEM_ECU = 0,
            HW_ITEM_DSP,
            HW_ITEM_VIOP,
            HW_ITEM_CAL,
            MAX_ITEM
        };
        #endregion

        #region Constructor

        /// <summary>
        /// config.ini is resolved against the working directory at construction time, not the
        /// executable's folder.
        /// </summary>
        public ucGeneral()
        {
            InitializeComponent();
            //Get the absolute path of Key file(config.ini) which contain Device and DeviceID.
            this.m_sPath = Directory.GetCurrentDirectory() + @"\config.ini";
            // The RP1210 INI files are read from this Windows folder.
            m_sSysRoot = System.Environment.GetEnvironmentVariable("SystemRoot");
        }

        #endregion

        #region Error Manual
        /// <summary>
        /// Show Error Message
        /// </summary>
        /// <param name="pText">text to be shown</param>
        private void ShowError(string pText)
        {
            if (this.DisplayControlError != null)
            {
                // pText must not be null, since Trim is called on it. Nothing is shown when no
                // handler is attached.
                this.DisplayControlError(this, new ControlErrorEventArgs(pText.Trim()));
            }
        }
        #endregion

        #region Event Manual
        /// <summary>
        /// Handles the event for showing update test status
        /// </summary>
        /// <param name="pInTest">test status</param>
        private void SignalTestStatus(bool pInTest)
        {
            if (this.UpdateTestStatus != null)
            {
                this.UpdateTestStatus(this, new TestStatusEventArgs(pInTest));
            }
        }
        #endregion

        #region 'Other manual subs or functions
        /// <summary>
        /// movecontrols
        /// </summary>
        private void MoveControls()
        {
            int sngTop;
            int sngLeft;

            // Centres gbMain with an 8-pixel minimum margin. At the designer size 665x524 with a
            // 589x511 box, top comes out 6 and is raised to 8, and left is 38.
            sngTop = (this.Height / 2) - (gbMain.Height / 2);
            sngLeft = (this.Width / 2) - (gbMain.Width / 2);

            if (sngTop < 8)
            {
                sngTop = 8;
            }
            if (sngLeft < 8)
            {
                sngLeft = 8;
            }

            gbMain.Top = sngTop;
            gbMain.Left = sngLeft;
        }

        /// <summary>
        /// retrieve or clear HW Part Number and display on LCD
        /// </summary>
        /// <param name="sStatus"></param>
        /// <param name="sErrMsg"> </param>
        /// <param name="enumHwItem"></param>
        private void Get_PN_With_Status(string sStatus, string sErrMsg, ucGeneral.HW_ITEMS enumHwItem)
        {
            // sStatus and sErrMsg are value copies, so failure text reaches only the status line.
            // A failure disconnects, but GetPN still tries the next item. Each call adds exactly
            // one status line.
            try
            {
                // A value outside these four cases updates no label but still logs the success
                // text.
                switch (enumHwItem)
                {
                    case HW_ITEMS.HW_ITEM_ECU:
                        lblECU.Text = Data.Get_ECU_Part_Number();
                        break;

                    case HW_ITEMS.HW_ITEM_DSP:
                        lblDSP.Text = Data.Get_DSP_Part_Number();
                        break;

                    case HW_ITEMS.HW_ITEM_VIOP:
                        lblVIOP.Text = Data.Get_VIOP_Part_Number();
                        break;

                    case HW_ITEMS.HW_ITEM_CAL:
                        lblCal.Text = Data.Get_CAL_Part_Number();
                        break;
                }
            }
            catch (Exception ex)
            {
                Data.Disconnect();
                sErrMsg += ex.Message;
                sStatus = sErrMsg;
            }
            finally
            {
                lbStatus.Items.Add(sStatus);
            }
        }

        /// <summary>
        /// make call to read part number, is OnLane or Full 
        /// </summary>
        private void GetPN()
        {
            this.bnClearAll.Enabled = false;
            this.bnGetPart.Enabled = false;
            this.bnGetSerial.Enabled = false;
            this.SignalTestStatus(true);  //testing
            // Cleared once, so the four results below build up as four status lines.
            lbStatus.Items.Clear();

            Get_PN_With_Status("ECU Part Number retrieved successfully!!", "ECU Exception: ", ucGeneral.HW_ITEMS.HW_ITEM_ECU);
            Get_PN_With_Status("DSP Part Number retrieved successfully!!", "DSP Exception: ", ucGeneral.HW_ITEMS.HW_ITEM_DSP);
            Get_PN_With_Status("VIOP Part Number retrieved successfully!!", "VIOP Exception: ", ucGeneral.HW_ITEMS.HW_ITEM_VIOP);
            Get_PN_With_Status("CAL Part Number retrieved successfully!!", "CAL Exception: ", ucGeneral.HW_ITEMS.HW_ITEM_CAL);

            this.SignalTestStatus(false); //testing complete
            this.bnClearAll.Enabled = true;
            this.bnGetPart.Enabled = true;
            this.bnGetSerial.Enabled = true;
        }

        /// <summary>
        /// gets serial number, ok for both OnLane and Full
        /// </summary>
        private void GetSN()
        {
            this.bnClearAll.Enabled = false;
            this.bnGetPart.Enabled = false;
            this.bnGetSerial.Enabled = false;
            this.SignalTestStatus(true);  //testing

            string sStatus = "ECU Serial Number retrieved successfully!!";
            try
            {
                lblSN.Text = Data.Get_ECU_Serial_Number();
            }
            catch (Exception ex)
            {
                sStatus = "Exception: ";
                sStatus += ex.Message;
            }
            finally
            {
                // Only the single serial-number result is kept in the list.
                lbStatus.Items.Clear();
                lbStatus.Items.Add(sStatus);
            }
            this.SignalTestStatus(false); //testing complete
            this.bnClearAll.Enabled = true;
            this.bnGetPart.Enabled = true;
            this.bnGetSerial.Enabled = true;
        }

        /// <summary>
        /// clears all Part Number and Serial Number info
        /// </summary>
        private void ClearAll()
        {
            lblCal.Text = "";
            lblVIOP.Text = "";
            lblDSP.Text = "";
            lblECU.Text = "";
            lblSN.Text = "";
        }

        /// <summary>
        /// stores the hardware connection state
        /// </summary>
        /// <param name="bHwConnected">connection state</param>
        private void SetHwConnected(bool bHwConnected)
        {
            m_bHwConnected = bHwConnected;
        }

        #endregion





        #region Button Events
        /// <summary>
        /// moves the controls when the control is resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucGeneral_Resize(object sender, EventArgs e)
        {
            MoveControls();
        }

        /// <summary>
        /// calls MoveControlls on loading the graphic user interface
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event</param>
        private void ucGeneral_Load(object sender, EventArgs e)
        {
            MoveControls();
            // Order matters: the adapter lists must exist before CheckRegistryForKey matches the
            // registry vendor against them.
            UpdateCanDeviceList();
            UpdateCanBaudRate();
            CheckRegistryForKey();
            // Set last. Until then cbCanDeviceIdSelect_SelectedIndexChanged ignores selection
            // changes made while the lists are filled.
            bLaunchAppComplete = true;
        }

        /// <summary>
        /// used to get part number omn click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnGetPart_Click(object sender, EventArgs e)
        {
            // m_bHwConnected is true only while the hardware calls below run.
            this.SetHwConnected(true);
            lblCal.Text = "";
            lblVIOP.Text = "";
            lblDSP.Text = "";
            lblECU.Text = "";

            this.GetPN();
            this.SetHwConnected(false);
        }

        /// <summary>
        /// event handler for serial number result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnGetSerial_Click(object sender, EventArgs e)
        {
            this.SetHwConnected(true);
            lblSN.Text = "";
            this.GetSN();
            this.SetHwConnected(false);
        }

        /// <summary>
        /// event handler for clearing all part and 
        /// serial numbers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnClearAll_Click(object sender, EventArgs e)
        {
            this.ClearAll();
            lbStatus.Items.Clear();
        }

        /// <summary>
        /// event handler for DSP reset
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnResDSP_Click(object sender, EventArgs e)
        {
            SetHwConnected(true);
            // The single byte is passed by ref, and its value after the call is shown as the DSP's
            // answer.
            byte[] bData = new byte[1];
            bData[0] = 0;
            string sStatus = "Init";

            this.bnResDSP.Enabled = false;
            lbStatus.Items.Clear();
            try
            {
                Commands.Send(1, "reboot", ref bData);
                sStatus = string.Format("Response from DSP on Reset Command: {0}", bData[0]);

            }
            catch (Exception ex)
            {
                sStatus = "Exception: ";
                sStatus += ex.Message;
            }
            finally
            {
                lbStatus.Items.Add(sStatus);
            }
            this.bnResDSP.Enabled = true;
            SetHwConnected(false);
        }

        /// <summary>
        /// used to reset system
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnResSys_Click(object sender, EventArgs e)
        {
            Display_WaitInfo();
            // Running ResetSystem from a short timer tick, not directly, lets the message loop
            // paint the wait message before the reset blocks the UI thread.
            timResetSystem.Interval = 100;
            timResetSystem.Enabled = true;
        }

        /// <summary>
        /// event handler for system reset done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tim_SystemResetUpdate(object sender, EventArgs e)
        {
            // Disabled first so each arming of the timer produces exactly one tick.
            timResetSystem.Enabled = false;
            // The timer interval doubles as the state of the reset sequence. 100 means Reset
            // System was just pressed and the reset must start, and 15000 means the wait for the
            // boot has run out. Any other interval, such as the 1000 set after a failed reset,
            // does nothing here.
            if (timResetSystem.Interval == 100)
            {
                this.ResetSystem();
            }
            else if (timResetSystem.Interval == 15000)
            {
                Data.m_bResetTimeout = true;
                this.UpdateStatus_ResetComplete();
            }
        }
        #endregion

        #region "Reset PC Tool"
        private void UpdateStatus_ResetComplete()
        {
            lbStatus.Items.Clear();
            lbStatus.Items.Add(this.m_sResetStatus);

            this.bnGetPart.Enabled = true;
            this.bnGetSerial.Enabled = true;
            this.bnResDSP.Enabled = true;
            this.bnClearAll.Enabled = true;
            this.bnResSys.Enabled = true;
            SetHwConnected(false);
        }

        private void Display_WaitInfo()
        {
            lbStatus.Items.Clear();
            lbStatus.Items.Add("Please Wait.. Reset System will take 15 Seconds..");
        }

        private void ResetSystem()
        {
            string sStatus = "System Reset done successfully!!";
            SetHwConnected(true);

            try
            {
                this.bnGetPart.Enabled = false;
                this.bnGetSerial.Enabled = false;
                this.bnResDSP.Enabled = false;
                this.bnClearAll.Enabled = false;
                this.bnResSys.Enabled = false;

                Classes.ResetSafeTrak.Now();
                // tim_SystemResetUpdate tells this wait apart from the 100 ms start tick by the
                // interval alone.
                this.timResetSystem.Interval = 15000;
                this.timResetSystem.Enabled = true;
                // Cleared on every reset attempt; only the 15000 ms tick sets it to true.
                Data.m_bResetTimeout = false;
                Data.CheckBootComplete();
            }
            catch (Exception ex)
            {
                sStatus = "Exception: ";
                sStatus += ex.Message;
                this.timResetSystem.Interval = 1000;
                this.timResetSystem.Enabled = true;
            }
            finally
            {
                // Kept for UpdateStatus_ResetComplete, which may run here or later from the timer
                // tick.
                m_sResetStatus = sStatus;
                // Whenever the timer is still running here, at 15000 after success or 1000 after
                // failure, it is stopped and the buttons are restored at once with the status
                // stored above.
                if (this.timResetSystem.Enabled)
                {
                    this.timResetSystem.Enabled = false;
                    this.UpdateStatus_ResetComplete();
                }

            }
        }
        #endregion "Reset PC Tool"

        #region Configuration
        private void UpdateCanBaudRate()
        {
            string[] BaudRate = { "125", "250", "500", "1000" };

            // BaudRate needs one entry per BAUD_RATES value before MAX_ITEM, in the same order.
            for (int i = 0; i < (int)BAUD_RATES.MAX_ITEM; i++)
            {
                cmbBaudRate.Items.Add(BaudRate[i]);
            }
            cmbBaudRate.Text = "250";
        }

        string m_sSysRoot = "";
        /// <summary>
        /// Builds the adapter list from the RP1210 INI files in the Windows folder.
        /// cbCanDeviceSelect_SelectedIndexChanged uses the selected index to pick entries from
        /// lsIniFilenamelist and lsDllnamelist, so the combo items and both lists are filled in the
        /// same order. When no CAN adapter remains the application exits.
        /// </summary>
        private void UpdateCanDeviceList()
        {
            #region Variable Declaration
            string sSecName;
            string sKeyName;
            System.Text.StringBuilder sKeyValue = new System.Text.StringBuilder(2048);
            uint keyValue = 32;
            #endregion Variable Declaration

            //Get the list of DLL available
            sSecName = "RP1210Support";
            sKeyName = "APIImplementations";

            GetPrivateProfileString(sSecName, sKeyName, "", sKeyValue, 2047, m_sSysRoot + "\\RP121032.INI");
            String sFilenamelist = sKeyValue.ToString();
            String sName = "";
            int k = 0;
            int j = 0;

            // Splits the comma-separated API list. For "A,B,,C" the loop adds A and B and skips
            // the empty piece, and the tail C is taken after the loop. An empty list adds nothing.
            while (true)
            {
                j = sFilenamelist.IndexOf(',', k);
                if (j == -1) break;
                sName = sFilenamelist.Substring(k, j - k);
                if (sName != "")
                {
                    string sIniname = sName + ".ini";
                    lsIniFilenamelist.Add(sIniname);
                    string sDllname = sName + ".dll";
                    lsDllnamelist.Add(sDllname);
                }
                k = j + 1;
            }
            // Text after the last comma, or the whole string when there is no comma.
            sName = sFilenamelist.Substring(k, sFilenamelist.Length - k);

            if (sName != "")
            {
                string sIniname = sName + ".ini";
                lsIniFilenamelist.Add(sIniname);
                string sDllname = sName + ".dll";
                lsDllnamelist.Add(sDllname);
            }

            for (int i = 0; i < this.lsIniFilenamelist.Count; i++)
            {
                //Open INI file find CAN device is Connected
                string fileName = this.lsIniFilenamelist[i];
                sSecName = "VendorInformation";
                sKeyName = "Protocols";
                System.Text.StringBuilder sKeyCount = new System.Text.StringBuilder(1024);

                GetPrivateProfileString(sSecName, sKeyName, "", sKeyCount, 1023, m_sSysRoot + "\\" + fileName);
                string sKeyDevice = sKeyCount.ToString();

                // An INI with no Protocols entry is dropped from both lists. The combo is cleared
                // and the scan restarts at index 0 (i = -1 before the increment), so vendor names
                // are added again for the remaining files only.
                if (sKeyDevice == "")
                {
                    int iSel = lsIniFilenamelist.IndexOf(fileName);
                    lsIniFilenamelist.RemoveAt(iSel);
                    lsDllnamelist.RemoveAt(iSel);
                    this.cbCanDeviceSelect.Items.Clear();
                    i = -1;
                    continue;
                }

                int l = 0;
                // The protocol count is the number after the last comma, e.g. "1,2,3" gives 3.
                // With no comma the whole string is parsed, and a non-numeric value makes
                // Convert.ToInt32 throw FormatException.
                l = sKeyDevice.LastIndexOf(',');

                string sKeyValue1 = sKeyDevice.Substring(l + 1, sKeyDevice.Length - (l + 1));
                int iKeyValue1 = Convert.ToInt32(sKeyValue1, 10);

                bool bCanProt = false;
                // Inclusive bound: a count of 3 reads ProtocolInformation0 through
                // ProtocolInformation3.
                for (int m = 0; m <= iKeyValue1; m++)
                {
                    sSecName = "ProtocolInformation" + m.ToString();
                    sKeyName = "ProtocolString";
                    System.Text.StringBuilder sProtocolString = new System.Text.StringBuilder(1024);

                    GetPrivateProfileString(sSecName, sKeyName, "", sProtocolString, 1023, m_sSysRoot + "\\" + fileName);
                    if (sProtocolString.ToString().Trim() == "CAN")
                    {
                        bCanProt = true;
                        sSecName = "VendorInformation";
                        sKeyName = "Name";
                        System.Text.StringBuilder sDeviceVendor = new System.Text.StringBuilder(1024);

                        GetPrivateProfileString(sSecName, sKeyName, "", sDeviceVendor, 1023, m_sSysRoot + "\\" + fileName);
                        // The vendor name is added once, for the first CAN protocol section of
                        // this file, so the combo keeps one item per entry of the two lists.
                        cbCanDeviceSelect.Items.Add(sDeviceVendor);
                        break;
                    }
                }

                // A file with no CAN protocol is dropped the same way as one with no Protocols
                // entry.
                if (bCanProt == false)
                {
                    int iSel = lsIniFilenamelist.IndexOf(fileName);
                    lsIniFilenamelist.RemoveAt(iSel);
                    lsDllnamelist.RemoveAt(iSel);
                    this.cbCanDeviceSelect.Items.Clear();
                    i = -1;
                    continue;
                }

            }
            if (cbCanDeviceSelect.Items.Count == 0)
            {
                string sAppName = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sAppName = "OnLane Video";
                }
                MessageBox.Show("Unable to identify CAN Device with RP1210 API Support", sAppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Application.Exit does not end this method, so the return is needed to skip the
                // selection below.
                Application.Exit();
                return;
            }

            if (cbCanDeviceSelect.Items.Count > 0)
            {
                #region Can Device Type
                //Get the list of Can Device is Connected
                sSecName = "CONFIG";
                sKeyName = "CAN_DeviceType";
                System.Text.StringBuilder sDeviceType = new System.Text.StringBuilder();

                // A missing CAN_DeviceType defaults to "0", the first adapter, and so does an
                // index beyond the adapters now listed (a driver uninstalled since). Setting it
                // raises cbCanDeviceSelect_SelectedIndexChanged, which fills the device id list.
                GetPrivateProfileString(sSecName, sKeyName, "0", sDeviceType, keyValue, m_sPath);
                int iKeyValue2 = Convert.ToInt32(sDeviceType.ToString(), 10);
                if (iKeyValue2 >= cbCanDeviceSelect.Items.Count) iKeyValue2 = 0;
                cbCanDeviceSelect.SelectedIndex = iKeyValue2;
                #endregion Can Device Type
            }
        }

        /// <summary>
        /// Saves the chosen adapter's index, DLL and vendor name to config.ini, then refills the
        /// device id list from the first CAN section of its INI file. The selected index is used
        /// directly as a position in lsDllnamelist and lsIniFilenamelist.
        /// </summary>
        private void cbCanDeviceSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            string sSecName;
            string sKeyName;

            sSecName = "CONFIG";
            sKeyName = "CAN_DeviceType";
            WritePrivateProfileString(sSecName, sKeyName, cbCanDeviceSelect.SelectedIndex.ToString(), m_sPath);

            string sDLLFileName = "";
            sKeyName = "CAN_DriverDll";
            sDLLFileName = lsDllnamelist[this.cbCanDeviceSelect.SelectedIndex];
            // An empty DLL name leaves the previous CAN_DriverDll in place.
            if (sDLLFileName != "")
            {
                WritePrivateProfileString(sSecName, sKeyName, sDLLFileName, m_sPath);
            }
            sKeyName = "CAN_VendorName";
            WritePrivateProfileString(sSecName, sKeyName, cbCanDeviceSelect.Text, m_sPath);

            //Open INI file find CAN device is Connected
            string fileName = this.lsIniFilenamelist[this.cbCanDeviceSelect.SelectedIndex];
            this.cbDeviceIdSelect.Text = "";
            this.cbDeviceIdSelect.Items.Clear();
            sSecName = "VendorInformation";
            sKeyName = "Protocols";
            System.Text.StringBuilder sbKeyValue = new System.Text.StringBuilder(1024);

            GetPrivateProfileString(sSecName, sKeyName, "", sbKeyValue, 1023, m_sSysRoot + "\\" + fileName);
            String sKeyValue = sbKeyValue.ToString();

            int l = 0;
            l = sKeyValue.LastIndexOf(',');
            String sKeyValue1 = sKeyValue.Substring(l + 1, sKeyValue.Length - (l + 1));
            int iKeyValue1 = Convert.ToInt32(sKeyValue1, 10);

            // Same inclusive protocol scan as UpdateCanDeviceList. The break below ends it after
            // the first CAN section, so only that section supplies device ids.
            for (int m = 0; m <= iKeyValue1; m++)
            {
                sSecName = "ProtocolInformation" + m.ToString();
                sKeyName = "ProtocolString";
                System.Text.StringBuilder sProtocolString = new System.Text.StringBuilder(1024);

                GetPrivateProfileString(sSecName, sKeyName, "", sProtocolString, 1023, m_sSysRoot + "\\" + fileName);
                if (sProtocolString.ToString().Trim() == "CAN")
                {
                    sKeyName = "Devices";
                    System.Text.StringBuilder sDevices = new System.Text.StringBuilder(1024);

                    GetPrivateProfileString(sSecName, sKeyName, "", sDevices, 1023, m_sSysRoot + "\\" + fileName);

                    string Devices = sDevices.ToString();

                    int k = 0;
                    int j = 0;
                    string sName = "";
                    // Split like the API list: "1,2" gives items 1 and 2, and empty pieces are
                    // skipped.
                    while (true)
                    {
                        j = Devices.IndexOf(',', k);
                        if (j == -1) break;
						sName = Devices.Substring(k, j - k);
						if (sName != "")
						{
							this.cbDeviceIdSelect.Items.Add(sName);
						}
						k = j + 1;
					}
					sName = Devices.Substring(k, Devices.Length - k);
					if (sName != "")
						this.cbDeviceIdSelect.Items.Add(sName);
					break;
				}
			}
			if (this.cbDeviceIdSelect.Items.Count > 0)
			{
				this.cbDeviceIdSelect.Text = this.cbDeviceIdSelect.Items[0].ToString();
				cbDeviceIdSelect.BackColor = Color.FromArgb(255, 255, 255); //white
			}
			else
			{
				// The placeholder becomes the combo text, so WriteDisplayedDeviceId would save it
				// as CAN_DeviceId.
				this.cbDeviceIdSelect.Text = "No Device Information Found";
				cbDeviceIdSelect.BackColor = Color.FromArgb(255, 0, 0); //(red);
			}

        }

        /// <summary>
        /// takes device ID typed into combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCanDeviceIdSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped during load, where CheckRegistryForKey writes CAN_DeviceId itself.
            if (!bLaunchAppComplete)
                return;
            string sSecName = "CONFIG";
            string sKeyName = "CAN_DeviceId";
            string sKeyValue = this.cbDeviceIdSelect.SelectedItem.ToString();
            WritePrivateProfileString(sSecName, sKeyName, sKeyValue, m_sPath);
        }

        #region Registry Configuration
        /// <summary>
        /// Applies the adapter and device id stored under the user's registry key. With no Vendor
        /// value, or one matching no adapter, the device id currently shown is saved instead. When
        /// both vendor and id match, the selection controls are hidden.
        /// </summary>
        public void CheckRegistryForKey()
        {
            string sVendor = "";
            int iSel = 0;
            try
            {
                sVendor = (string)Read("Vendor", "string");
                if (sVendor == null)
                {
                    WriteDisplayedDeviceId();
                    return;
                }

            }
            catch
            {
                WriteDisplayedDeviceId();
                return;
            }

            bool bVendorSupported = false;
            for (int i = 0; i < lsIniFilenamelist.Count; i++)
            {
                string sFilename = "";
                sFilename = lsIniFilenamelist[i].Trim();
                string sValue = sVendor.Trim() + ".ini";
                // Case-sensitive match of the trimmed Vendor plus ".ini" against the INI names, so
                // "ABC " matches "ABC.ini".
                if (sValue == sFilename)
                {
                    iSel = i;
                    bVendorSupported = true;
                    break;
                }
            }
            if (bVendorSupported)
            {
                string sSecName = "CONFIG";
                string sKeyName = "CAN_DeviceType";
                string sKeyValue = iSel.ToString();
                WritePrivateProfileString(sSecName, sKeyName, sKeyValue, m_sPath);
                sKeyName = "CAN_VendorName";
                sKeyValue = sVendor;
                WritePrivateProfileString(sSecName, sKeyName, sKeyValue, m_sPath);
                // Raises cbCanDeviceSelect_SelectedIndexChanged, which rebuilds the device id
                // items searched below.
                cbCanDeviceSelect.SelectedIndex = iSel;

                int iSelId = 0;
                try
                {
                    // Unboxing a missing DeviceId throws NullReferenceException, and a value not
                    // stored as an integer throws InvalidCastException. The catch then saves the
                    // device id shown, as for an id that matches none. From here bVendorSupported
                    // means the device id was found.
                    iSelId = (int)Read("DeviceId", "int");
                    bVendorSupported = false;
                    for (int i = 0; i < cbDeviceIdSelect.Items.Count; i++)
                    {
                        string sDeviceId = "";
                        sDeviceId = cbDeviceIdSelect.Items[i].ToString().Trim();
                        // Compared as text, so the registry integer 5 matches the item "5" but not
                        // "05".
                        if (iSelId.ToString().Trim() == sDeviceId)
                        {
                            sKeyName = "CAN_DeviceId";
                            sKeyValue = sDeviceId;
                            WritePrivateProfileString(sSecName, sKeyName, sKeyValue, m_sPath);
                            cbDeviceIdSelect.SelectedIndex = i;
                            bVendorSupported = true;
                            // Hiding the selectors keeps the registry choice from being changed in
                            // this panel.
                            lbDeviceSelection.Visible = false;
                            cbCanDeviceSelect.Visible = false;
                            lbDeviceId.Visible = false;
                            cbDeviceIdSelect.Visible = false;
                            break;
                        }
                    }
                    //When valid vendor is available but no matching device id. use the Displayed value
                    if (!bVendorSupported)
                    {
                        WriteDisplayedDeviceId();
                        string sAppName = "FensaRix";
                        if (Data.CheckLimitedVersion())
                        {
                            sAppName = "OnLane Video";
                        }
                        MessageBox.Show("Invalid Device Id from registry", sAppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch
                {
                    WriteDisplayedDeviceId();
                }
            }
            else
            {
                //When Invalid vendor available in registry. use the Displayed value
                WriteDisplayedDeviceId();
            }
        }

        
        /// <summary>
        /// Returns null when the key or value is missing, or when the type is neither "string" nor
        /// "int". Both known types return the stored value unconverted. Names are upper-cased as in
        /// Write.
        /// </summary>
        public object Read(string sKeyName, string sKeyType)
        {
            RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Solmeza MIRABEX\Solmeza MIRABEX PC Diagnostics\");
            if (rk == null)
            {
                return null;
            }
            else
            {
                try
                {
                    if (sKeyType == "string")
                    {
                        return rk.GetValue(sKeyName.ToUpper());
                    }
                    else if (sKeyType == "int")
                    {
                        return rk.GetValue(sKeyName.ToUpper());
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
                finally
                {
                    rk.Close();
                }
            }
        }

        public bool Write(string sKeyName, Object Value)
        {
            try
            {

                // CreateSubKey also opens an existing key, so repeated writes update the same
                // values that Read looks up.
                RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Solmeza MIRABEX\");
                RegistryKey sk1 = rk.CreateSubKey("Solmeza MIRABEX PC Diagnostics");
                sk1.SetValue(sKeyName.ToUpper(), Value);
                sk1.Close();
                rk.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion Registry Configuration

        /// <summary>
        /// gets Can Device ID
        /// </summary>
        /// <returns>id</returns>
        public int GetDeviceId()
        {
            string sSecName = "CONFIG";
            string sKeyName = "CAN_DeviceId";
            System.Text.StringBuilder sKeyValue = new System.Text.StringBuilder();

            // A missing CAN_DeviceId yields the default "0", so only an entry that is present but
            // empty reaches the exception. Non-numeric text, such as the placeholder saved by
            // WriteDisplayedDeviceId, makes Convert.ToInt32 throw FormatException.
            GetPrivateProfileString(sSecName, sKeyName, "0", sKeyValue, 32, m_sPath);
            if (sKeyValue.ToString() != "")
            {
                return Convert.ToInt32(sKeyValue.ToString(), 10);
            }
            else
            {
                throw new Exception("Invalid Device Id from configuration file");
            }
        }

        /// <summary>
        /// Writes the Displayed Device Id
        /// </summary>
        public void WriteDisplayedDeviceId()
        {
            string sSecName = "CONFIG";
            string sKeyName = "CAN_DeviceId";
            WritePrivateProfileString(sSecName, sKeyName, this.cbDeviceIdSelect.Text, m_sPath);
        }

        #endregion

        #region DLLImport

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, uint nSize, string lpFileName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string lpSection, string lpKeyName, string lpValue, string lpFilePath);

        #endregion DLLImport
        private List<string> lsIniFilenamelist = new List<string>();
        private List<string> lsDllnamelist = new List<string>();

        private void cmbBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            string sSecName = "CONFIG";
            string sKeyName = "CAN_BaudRate";
            string sKeyValue = this.cmbBaudRate.SelectedItem.ToString();
            WritePrivateProfileString(sSecName, sKeyName, sKeyValue, m_sPath);
        }
    }

}
