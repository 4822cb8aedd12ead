using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FensaRix.Classes;
using SAfeDMs;
using SAfeData;




namespace FensaRix.Controls
{
    public class ucVIOP : UserControl
    {
        private const int m_ciViopBuffSize = 29;
        private const int m_ciCustBuffSize = 16;

        private System.ComponentModel.IContainer components;

        public bool m_bHwConnected;

        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button bnResetSystem;
        private System.Windows.Forms.Button bnClearAll;
        private System.Windows.Forms.Button bnWriteValuesSafeTrak;
        private System.Windows.Forms.Button bnGetFromFile;
        private System.Windows.Forms.Button bnWriteValuesFile;
        private System.Windows.Forms.Button bnGetFromSafeTrak;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Timer timViop;
        private System.Windows.Forms.Button bnExport2CSV;

        private int prvOnPage;
        private int prvPages = 1;
        private int prvSelectedEntry = -1;

        private ucComboEntry uceSelect;
        private ucTextEntry uctText;

        private int nCustomerParamsBytesIncluded;
        private int nCurrentSafeTrakSelection;

        private string m_sPath = "";
        private string m_sConfigFile = "";

        private uint[] m_uiArrViop = new uint[m_ciViopBuffSize];
        private uint[] m_uiArrCust = new uint[m_ciCustBuffSize];
        private uint[] m_uiArrUnusedIndex;

        private byte[] m_byViop = new byte[m_ciViopBuffSize];
        private byte[] m_byCust = new byte[m_ciCustBuffSize];
        private byte[] m_byOutbytes;

        // Raised when In Test...
        public event UpdateTestStatusDelegate UpdateTestStatus;

        // Raised when A Control Error Occurs...
        public event DisplayControlErrorDelegate DisplayControlError;

        // Raised when FileName to Save/Open is requested
        public event FileNameRequestDelegate FileNameRequest;

        public event ModuleTypeDelegate ModuleTypeEvent;
        
        public ucVIOP()
        {
            this.InitializeComponent();

            uceSelect = new ucComboEntry();
            this.Controls.Add(uceSelect);
            uceSelect.Top = 0;
            uceSelect.Left = 0;
            uceSelect.Visible = false;
            uceSelect.Enabled = true;
            uceSelect.DisplayControlError += new DisplayControlErrorDelegate(uceSelect_DisplayControlError);
            uceSelect.EntryControlComplete += new EntryControlCompleteDelegate(uceSelect_EntryControlComplete);

            uctText = new ucTextEntry();
            this.Controls.Add(uctText);
            uctText.Top = 0;
            uctText.Left = 0;
            uctText.Visible = false;
            uctText.Enabled = true;
            uctText.DisplayControlError += new DisplayControlErrorDelegate(uctText_DisplayControlError);
            uctText.EntryControlComplete += new EntryControlCompleteDelegate(uctText_EntryControlComplete);

            m_sPath = Directory.GetCurrentDirectory();
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.bnResetSystem = new System.Windows.Forms.Button();
            this.bnClearAll = new System.Windows.Forms.Button();
            this.bnWriteValuesSafeTrak = new System.Windows.Forms.Button();
            this.bnGetFromFile = new System.Windows.Forms.Button();
            this.bnWriteValuesFile = new System.Windows.Forms.Button();
            this.bnGetFromSafeTrak = new System.Windows.Forms.Button();
            this.timViop = new System.Windows.Forms.Timer(this.components);
            this.bnExport2CSV = new System.Windows.Forms.Button();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.bnExport2CSV);
            this.gbMain.Controls.Add(this.label3);
            this.gbMain.Controls.Add(this.comboBox1);
            this.gbMain.Controls.Add(this.flowLayoutPanel1);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.label2);
            this.gbMain.Controls.Add(this.bnResetSystem);
            this.gbMain.Controls.Add(this.bnClearAll);
            this.gbMain.Controls.Add(this.bnWriteValuesSafeTrak);
            this.gbMain.Controls.Add(this.bnGetFromFile);
            this.gbMain.Controls.Add(this.bnWriteValuesFile);
            this.gbMain.Controls.Add(this.bnGetFromSafeTrak);
            this.gbMain.Location = new System.Drawing.Point(0, 0);
            this.gbMain.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gbMain.Size = new System.Drawing.Size(929, 545);
            this.gbMain.TabIndex = 0;
            this.gbMain.TabStop = false;
            this.gbMain.Enter += new System.EventHandler(this.gbMain_Enter);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 15);
            this.label3.TabIndex = 118;
            this.label3.Text = "Module Type";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "SafeTraK 3",
            "SafeTraK 3+",
            "SafeTraK 4"});
            this.comboBox1.Location = new System.Drawing.Point(115, 22);
            this.comboBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.comboBox1.MaxDropDownItems = 3;
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(140, 23);
            this.comboBox1.TabIndex = 117;
            this.comboBox1.Text = "SafetTraK 3";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(255, 53);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(666, 480);
            this.flowLayoutPanel1.TabIndex = 116;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Location = new System.Drawing.Point(736, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(155, 27);
            this.label1.TabIndex = 68;
            this.label1.Text = "New Value";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Location = new System.Drawing.Point(579, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(161, 27);
            this.label2.TabIndex = 67;
            this.label2.Text = "Curr. SafeTrak Value";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bnResetSystem
            // 
            this.bnResetSystem.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnResetSystem.Location = new System.Drawing.Point(9, 277);
            this.bnResetSystem.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnResetSystem.Name = "bnResetSystem";
            this.bnResetSystem.Size = new System.Drawing.Size(242, 28);
            this.bnResetSystem.TabIndex = 63;
            this.bnResetSystem.Text = "Reset System";
            this.bnResetSystem.UseVisualStyleBackColor = true;
            this.bnResetSystem.Visible = false;
            this.bnResetSystem.Click += new System.EventHandler(this.bnResetSystem_Click_1);
            // 
            // bnClearAll
            // 
            this.bnClearAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnClearAll.Location = new System.Drawing.Point(10, 209);
            this.bnClearAll.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnClearAll.Name = "bnClearAll";
            this.bnClearAll.Size = new System.Drawing.Size(242, 28);
            this.bnClearAll.TabIndex = 62;
            this.bnClearAll.Text = "Clear All";
            this.bnClearAll.UseVisualStyleBackColor = true;
            this.bnClearAll.Click += new System.EventHandler(this.bnClearAll_Click_1);
            // 
            // bnWriteValuesSafeTrak
            // 
            this.bnWriteValuesSafeTrak.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnWriteValuesSafeTrak.Location = new System.Drawing.Point(10, 174);
            this.bnWriteValuesSafeTrak.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnWriteValuesSafeTrak.Name = "bnWriteValuesSafeTrak";
            this.bnWriteValuesSafeTrak.Size = new System.Drawing.Size(242, 28);
            this.bnWriteValuesSafeTrak.TabIndex = 61;
            this.bnWriteValuesSafeTrak.Text = "Write New Values to SafeTrak";
            this.bnWriteValuesSafeTrak.UseVisualStyleBackColor = true;
            this.bnWriteValuesSafeTrak.Click += new System.EventHandler(this.bnWriteValuesSafeTrak_Click_1);
            // 
            // bnGetFromFile
            // 
            this.bnGetFromFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnGetFromFile.Location = new System.Drawing.Point(9, 140);
            this.bnGetFromFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnGetFromFile.Name = "bnGetFromFile";
            this.bnGetFromFile.Size = new System.Drawing.Size(242, 28);
            this.bnGetFromFile.TabIndex = 60;
            this.bnGetFromFile.Text = "Load New Values From File";
            this.bnGetFromFile.UseVisualStyleBackColor = true;
            this.bnGetFromFile.Click += new System.EventHandler(this.bnGetFromFile_Click_1);
            // 
            // bnWriteValuesFile
            // 
            this.bnWriteValuesFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnWriteValuesFile.Location = new System.Drawing.Point(10, 105);
            this.bnWriteValuesFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnWriteValuesFile.Name = "bnWriteValuesFile";
            this.bnWriteValuesFile.Size = new System.Drawing.Size(242, 28);
            this.bnWriteValuesFile.TabIndex = 59;
            this.bnWriteValuesFile.Text = "Write Current Values to File";
            this.bnWriteValuesFile.UseVisualStyleBackColor = true;
            this.bnWriteValuesFile.Click += new System.EventHandler(this.bnWriteValuesFile_Click_1);
            // 
            // bnGetFromSafeTrak
            // 
            this.bnGetFromSafeTrak.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnGetFromSafeTrak.Location = new System.Drawing.Point(9, 70);
            this.bnGetFromSafeTrak.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnGetFromSafeTrak.Name = "bnGetFromSafeTrak";
            this.bnGetFromSafeTrak.Size = new System.Drawing.Size(242, 28);
            this.bnGetFromSafeTrak.TabIndex = 58;
            this.bnGetFromSafeTrak.Text = "Get Current Values From SafeTrak";
            this.bnGetFromSafeTrak.UseVisualStyleBackColor = true;
            this.bnGetFromSafeTrak.Click += new System.EventHandler(this.bnGetFromSafeTrak_Click_1);
            // 
            // timViop
            // 
            this.timViop.Tick += new System.EventHandler(this.timViop_Tick);
            // 
            // bnExport2CSV
            // 
            this.bnExport2CSV.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnExport2CSV.Location = new System.Drawing.Point(10, 243);
            this.bnExport2CSV.Name = "bnExport2CSV";
            this.bnExport2CSV.Size = new System.Drawing.Size(242, 28);
            this.bnExport2CSV.TabIndex = 119;
            this.bnExport2CSV.Text = "Export Current Values To CSV";
            this.bnExport2CSV.UseVisualStyleBackColor = true;
            this.bnExport2CSV.Click += new System.EventHandler(this.bnExport2CSV_Click);
            // 
            // ucVIOP
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ucVIOP";
            this.Size = new System.Drawing.Size(936, 551);
            this.Load += new System.EventHandler(this.ucVIOP_Load);
            this.Resize += new System.EventHandler(this.ucVIOP_Resize);
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private void SetHwConnected(bool bHwConnected)
        {
            m_bHwConnected = bHwConnected;
        }

        // Selects the desired device type from an external form
        public void SelectValue(int index)
        {
            // Setting SelectedIndex raises SelectedIndexChanged only when the index changes, so
            // the field is also assigned directly below.
            this.comboBox1.SelectedIndex = index;
            nCurrentSafeTrakSelection = index;
        }

        private void ShowError(String pText)
        {
            if (DisplayControlError != null)
                DisplayControlError(this, new ControlErrorEventArgs(pText.Trim()));
        }

        private void SignalTestStatus(Boolean pInTest)
        {
            if (UpdateTestStatus != null)
                UpdateTestStatus(this, new TestStatusEventArgs(pInTest));
        }

        /// <summary>
        /// Centres the group box in the control, keeping at least an 8-pixel margin. For example, a
        /// width of 900 against the 929-wide box gives -14, which becomes 8.
        /// </summary>
        private void MoveControls()
        {
            int top = 0;
            int left = 0;

            int width = 0;
            int height = 0;

            width = this.gbMain.Width;
            height = this.gbMain.Height;

            top = this.Height / 2 - height / 2;
            left = this.Width / 2 - width / 2;

            if (left < 8)
                left = 8;
            if (top < 8)
                top = 8;

            this.gbMain.Top = top;
            this.gbMain.Left = left;
        }

       

        /// <summary>
        /// Returns "" when no handler is attached; callers treat "" as cancelled.
        /// </summary>
        private string GetFileNameOpen(int nSafeTrackType)
        {
            FileNameRequestEventArgs e = new FileNameRequestEventArgs();

            if (FileNameRequest != null)
            {
                FillArgumentsForFile(ref e, (SafeTrackType)nSafeTrackType, true);
                FileNameRequest(this, e);

                return e.PathAndFileName;
            }

            return "";
        }

        /// <summary>
        /// Maps the module type to a file extension and filter. The open variant swaps "Save" for
        /// "Open" in the title.
        /// </summary>
        private void FillArgumentsForFile(ref FileNameRequestEventArgs tArgs, SafeTrackType nSafeTrackType, bool bOpen = false)
        {
            switch (nSafeTrackType)
            {
                case SafeTrackType.SafeTrack3:
                    tArgs.Filter = "ST3 Files (*.st3)|*.st3|All Files (*.*)|*.*";
                    tArgs.DefaultExtension = "st3";
                    tArgs.InitialFileName = "*.st3";
                    tArgs.Title = "Save Safe Trak 3 (st3) File";
                    break;

                case SafeTrackType.SafeTrack3_Plus:
                    tArgs.Filter = "eST3 Files (*.eSt3)|*.eSt3|All Files (*.*)|*.*";
                    tArgs.DefaultExtension = "eSt3";
                    tArgs.InitialFileName = "*.eSt3";
                    tArgs.Title = "Save Safe Trak 3+ (eSt3) File";
                    break;

                case SafeTrackType.SafeTrack4:
                    tArgs.Filter = "ST4 Files (*.st4)|*.st4|All Files (*.*)|*.*";
                    tArgs.DefaultExtension = "st4";
                    tArgs.InitialFileName = "*.st4";
                    tArgs.Title = "Save Safe Trak 4(st4) File";
                    break;
            }

            tArgs.InitialPath = AppGlobal.StartupPath();
            tArgs.FilterIndex = 1;

            if (bOpen)
            {
                tArgs.Title = tArgs.Title.Replace("Save", "Open");
                tArgs.SaveFile = false;
            }
            else
                tArgs.SaveFile = true;
        }

        private string GetFileNameSave(int nSafeTrackType)
        {
            FileNameRequestEventArgs e = new FileNameRequestEventArgs();

            if (FileNameRequest != null)
            {
                FillArgumentsForFile(ref e, (SafeTrackType)nSafeTrackType, false);
                FileNameRequest(this, e);

                return e.PathAndFileName;
            }

            return "";
        }

        /// <summary>
        /// Saves the raw encoded image, 29 or 45 bytes, in the layout that LoadFromFile reads back.
        /// FileMode.Create overwrites an existing file.
        /// </summary>
        private void SaveToFile()
        {
            if (flowLayoutPanel1.Controls.Count > 0)
            {

                String pFileName = GetFileNameSave(nCurrentSafeTrakSelection);
                if (pFileName == "")
                    return;


                Byte[] tBuffToWrite = null;

                OptionsValue[] tOptions;
                tOptions = new OptionsValue[flowLayoutPanel1.Controls.Count];

                for (int i = 0; i < tOptions.Length; i++)
                {
                    tOptions[i] = (OptionsValue)flowLayoutPanel1.Controls[i];
                }

                tBuffToWrite = this.Options_Encoder_Ring(tOptions);
                // The encoder has told of its failure; the file is left as it was.
                if (tBuffToWrite == null)
                    return;
                FileStream fsFile = new FileStream(pFileName, FileMode.Create);
                fsFile.Write(tBuffToWrite, 0, tBuffToWrite.Length);

                fsFile.Close();
                MessageBox.Show("Options Written to File", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);

                return;
            }

            MessageBox.Show("Unable To Write VIOP Options To File", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void LoadFromFile()
        {
            // The config path and unused-byte map are built before the dialog, so later encoding
            // matches the selected module type.
            SetConfigurationFilePath();
            GetUnusedByteInfo();

            String pFileName = GetFileNameOpen(nCurrentSafeTrakSelection);
            if (pFileName == "")
                return;

            // The panel is cleared only after a file name is chosen, so cancelling keeps the
            // values on screen.
            flowLayoutPanel1.Controls.Clear();

            
           byte[] custByte = new byte[m_ciCustBuffSize];
   
            FileStream fsFile = new FileStream(pFileName, FileMode.Open);
            nCustomerParamsBytesIncluded = 0;

            // A file longer than 30 bytes is read as 16 customer bytes followed by 29 VIOP bytes,
            // which is the 45-byte encoder layout. A 29-byte file is read as VIOP only.
            if (fsFile.Length > (m_ciViopBuffSize + 1))
            {
                fsFile.Read(custByte, 0, m_ciCustBuffSize);

                Buffer.BlockCopy(custByte, 0, m_byCust, 0, m_ciCustBuffSize);
               flowLayoutPanel1.Controls.AddRange(this.Options_Decoder_Ring_Customer_Params(custByte));

               nCustomerParamsBytesIncluded = m_ciCustBuffSize;
           }

            // Now read VIOP
                 byte[] viopByte = new byte[m_ciViopBuffSize];
            // Reads from the current stream position: offset 16 when the customer block was read
            // above, otherwise offset 0.
            fsFile.Read(viopByte, 0, m_ciViopBuffSize);

            fsFile.Close();

            Buffer.BlockCopy(viopByte, 0, m_byViop, 0, m_ciViopBuffSize);
            // Must run after m_byViop and m_byCust are filled, because the encoder restores
            // unclaimed bytes from the snapshot this builds.
            UpdateFinalBuffer();

              // The VIOP decoder shifts byte indexes when nCustomerParamsBytesIncluded is 16, so
              // that field must be set before this call.
              flowLayoutPanel1.Controls.AddRange(this.Options_Decoder_Ring(viopByte));

            // for there is no user param in st3 device
            switch (nCurrentSafeTrakSelection)
            {
                case 0:
                    nCustomerParamsBytesIncluded = 0;
                    break;
                case 1:
                case 2:
                    nCustomerParamsBytesIncluded = m_ciCustBuffSize;
                    break;
            }
        }

        private void UpdatePage()
        {
        }

        private void ClearValues()
        {
            flowLayoutPanel1.Controls.Clear();
            prvOnPage = 0;
            UpdatePage();
        }

        private void ResetSystem()
        {
        }

        private void WriteToSafeTrak()
        {
            
            try
            {
                if (flowLayoutPanel1.Controls.Count > 0)
                {
                    OptionsValue[] tOptions;
                    tOptions = new OptionsValue[flowLayoutPanel1.Controls.Count];

                    for (int i = 0; i < tOptions.Length; i++)
                    {
                        tOptions[i] = (OptionsValue)flowLayoutPanel1.Controls[i];
                    }

                    Byte[] tBuffToWrite = this.Options_Encoder_Ring(tOptions);

                    Byte[] tCustomParams = null;
                    Byte[] tBuffToRead = null;

                    Byte[] tViopBuff = new Byte[m_ciViopBuffSize];
                    Byte[] tCustomBuff = null;

                    // An encoded image longer than 30 bytes carries the customer block: bytes 0–15
                    // go to the customer write and 16–44 to the VIOP write. A 29-byte image goes
                    // to the VIOP write whole.
                    if (tBuffToWrite.Length > (m_ciViopBuffSize + 1))
                    {
                        tCustomParams = new Byte[m_ciCustBuffSize];
                        Buffer.BlockCopy(tBuffToWrite, 0, tCustomParams, 0, m_ciCustBuffSize);
                        Buffer.BlockCopy(tBuffToWrite, m_ciCustBuffSize, tViopBuff, 0, m_ciViopBuffSize);
                    }
                    else
                        tBuffToWrite.CopyTo(tViopBuff, 0);

                    // Each block is written and then read back, with a one-second pause before
                    // each device call. The display below is rebuilt from the readback, not from
                    // the edited values.
                    System.Threading.Thread.Sleep(1000);
                    SAfeData.Data.Set_VIOP_PARAMS(tViopBuff);
                    System.Threading.Thread.Sleep(1000);
                    tBuffToRead = SAfeData.Data.Get_VIOP_PARAMS();

                    if (tCustomParams != null)   // Attempt To Write To SafeTrak 
                    {
                        System.Threading.Thread.Sleep(1000);
                        SAfeData.Data.Set_VIOP_CUST_PARAMS(tCustomParams);
                        System.Threading.Thread.Sleep(1000);
                        tCustomBuff = SAfeData.Data.Get_VIOP_CUSTOMER_PARAMS();
                    }

                    // The panel is rebuilt with customer fields first and then VIOP fields, the
                    // same order used after a device read.
                    flowLayoutPanel1.Controls.Clear();  // Wipe The Control Container

                    if (tCustomBuff != null)            // Update Custom Params In Display
                    {
                        flowLayoutPanel1.Controls.AddRange(this.Options_Decoder_Ring_Customer_Params(tCustomBuff));
                        nCustomerParamsBytesIncluded = m_ciCustBuffSize;
                    }
                    else
                        nCustomerParamsBytesIncluded = 0;        // This SafeTrak Does Not Support Customer Params

                    flowLayoutPanel1.Controls.AddRange(this.Options_Decoder_Ring(tBuffToRead));     // Update VIOP Display

                    DialogResult tDlgResult = MessageBox.Show("Options Written to SafeTrak...\r\nSafeTrak must be reset for options to take effect\r\nReset will take 15 seconds to complete..\r\nDo you wish to reset the SafeTack?", "Reset SafeTrak?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                    if (tDlgResult == DialogResult.Yes)
                    {
                        try
                        {
                            DisableTabButtons();

                            // Set BOOT MODE Starter...
                            ResetSafeTrak.Now();
                            // The one-shot timer re-enables the buttons and sets m_bResetTimeout
                            // after 15000 ms. The buttons stay disabled until then unless the
                            // reset path throws.
                            timViop.Interval = 15000;       // 15 seconds
                            timViop.Enabled = true;
                            SAfeData.Data.m_bResetTimeout = false;
                            SAfeData.Data.CheckBootComplete();
                            
                        }
                        catch (Exception ex)
                        {
                            // If the reset sequence throws, the timer is stopped and the buttons
                            // are re-enabled at once, so the panel is not left locked.
                            timViop.Enabled = false;
                            EnableTabButtons();
                            SAfeData.Data.m_bResetTimeout = true;
                            SetHwConnected(false);

                            String err = "Exception: ";
                            err = err + ex.Message;
                            MessageBox.Show(err, "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information); 
                        }
                    }
                    else
                        SetHwConnected(false);
                 
                }
                else
                {
                    MessageBox.Show("Unable To Write VIOP Options To Safetrack Device", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    SetHwConnected(false);
                }

            }
            catch
            {
                MessageBox.Show("Options Could Not Be Written to SafeTrak", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                SetHwConnected(false);
            }
        }

        private void DisableTabButtons()
        {
            this.bnGetFromFile.Enabled = false;
            this.bnGetFromSafeTrak.Enabled = false;
            this.bnWriteValuesFile.Enabled = false;
            this.bnWriteValuesSafeTrak.Enabled = false;
            this.bnClearAll.Enabled = false;    
            this.bnExport2CSV.Enabled = false;
        }

        void EnableTabButtons()
        {
            this.bnGetFromFile.Enabled = true;
            this.bnGetFromSafeTrak.Enabled = true;
            this.bnWriteValuesFile.Enabled = true;
            this.bnWriteValuesSafeTrak.Enabled = true;
            this.bnClearAll.Enabled = true;    
            this.bnExport2CSV.Enabled = true;
        }

        private void ReadFromSafeTrak()
        {
            Byte[] tBuffToRead = null;

            try
            {
                // Request the Current Values...            
                tBuffToRead = SAfeData.Data.Get_VIOP_PARAMS();

                System.Buffer.BlockCopy(tBuffToRead, 0, m_byViop, 0, m_ciViopBuffSize);

                // Update the fields display...
                flowLayoutPanel1.Controls.AddRange(this.Options_Decoder_Ring(tBuffToRead));
            }
            catch
            {
                MessageBox.Show("Could not read from SafeTrak", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void ReadFromSafeTrak_CustomerParams()
        {
            Byte[] tBuffToRead = null;

            try
            {
                // Request the Current Values...
                tBuffToRead = SAfeData.Data.Get_VIOP_CUSTOMER_PARAMS();

                System.Buffer.BlockCopy(tBuffToRead, 0, m_byCust, 0, m_ciCustBuffSize);

                //Update the fields display...
                flowLayoutPanel1.Controls.AddRange(this.Options_Decoder_Ring_Customer_Params(tBuffToRead));
            }
            catch
            {
                MessageBox.Show("Could not read Customer Params from SafeTrak", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        #region User Interface Implementation...

        private void ucVIOP_Load(object sender, EventArgs e)
        {
            this.MoveControls();
        }

        private void bnWriteValuesFile_Click(object sender, EventArgs e)
        {
            this.SaveToFile();
        }

        private void bnGetFromFile_Click(object sender, EventArgs e)
        {
            this.LoadFromFile();
        }

        private void bnWriteValuesSafeTrak_Click(object sender, EventArgs e)
        {
            this.WriteToSafeTrak();
        }



        private void bnClearAll_Click(object sender, EventArgs e)
        {
            this.ClearValues();
        }

        private void bnResetSystem_Click(object sender, EventArgs e)
        {
            this.ResetSystem();
        }

        private void bnPrev_Click(object sender, EventArgs e)
        {
            if (prvOnPage > 0)
            {
                prvOnPage--;
                this.UpdatePage();
            }
        }

        private void bnNext_Click(object sender, EventArgs e)
        {
            if (prvOnPage < (prvPages - 1))
            {
                prvOnPage++;
                this.UpdatePage();
            }
        }

        private void Value_Click(object sender, EventArgs e)
        {
            Boolean bSelectALine = false;
            string[] Entries = null;
            Int32 nMinimum = 0;
            Int32 nMaximum = 0;
            Int32 nCurrentValue = 0;
            String pTitle = "";
            int nIndex = 0;

            Label tSrc = null;

            prvSelectedEntry = -1;

            if (prvSelectedEntry < 0)
                return;


            if (bSelectALine == true)
            {
                uctText.Minimum = nMinimum;
                uctText.Maximum = nMaximum;
                uctText.Value = nCurrentValue;
                uctText.Title = pTitle;
                uctText.Top = tSrc.Top;
                uctText.Left = tSrc.Left;
                uctText.Display();
                uctText.BringToFront();
            }
            else
            {
                uceSelect.Values = Entries;
                uceSelect.Index = nIndex;
                uceSelect.Title = pTitle;
                uceSelect.Top = tSrc.Top;
                uceSelect.Left = tSrc.Left;
                uceSelect.Display();
                uceSelect.BringToFront();
            }
        }

        private void uctText_EntryControlComplete(object sender, EntryControlCompleteEventArgs e)
        {
        }

        private void uceSelect_EntryControlComplete(object sender, EntryControlCompleteEventArgs e)
        {
        }

        private void uceSelect_DisplayControlError(object sender, ControlErrorEventArgs e)
        {
            this.ShowError(e.Text);
        }

        private void uctText_DisplayControlError(object sender, ControlErrorEventArgs e)
        {
            this.ShowError(e.Text);
        }

        private void ucVIOP_Resize(object sender, EventArgs e)
        {
            this.MoveControls();
        }

        private void bnWriteValuesFile_Click_1(object sender, EventArgs e)
        {
            this.SaveToFile();
        }

        private void bnGetFromFile_Click_1(object sender, EventArgs e)
        {
            this.LoadFromFile();
        }

        private void bnWriteValuesSafeTrak_Click_1(object sender, EventArgs e)
        {
            int nConfigOptionsCount = 0;

            nConfigOptionsCount = (int)this.GetConfigOptionsCount();

            // A write is allowed only when the panel holds exactly as many controls as the ini
            // declares. That count is ST3_Item/MaxItemCount plus Item/MaxItemCount, for example 40
            // + 12 = 52.
            if (flowLayoutPanel1.Controls.Count == nConfigOptionsCount)
            {
                // WriteToSafeTrak clears this flag on decline or failure. On the reset path the
                // timer tick clears it.
                m_bHwConnected = true;
                this.WriteToSafeTrak();
            }
            else
            {
                MessageBox.Show("Incorrect number of configuration options. \nPlease load the configuration options from file (or) \nRead the values from safetrack device.", "Fensarix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Sums the VIOP and customer item counts from the current ini file. A missing key reads as
        /// the default "0", so an ini without an Item section adds nothing.
        /// </summary>
        private uint GetConfigOptionsCount()
        {
            string szSectionName = "ST3_Item";
            string szKeyName = "MaxItemCount";
            StringBuilder szBuf = new StringBuilder();

            uint nCount = 0;

            SetConfigurationFilePath();
            GetPrivateProfileString(szSectionName, szKeyName, "0", szBuf, 512, m_sConfigFile);
            nCount = (uint)Convert.ToInt32(szBuf.ToString(), 10);

            szSectionName = "Item";
            szKeyName = "MaxItemCount";
            GetPrivateProfileString(szSectionName, szKeyName, "0", szBuf, 512, m_sConfigFile);
            nCount = nCount + (uint)Convert.ToInt32(szBuf.ToString(), 10);

            return nCount;
        }

        /// <summary>
        /// The ini files are looked up in the working directory captured when the control was
        /// built. Selection 0 uses ST3, 1 uses ST3+ and 2 uses ST4; any other value keeps the
        /// previous path.
        /// </summary>
        private void SetConfigurationFilePath()
        {
            switch(nCurrentSafeTrakSelection)
            {
                case 0:
                    m_sConfigFile = m_sPath + "\\ST3_VIOP_Config.ini";
                    break;

                case 1:
                    m_sConfigFile = m_sPath + "\\ST3+_VIOP_Config.ini";
                    break;

                case 2:
                    m_sConfigFile = m_sPath + "\\ST4_VIOP_Config.ini";
                    break;
            }
        }

        /// <summary>
        /// Order matters here. The config path and unused-byte map come first. The customer read
        /// then adds its fields and the flag is set to 16 before the VIOP read, so the VIOP fields
        /// get the shifted indexes. UpdateFinalBuffer runs last, so the snapshot holds both fresh
        /// blocks.
        /// </summary>
        private void bnGetFromSafeTrak_Click_1(object sender, EventArgs e)
        {
            m_bHwConnected = true;
            // The button stays disabled while the blocking device reads run on the UI thread. The
            // wait cursor shows only for that same span.
            this.bnGetFromSafeTrak.Enabled = false;
            flowLayoutPanel1.Controls.Clear();

            Cursor.Current = Cursors.WaitCursor;
            
            SetConfigurationFilePath();
            GetUnusedByteInfo();

            switch (nCurrentSafeTrakSelection)
            {
                case 0:
                    nCustomerParamsBytesIncluded = 0;
                    break;
                case 1:
                case 2:
                    this.ReadFromSafeTrak_CustomerParams();
                    nCustomerParamsBytesIncluded = m_ciCustBuffSize;
                    break;
            }

            this.ReadFromSafeTrak();

            UpdateFinalBuffer();

            Cursor.Current = Cursors.Default;
            System.Threading.Thread.Sleep(500);
            this.bnGetFromSafeTrak.Enabled = true;
            m_bHwConnected = false;
        }

        private void bnClearAll_Click_1(object sender, EventArgs e)
        {
            this.ClearValues();
        }

        private void bnResetSystem_Click_1(object sender, EventArgs e)
        {
            this.ResetSystem();
        }

        private void bnNext_Click_1(object sender, EventArgs e)
        {

        }

        private void gbMain_Enter(object sender, EventArgs e)
        {

        }
        #endregion User Interface Implementation... 
        #region Decode / Encode implementation...

        // -------------------------------------------------------------------------
        // Greatest Common Divisor
        // -------------------------------------------------------------------------
        static int GCD(int numer, int denom)
        {
            // Euclid's algorithm; for example GCD(8, 32) gives 32 % 8 = 0 and returns 8.
            for (; ; )
            {
                int r = denom % numer;
                if (r == 0)
                {
                    return numer;
                }
                denom = numer;
                numer = r;
            }
        }

        string GetFraction(double dbVal)
            {
                int n1 = (int)(dbVal * 32);
                int n2 = 32;
                int x = GCD(n1, n2);
                n1 = n1 / x;
                n2 = n2 / x;

                return n2.ToString() + " / " + n1.ToString();
            }

        /// <summary>
        /// Decodes the 29-byte VIOP buffer using sections ST3_Item1 to ST3_ItemN of the current ini
        /// file, where N is ST3_Item/MaxItemCount. Each section holds Title, Type, StartByte
        /// (1-based), StartBit and Size. Type 1 also has Min and Max; types 0 and 2 have
        /// OptionCount and Op1 to OpN. The result has 60 slots, and slots past the last item stay
        /// null. On any exception the partly filled array is returned after a message.
        /// </summary>
        public OptionsValue[] Options_Decoder_Ring(Byte[] Options)
        {
            int i;
            int x = 0;
            OptionsValue[] tOptionsValue = new OptionsValue[60];
            tOptionsValue.Initialize();

            try
            {
                
                StringBuilder szBuf = new StringBuilder();

                FileStream fs = null;

                try
                {
                    fs = System.IO.File.Open(m_sConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    fs.Close();
                }
                catch
                {
                    MessageBox.Show("Configuration File Not Found!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return tOptionsValue;
                }

                GetPrivateProfileString("ST3_Item", "MaxItemCount", "0", szBuf, 512, m_sConfigFile);
                uint iMaxItems;
                iMaxItems = (uint)Convert.ToInt32(szBuf.ToString(), 10);

                for (i = 1; i <= iMaxItems; i++, x++)
                {
                    String sTitle = "";
                    uint nOptionCount = 0;

                    int iMinVal = 0;
                    int iMaxVal = 0;

                    StringBuilder szBuf1 = new StringBuilder();
                    szBuf1.Capacity = 512;

                    String szTemp;
                    String szItem;
                    szItem = "ST3_Item";

                    szTemp = "Title";
                    // The section name is the prefix plus the item number, for example ST3_Item7.
                    szItem = String.Format("{0}{1}", szItem, i);
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    sTitle = szBuf1.ToString();

                    szTemp = "Type";

                    int iType = -1;
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    iType = Convert.ToInt32(szBuf1.ToString(), 10);

                    switch (iType)
                    {

                        case 1:
                            szTemp = "Min";
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            iMinVal = Convert.ToInt32(szBuf1.ToString(), 10);

                            szTemp = "Max";
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            iMaxVal = Convert.ToInt32(szBuf1.ToString(), 10);
                            break;

                        case 0:
                        case 2:
                            szTemp = "OptionCount";
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            nOptionCount = (uint)Convert.ToInt32(szBuf1.ToString(), 10);
                            break;
                    }

                    // Sized by OptionCount, so type 1 items get an empty option list.
                    Object[] sOption = new Object[(long)nOptionCount];

                    if (nOptionCount > 0)
                    {
                        for (uint iOption = 1; iOption <= nOptionCount; iOption++)
                        {
                            String sOptionValue = "";
                            szTemp = "Op" + iOption;
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            sOptionValue = szBuf1.ToString();
                            sOption.SetValue(sOptionValue, (long)(iOption - 1));
                        }
                    }

                    UInt32 nByteNum = 0;
                    szTemp = "StartByte";
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    nByteNum = (UInt32)Convert.ToInt32(szBuf1.ToString(), 10);

                    UInt32 nStartBit = 0;
                    szTemp = "StartBit";
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    nStartBit = (UInt32)Convert.ToInt32(szBuf1.ToString(), 10);

                    UInt32 nSize = 0;
                    szTemp = "Size";
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    nSize = (UInt32)Convert.ToInt32(szBuf1.ToString(), 10);

                    int iIndex;
                    switch (iType)
                    {
                        case 1:
                            int iValue;
                            // StartByte is 1-based, so byte N of the buffer is Options[N - 1]. The
                            // following byte, 0 past the end of the buffer, is also passed in and
                            // is used only for 16-bit fields.
                            iValue = this.GetValueByPosition((int)nSize, Options[nByteNum - 1], (nByteNum < Options.Length) ? Options[nByteNum] : 0);
                            
                            // Index stored for the encoder: with the customer block present, VIOP
                            // fields move up by 16. For example, StartByte 3 is stored as index 2
                            // for ST3 and index 18 for ST3+/ST4. The read above still uses the
                            // unshifted index into the 29-byte VIOP buffer.
                            if (nCustomerParamsBytesIncluded == m_ciCustBuffSize)
                                nByteNum = nByteNum + (uint)nCustomerParamsBytesIncluded;

                            tOptionsValue[x] = new OptionsValue(sTitle, iValue, iMinVal, iMaxVal, (int)(nByteNum - 1), (int)nStartBit, (int)nSize, iType);
                            break;

                        case 0:
                        case 2:
                            iIndex = this.GetIndexFromBytes(Options[nByteNum - 1], (int)nStartBit, (int)nSize, iType);
                            
                            if (nCustomerParamsBytesIncluded == m_ciCustBuffSize)
                                nByteNum = nByteNum + (uint)nCustomerParamsBytesIncluded;

                            // For type 0, the bit-field value selects entry index + 1 of the Op
                            // list. For type 2, the whole byte is the index. An index at or beyond
                            // OptionCount throws and ends in the catch below.
                            tOptionsValue[x] = new OptionsValue(iIndex, sTitle, (String)sOption[iIndex], sOption, (int)(nByteNum - 1), (int)nStartBit, (int)nSize, iType);
                            break;

                        default:
                            break;
                    }
                }

                return tOptionsValue;
            }
            catch
            {
                MessageBox.Show("Unable To Decode ST3 Params!! Invalid Values From Safe Track Device (Or) Invalid Configuration File!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return tOptionsValue;
            }
        }

        /// <summary>
        /// Size 8–15 returns the first byte. Size 16–23 returns the two bytes big-endian, for
        /// example 0x01, 0x2C gives 256 + 44 = 300. Any other size returns 0.
        /// </summary>
        public Int32 GetValueByPosition(Int32 iSize, Int32 iByte1, Int32 iByte2)
        {
            Int32 iValue = 0;
            Int32 j = 0;

            if (iSize / 8 == 1)
            {
                iValue = iByte1;
            }
            else
            if (iSize / 8 == 2)
            {
                j = (iByte1 << 8) + iByte2;
                iValue = j;
            }
            return iValue;
        }

        /// <summary>
        /// The byte is rendered as eight binary digits with the most significant bit first, so
        /// StartBit 0 is bit 7. For example, 0x2C gives "00101100"; StartBit 2 with Size 3 gives
        /// "101", which is index 5. StartBit + Size above 8 throws. A 1–4 digit pattern maps to its
        /// binary value, and any other pattern leaves the index at 0.
        /// </summary>
        public int GetIndexFromBytes(int iByte, int iStartBit, int iSize, int iType)
        {
            int iIndex = 0;
            string p1;
            string p2;

            p1 = Convert.ToString(iByte, 2).PadLeft(8, '0');
            //  StartBit

            if (iType == 2)
            {
                iIndex = iByte;
            }
            else
            {
                p2 = p1.Substring(iStartBit, iSize);

                switch (p2)
                {

                    case "0":
                        iIndex = 0;
                        break;

                    case "1":
                        iIndex = 1;
                        break;
                    case "0101":
                        iIndex = 5;
                        break;
                    case "00":
                        iIndex = 0;
                        break;

                    case "01":
                        iIndex = 1;
                        break;

                    case "10":
                        iIndex = 2;
                        break;

                    case "11":
                        iIndex = 3;
                        break;

                    case "000":
                        iIndex = 0;
                        break;

                    case "001":
                        iIndex = 1;
                        break;

                    case "010":
                        iIndex = 2;
                        break;

                    case "011":
                        iIndex = 3;
                        break;

                    case "100":
                        iIndex = 4;
                        break;

                    case "101":
                        iIndex = 5;
                        break;

                    case "110":
                        iIndex = 6;
                        break;

                    case "111":
                        iIndex = 7;
                        break;

                    case "0000":
                        iIndex = 0;
                        break;

                    case "0001":
                        iIndex = 1;
                        break;

                    case "0010":
                        iIndex = 2;
                        break;

                    case "0011":
                        iIndex = 3;
                        break;

                    case "0100":
                        iIndex = 4;
                        break;

                    case "0110":
                        iIndex = 6;
                        break;

                    case "0111":
                        iIndex = 7;
                        break;

                    case "1000":
                        iIndex = 8;
                        break;

                    case "1001":
                        iIndex = 9;
                        break;

                    case "1010":
                        iIndex = 10;
                        break;

                    case "1011":
                        iIndex = 11;
                        break;

                    case "1100":
                        iIndex = 12;
                        break;

                    case "1101":
                        iIndex = 13;
                        break;

                    case "1110":
                        iIndex = 14;
                        break;

                    case "1111":
                        iIndex = 15;
                        break;
                }
            }

            return iIndex;
        }

        /// <summary>
        /// Same scheme as the VIOP decoder but over the 16-byte customer block, using sections
        /// Item1 to ItemN and 20 slots. No offset is added, because customer bytes already start at
        /// index 0 of the combined image.
        /// </summary>
        public OptionsValue[] Options_Decoder_Ring_Customer_Params(Byte[] Options)
        {
            int i;
            int x = 0;
            OptionsValue[] tOptionsValue = new OptionsValue[20];
            tOptionsValue.Initialize();

            try
            {
                StringBuilder szBuf = new StringBuilder();

                FileStream fs = null;

                try
                {
                    fs = System.IO.File.Open(m_sConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    fs.Close();
                }
                catch
                {
                    MessageBox.Show("Configuration File Not Found!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return tOptionsValue;
                }

                GetPrivateProfileString("Item", "MaxItemCount", "0", szBuf, 512, m_sConfigFile);
                uint iMaxItems;
                iMaxItems = (uint)Convert.ToInt32(szBuf.ToString(), 10);

                for (i = 1; i <= iMaxItems; i++, x++)
                {
                    String sTitle = "";
                    uint nOptionCount = 0;

                    int iMinVal = 0;
                    int iMaxVal = 0;

                    StringBuilder szBuf1 = new StringBuilder();
                    szBuf1.Capacity = 512;

                    String szTemp;
                    String szItem;
                    szItem = "Item";

                    szTemp = "Title";
                    szItem = String.Format("{0}{1}", szItem, i);
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    sTitle = szBuf1.ToString();

                    szTemp = "Type";

                    int iType = -1;
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    iType = Convert.ToInt32(szBuf1.ToString(), 10);

                    switch (iType)
                    {

                        case 1:
                            szTemp = "Min";
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            iMinVal = Convert.ToInt32(szBuf1.ToString(), 10);

                            szTemp = "Max";
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            iMaxVal = Convert.ToInt32(szBuf1.ToString(), 10);
                            break;

                        case 0:
                        case 2:
                            szTemp = "OptionCount";
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            nOptionCount = (uint)Convert.ToInt32(szBuf1.ToString(), 10);
                            break;
                    }

                    Object[] sOption = new Object[(long)nOptionCount];

                    if (nOptionCount > 0)
                    {
                        for (uint iOption = 1; iOption <= nOptionCount; iOption++)
                        {
                            String sOptionValue = "";
                            szTemp = "Op" + iOption;
                            GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                            sOptionValue = szBuf1.ToString();
                            sOption.SetValue(sOptionValue, (long)(iOption - 1));
                        }
                    }

                    UInt32 nByteNum = 0;
                    szTemp = "StartByte";
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    nByteNum = (UInt32)Convert.ToInt32(szBuf1.ToString(), 10);

                    UInt32 nStartBit = 0;
                    szTemp = "StartBit";
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    nStartBit = (UInt32)Convert.ToInt32(szBuf1.ToString(), 10);

                    UInt32 nSize = 0;
                    szTemp = "Size";
                    GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                    nSize = (UInt32)Convert.ToInt32(szBuf1.ToString(), 10);

                    int iIndex;
                    switch (iType)
                    {
                        
                        case 1:
                            int iValue;
                            iValue = this.GetValueByPosition((int)nSize, Options[nByteNum - 1], (nByteNum < Options.Length) ? Options[nByteNum] : 0);
                           
                            tOptionsValue[x] = new OptionsValue(sTitle, iValue, iMinVal, iMaxVal, (int)(nByteNum - 1), (int)nStartBit, (int)nSize, iType);
                            break;

                        case 0:
                        case 2:
                            iIndex = this.GetIndexFromBytes(Options[nByteNum - 1], (int)nStartBit, (int)nSize, iType);
                            
                            tOptionsValue[x] = new OptionsValue(iIndex, sTitle, (String)sOption[iIndex], sOption, (int)(nByteNum - 1), (int)nStartBit, (int)nSize, iType);
                            break;

                        default:
                            break;
                    }
                }

                return tOptionsValue;
            }
            catch
            {
                MessageBox.Show("Unable To Decode ST3+ Params!! Invalid Values From Safe Track Device (Or) Invalid Configuration File!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return tOptionsValue;
            }
        }

        /// <summary>
        /// Builds the raw option image from the edited fields. ST3 (selection 0) gives 29 bytes;
        /// ST3+ and ST4 give 45 bytes, with the 16 customer bytes first and the 29 VIOP bytes at
        /// index 16–44. The same layout is written to file and split for the device. Returns null
        /// after showing a message if encoding throws.
        /// </summary>
        public byte[] Options_Encoder_Ring(OptionsValue[] Options)
        {
            Int32 OptionCount = 0;

            switch (nCurrentSafeTrakSelection)
            {
                case 0:
                    OptionCount = m_ciViopBuffSize;
                    break;
                case 1:
                case 2:
                    OptionCount = m_ciViopBuffSize + m_ciCustBuffSize;
                    break;
            }

            try
            {
                Byte[] arrByte = new Byte[OptionCount];

                String[] arrBinStr = new String[OptionCount];
                for (int index = 0; index < (arrBinStr.Length); index++)
                {
                    arrBinStr[index] = "00000000";
                }

                // The last byte starts as 0xFF. The copy below replaces it when no field claims
                // it, so 0xFF survives only for a claimed last byte.
                arrBinStr[OptionCount - 1] = "11111111";

                for (int i = 0; i < Options.Length; i++)
                {
                    // The_Byte is an index into the combined image, not the ini StartByte. A field
                    // that spans two bytes also writes its second part into The_Byte + 1.
                    arrBinStr[Options[i].The_Byte] = Options[i].New_Value(arrBinStr[Options[i].The_Byte], 1);

                    if (Options[i].Number_Of_Bytes > 1)
                    {
                        arrBinStr[Options[i].The_Byte + 1] = Options[i].New_Value(arrBinStr[Options[i].The_Byte + 1], 2);
                    }
                }

                for (int i = 0; i < (arrBinStr.Length); i++)
                {
                    arrByte[i] = Convert.ToByte(arrBinStr[i], 2);
                }

                // Any byte that no ini field claims is copied from m_byOutbytes, the last bytes
                // read from the device or loaded from file, so those bytes pass through unchanged.
                // This needs GetUnusedByteInfo and UpdateFinalBuffer to have run for the current
                // module type, because both arrays must be at least OptionCount long.
                for (int i = 0; i < OptionCount; i++)
                {
                    if (m_uiArrUnusedIndex[i] == 0)
                    {
                        arrByte[i] = m_byOutbytes[i];
                    }
                }

                return arrByte;
            }
            catch
            {
                MessageBox.Show("Unable To Encode!! Invalid Values From Fensarix (Or) Invalid Configuration File!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
        }

        #endregion

        #region member functions

        /// <summary>
        /// The selection drives the ini file, buffer sizes and file filters. A selection of -1 is
        /// ignored. Changing it leaves the panel contents as they are.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int iSelIndex = 0;
            if (cb.SelectedIndex != -1)
            {
                iSelIndex = cb.SelectedIndex;

                nCurrentSafeTrakSelection = iSelIndex;

                if (ModuleTypeEvent != null)
                    ModuleTypeEvent(iSelIndex);
            }
        }

        //-------------------------------------------------------
        // Create 2 arrays, one to fetch index (default 1) and
        // another to move to final output buffer (default 0)
        //-------------------------------------------------------
        private void GetUnusedByteInfo()
        {
            // The combined map uses the same layout as the encoder and UpdateFinalBuffer: customer
            // bytes at 0–15, then VIOP bytes at 16–44. ST3 uses the 29 VIOP entries alone.
            switch (nCurrentSafeTrakSelection)
            {
                case 0:
                    m_uiArrUnusedIndex = new uint[m_ciViopBuffSize];
                    this.GetUnusedByteInfo_Viop();

                    for (int i = 0; i < m_ciViopBuffSize; i++)
                    {
                        m_uiArrUnusedIndex[i] = m_uiArrViop[i];
                    }
                    break;

                case 1:
                case 2:
                    m_uiArrUnusedIndex = new uint[m_ciViopBuffSize + m_ciCustBuffSize];

                    this.GetUnusedByteInfo_Cust();
                    this.GetUnusedByteInfo_Viop();

                    int i1, i2, i3;

                    for (i1 = 0; i1 < m_ciCustBuffSize; i1++)
                    {
                        m_uiArrUnusedIndex[i1] = m_uiArrCust[i1];
                    }

                    i2 = 0;
                    i3 = m_ciCustBuffSize;
                    for (; i2 < m_ciViopBuffSize; i2++)
                    {
                        m_uiArrUnusedIndex[i3++] = m_uiArrViop[i2];
                    }
                    break;
            }
        }

        /// <summary>
        /// Marks each VIOP byte covered by an ini field with 1; a 16-bit field marks StartByte and
        /// the byte after it. If the file is missing, a message is shown and the reads return "0",
        /// so no bytes are marked and the encoder copies every byte from the snapshot.
        /// </summary>
        private void GetUnusedByteInfo_Viop()
        {
            StringBuilder szBuf = new StringBuilder();
             Array.Clear(m_uiArrViop, 0, m_uiArrViop.Length);
            try
            {
                FileStream fs = System.IO.File.Open(m_sConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Close();
            }
            catch
            {
                MessageBox.Show("Configuration File Not Found!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            GetPrivateProfileString("ST3_Item", "MaxItemCount", "0", szBuf, 512, m_sConfigFile);
            uint iMaxItems;
            iMaxItems = (uint)Convert.ToInt32(szBuf.ToString(), 10);

            for (int i = 1; i <= iMaxItems; i++)
            {
                string szStartByte = "";
                string szSize = "";
                StringBuilder szBuf1 = new StringBuilder();
                szBuf1.Capacity = 512;
                string szTemp;
                string szItem;
                szItem = "ST3_Item";

                szTemp = "StartByte";
                szItem = String.Format("{0}{1}", szItem, i);
                GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                szStartByte = szBuf1.ToString();

                szTemp = "Size";
                GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                szSize = szBuf1.ToString();

                 uint iSize;
                iSize = (uint)Convert.ToInt32(szSize.ToString(), 10);

                uint nByteNum = 0;
                nByteNum = (uint)Convert.ToInt32(szStartByte.ToString(), 10);

                if (iSize == 16)
                {
                    m_uiArrViop[nByteNum - 1] = 1;
                    m_uiArrViop[nByteNum] = 1;
                }
                else
                {
                    m_uiArrViop[nByteNum - 1] = 1;
                }
            }
        }

        /// <summary>
        /// Marks the customer bytes claimed by the Item sections, with the same 1-based StartByte
        /// and 16-bit rules as the VIOP map.
        /// </summary>
        private void GetUnusedByteInfo_Cust()
        {
            StringBuilder szBuf = new StringBuilder();
            Array.Clear(m_uiArrCust, 0, m_uiArrCust.Length);
            try
            {
                FileStream fs = System.IO.File.Open(m_sConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Close();
            }
            catch
            {
                MessageBox.Show("Configuration File Not Found!!", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            GetPrivateProfileString("Item", "MaxItemCount", "0", szBuf, 512, m_sConfigFile);
            uint iMaxItems;
            iMaxItems = (uint)Convert.ToInt32(szBuf.ToString(), 10);

            for (int i = 1; i <= iMaxItems; i++)
            {
                string szStartByte = "";
                string szSize = "";
                StringBuilder szBuf1 = new StringBuilder();
                szBuf1.Capacity = 512;
                string szTemp;
                string szItem;
                szItem = "Item";

                szTemp = "StartByte";
                szItem = String.Format("{0}{1}", szItem, i);
                GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                szStartByte = szBuf1.ToString();

                szTemp = "Size";
                GetPrivateProfileString(szItem, szTemp, "0", szBuf1, 512, m_sConfigFile);
                szSize = szBuf1.ToString();

                uint iSize;
                iSize = (uint)Convert.ToInt32(szSize.ToString(), 10);

                uint nByteNum = 0;
                nByteNum = (uint)Convert.ToInt32(szStartByte.ToString(), 10);

                if (iSize == 16)
                {
                    m_uiArrCust[nByteNum - 1] = 1;
                    m_uiArrCust[nByteNum] = 1;
                }
                else
                {
                    m_uiArrCust[nByteNum - 1] = 1;
                }
            }
        }

        /// <summary>
        /// Snapshot of the last device or file bytes, used by the encoder for unclaimed bytes.
        /// Customer bytes come first for ST3+ and ST4.
        /// </summary>
        private void UpdateFinalBuffer()
        {
            switch (nCurrentSafeTrakSelection)
            {
                case 0:
                    m_byOutbytes = new Byte[m_ciViopBuffSize];
                    System.Buffer.BlockCopy(m_byViop, 0, m_byOutbytes, 0, m_ciViopBuffSize);
                    break;
                case 1:
                case 2:
                    m_byOutbytes = new Byte[m_ciViopBuffSize + m_ciCustBuffSize];
                    System.Buffer.BlockCopy(m_byCust, 0, m_byOutbytes, 0, m_ciCustBuffSize);
                    System.Buffer.BlockCopy(m_byViop, 0, m_byOutbytes, m_ciCustBuffSize, m_ciViopBuffSize);
                    break;
            }
        }
        #endregion

        #region External Fns

        /// <summary>
        /// Returns the default string when the file, section or key is missing, and writes at most
        /// nSize characters into the buffer.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern UInt32 GetPrivateProfileString(String lpAppName,
                                                            String lpKeyName,
                                                            String lpDefault,
                                                            StringBuilder lpReturnedString,
                                                            UInt32 nSize,
                                                            String lpFileName);


        #endregion


        /// <summary>
        /// Disables itself first so the tick acts once per reset, then releases the UI and marks
        /// the reset wait as over.
        /// </summary>
        private void timViop_Tick(object sender, EventArgs e)
        {
            
            timViop.Enabled = false;

            EnableTabButtons();

            SAfeData.Data.m_bResetTimeout = true;

            m_bHwConnected = false;
        }

        private void bnExport2CSV_Click(object sender, EventArgs e)
        {
            if (flowLayoutPanel1.Controls.Count > 0)
            {
                try
                {
                    SaveFileDialog saveFileDialog;
                    saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "CSV Files (*.csv)|*.csv";
                    saveFileDialog.Title = "Please Enter A Filename To Save Current Configuration Values";

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        String fName = saveFileDialog.FileName;

                        // The false argument overwrites an existing file.
                        StreamWriter textFile = new StreamWriter(fName, false);

                        // Write a header line
                        textFile.WriteLine("TITLE, CURRENT SAFETRACK VALUE");

                        for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
                        {
                            String sTitle = "";
                            String sValue = "";
                            OptionsValue tOption =  (OptionsValue)flowLayoutPanel1.Controls[i];
                            sTitle = tOption.GetTitle();
                            sValue = tOption.GetValue();
                            // Each value is written inside single quotes after its title.
                            String sLine = sTitle + ",'" + sValue + "'";
                            textFile.WriteLine(sLine);
                        }

                        // tell the user what we've done
                        textFile.Close();
                        MessageBox.Show("SafeTrack Configuration Values Saved To File Successfully", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    
                    }
                }
                catch (Exception e1)
                {
                    String szErrMssge = e1.Message;
                    MessageBox.Show(szErrMssge, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
            }
            else
            {
                MessageBox.Show("No SafeTrack Configuration Values To Save", "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }
    }
}
