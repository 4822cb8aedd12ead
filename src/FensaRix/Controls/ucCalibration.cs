using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using FensaRix.Classes;

namespace FensaRix.Controls
{
    /// <summary>
    /// Panel for choosing the module type and then saving, writing or editing its calibration.
    /// </summary>
    public class ucCalibration : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Button bnEditCal;
        private System.Windows.Forms.Button bnFileWrite;
        private System.Windows.Forms.Button bnFileSave;
        private System.Windows.Forms.Timer Lockbuttons;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.GroupBox gbCalibration;

        private IP_Monitor ipMon;

        public ucCalibration()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stays 0 until a module type is picked, so file operations take the SafeTraK 3 branch by
        /// default.
        /// </summary>
        private int nCurrentSafeTrakSelection;

        /// <summary>
        /// Starts at the desktop and is replaced by the last folder picked in SaveCal or LoadCal.
        /// </summary>
        private string strFolderLocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        private delegate void UpdateGBCalDelegate(List<object> items);

        public bool m_bHwConnected;

        #region " Events and Handlers "
        public event DisplayControlErrorDelegate DisplayControlError;
        void ShowError(string pText)
        {
            if (DisplayControlError != null)
                DisplayControlError(this, new ControlErrorEventArgs(pText.Trim()));
        }

        public event FileNameRequestDelegate FileNameRequest;

        public event ModuleTypeDelegate ModuleTypeEvent;
        #endregion

        #region " Control Routines "

        /// <summary>
        /// Moves control to center of visible form
        /// </summary>
        void MoveControls()
        {
            // get the size of the control
            int top = 0;
            int left = 0;
            int h = 0;
            int w = 0;

            w = pnlMain.Width;
            h = pnlMain.Height;

            // Centres pnlMain with an 8-pixel minimum margin. With the designer sizes, 605x332
            // around 556x310, left = 302 - 278 = 24 and top = 166 - 155 = 11. When the control is
            // smaller than the panel, the margin stays at 8 and the panel runs past the right or
            // bottom edge.
            top = this.Height / 2 - h / 2;
            left = this.Width / 2 - w / 2;

            if (left < 8)
                left = 8;
            if (top < 8)
                top = 8;


            pnlMain.Top = top;
            pnlMain.Left = left;
        }

        public void SelectValue(int index)
        {
            // Setting SelectedIndex raises SelectedIndexChanged when the index changes, which also
            // fires ModuleTypeEvent. An index outside 0 to 2 throws.
            comboBox1.SelectedIndex = index;
            nCurrentSafeTrakSelection = index;
        }

        #endregion
        private void EditCalibration()
        {
            try
            {
                // Stays disabled until the monitor ends (Lockbuttons_Tick), so only one calpick.exe,
                // which IP_Monitor starts once it listens, runs from here.
                bnEditCal.Enabled = false;
                ipMon = new IP_Monitor();
                ipMon.OnStatusChange += new IP_Monitor.MyStatus(ipMon_OnStatusChange);
                ipMon.Start();
                Lockbuttons.Enabled = true;
            }
            catch
            {
                ShowError("Unable to run calPick.exe.");
            }
        }



        void SetHwConnected(bool bHwConnected)
        {

            m_bHwConnected = bHwConnected;

        }

        void ipMon_OnStatusChange(object sender, IP_Monitor.StatusChangeEventArgs e)
        {
            List<object> items = new List<object>();
            items.Add(e.Status);
            items.Add(e.Current);
            items.Add(e.Total);
            items.Add(e.Error);

            // Called from the monitor's thread. Invoke runs UpdateGBCal on the UI thread with
            // status, current, total and error, in that order.
            this.Invoke(new UpdateGBCalDelegate(UpdateGBCal), new object[] { items });
        }

        private void UpdateGBCal(List<object> items)
        {
            gbCalibration.Text = "Calibration - " + (string)items[0];
        }

        #region " Calibration Nudge "
        /// <summary>
        /// Later = Too near alarms more sensitive
        /// </summary>
        private void LaterWarnings()
        {
            string sStatus;
            // Each nudge creates its own flash handler and shows whatever status text it returns.
            ICyclopsFlash flash = new CyclopsFlashProc();
            sStatus = flash.SetCalNudge(CalNudge.Later_Warnings);
            System.Windows.Forms.MessageBox.Show(sStatus);
        }
        /// <summary>
        /// Earlier = Move out alarm is less sensitive
        /// </summary>
        private void EarlierWarnings()
        {
            string sStatus;
            ICyclopsFlash flash = new CyclopsFlashProc();
            sStatus = flash.SetCalNudge(CalNudge.Earlier_Warnings);
            System.Windows.Forms.MessageBox.Show(sStatus);
        }
        /// <summary>
        /// Left = Alarm will move toward hazard (Outboard) by about 1/4"
        /// </summary>
        private void LeftWarnings()
        {
            string sStatus;
            ICyclopsFlash flash = new CyclopsFlashProc();
            sStatus = flash.SetCalNudge(CalNudge.Later_Left);
            System.Windows.Forms.MessageBox.Show(sStatus);
        }
        /// <summary>
        /// Right = Alarm will move toward hazard (Inboard) by about 1/4"
        /// </summary>
        private void RightWarnings()
        {
            string sStatus;
            ICyclopsFlash flash = new CyclopsFlashProc();
            sStatus = flash.SetCalNudge(CalNudge.Later_Right);
            System.Windows.Forms.MessageBox.Show(sStatus);
        }
        /// <summary>
        /// Saves the current calibration
        /// </summary>
        private void SaveCal()
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            fbd.SelectedPath = strFolderLocation;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                this.Invalidate();
                ICyclopsFlash flash = new CyclopsFlashProc();
                strFolderLocation = fbd.SelectedPath;
                // Index 0 uses SaveCurrentThreeToFile, and 1 and 2 share SaveCurrentFourToFile.
                // Any other value writes nothing, but the chosen folder is still kept.
                switch (nCurrentSafeTrakSelection)
                {
                    case 0:
                        flash.SaveCurrentThreeToFile(strFolderLocation);
                        break;
                    case 1:
                    case 2:
                        flash.SaveCurrentFourToFile(strFolderLocation);
                        break;
                }

            }
        }
        /// <summary>
        /// Loads a calibration from a file
        /// </summary>
        private void LoadCal()
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            // The folder must already exist, so the new-folder button is hidden.
            fbd.ShowNewFolderButton = false;
            fbd.SelectedPath = strFolderLocation;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                ICyclopsFlash flash = new CyclopsFlashProc();
                strFolderLocation = fbd.SelectedPath;
                // Same index mapping as SaveCal, passing the chosen folder to the ToSafeTrak call.
                switch (nCurrentSafeTrakSelection)
                {
                    case 0:
                        flash.SaveCurrentThreeToSafeTrak(strFolderLocation);
                        break;
                    case 1:
                    case 2:
                        flash.SaveCurrentFourToSafeTrak(strFolderLocation);
                        break;
                }
            }
        }
        #endregion
        private void Abort()
        {
            if (ipMon != null) ipMon.Stop();
        }

        #region " Event Handlers "

        private void ucCalibration_Load(object sender, EventArgs e)
        {
            MoveControls();
        }
        private void bnEditCal_Click(object sender, EventArgs e)
        {
            EditCalibration();
        }

        private void bnAdjLaterWarn_Click(object sender, EventArgs e)
        {
            LaterWarnings();
        }

        private void bnAdjRight_Click(object sender, EventArgs e)
        {
            RightWarnings();
        }

        private void bnAdjEarWarn_Click(object sender, EventArgs e)
        {
            EarlierWarnings();
        }

        private void bnAdjLeft_Click(object sender, EventArgs e)
        {
            LeftWarnings();
        }

        private void bnFileSave_Click(object sender, EventArgs e)
        {
            // The flag is true only while the save dialog and write run.
            SetHwConnected(true);
            SaveCal();
            SetHwConnected(false);
        }

        private void bnFileWrite_Click(object sender, EventArgs e)
        {
            // The flag is true only while the load dialog and write run.
            SetHwConnected(true);
            LoadCal();
            SetHwConnected(false);
        }

        private void bnResDSP_Click(object sender, EventArgs e)
        {
            // RESET_DSP carries no payload, so an empty buffer is passed.
            byte[] buf = new byte[] { };
            Commands.Send((int)SafeTrakCommand.RESET_DSP, "reboot", ref buf);
        }

        private void bnResSys_Click(object sender, EventArgs e)
        {
            ResetSafeTrak.Now();
        }

        private void ucCalibration_Resize(object sender, EventArgs e)
        {
            MoveControls();
        }


        #endregion


        private void Lockbuttons_Tick(object sender, EventArgs e)
        {
            // Once the monitor is no longer alive, the edit button is re-enabled and the timer
            // stops itself.
            if (ipMon != null && !ipMon.IsAlive)
            {
                bnEditCal.Enabled = true;
                Lockbuttons.Enabled = false;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Abort();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int nSelected = 0;
            // SelectedIndex is -1 when the selection is cleared. The previous module type is then
            // kept and no event is raised.
            if (cb.SelectedIndex != -1)
            {
                nSelected = cb.SelectedIndex;
                nCurrentSafeTrakSelection = nSelected;
                
                if (ModuleTypeEvent != null)
                {
                    ModuleTypeEvent(nSelected);
                }
                
            }
        }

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
            this.bnEditCal = new System.Windows.Forms.Button();
            this.bnFileWrite = new System.Windows.Forms.Button();
            this.bnFileSave = new System.Windows.Forms.Button();
            this.Lockbuttons = new System.Windows.Forms.Timer(this.components);
            this.pnlMain = new System.Windows.Forms.Panel();
            this.gbCalibration = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.pnlMain.SuspendLayout();
            this.gbCalibration.SuspendLayout();
            this.SuspendLayout();
            // 
            // bnEditCal
            // 
            this.bnEditCal.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnEditCal.Location = new System.Drawing.Point(61, 120);
            this.bnEditCal.Name = "bnEditCal";
            this.bnEditCal.Size = new System.Drawing.Size(264, 24);
            this.bnEditCal.TabIndex = 0;
            this.bnEditCal.Text = "Edit Calibration";
            this.bnEditCal.UseVisualStyleBackColor = true;
            this.bnEditCal.Click += new System.EventHandler(this.bnEditCal_Click);
            // 
            // bnFileWrite
            // 
            this.bnFileWrite.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnFileWrite.Location = new System.Drawing.Point(61, 163);
            this.bnFileWrite.Name = "bnFileWrite";
            this.bnFileWrite.Size = new System.Drawing.Size(264, 24);
            this.bnFileWrite.TabIndex = 1;
            this.bnFileWrite.Text = "Write Current SafeTrak Calibration from File";
            this.bnFileWrite.UseVisualStyleBackColor = true;
            this.bnFileWrite.Click += new System.EventHandler(this.bnFileWrite_Click);
            // 
            // bnFileSave
            // 
            this.bnFileSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnFileSave.Location = new System.Drawing.Point(61, 77);
            this.bnFileSave.Name = "bnFileSave";
            this.bnFileSave.Size = new System.Drawing.Size(264, 24);
            this.bnFileSave.TabIndex = 0;
            this.bnFileSave.Text = "Save Current SafeTrak Calibration to File";
            this.bnFileSave.UseVisualStyleBackColor = true;
            this.bnFileSave.Click += new System.EventHandler(this.bnFileSave_Click);
            // 
            // Lockbuttons
            // 
            this.Lockbuttons.Tick += new System.EventHandler(this.Lockbuttons_Tick);
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.gbCalibration);
            this.pnlMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.pnlMain.Location = new System.Drawing.Point(14, 3);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(556, 310);
            this.pnlMain.TabIndex = 4;
            // 
            // gbCalibration
            // 
            this.gbCalibration.Controls.Add(this.label1);
            this.gbCalibration.Controls.Add(this.comboBox1);
            this.gbCalibration.Controls.Add(this.bnFileWrite);
            this.gbCalibration.Controls.Add(this.bnFileSave);
            this.gbCalibration.Controls.Add(this.bnEditCal);
            this.gbCalibration.Location = new System.Drawing.Point(90, 4);
            this.gbCalibration.Name = "gbCalibration";
            this.gbCalibration.Size = new System.Drawing.Size(378, 262);
            this.gbCalibration.TabIndex = 4;
            this.gbCalibration.TabStop = false;
            this.gbCalibration.Text = "Calibration";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(86, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Module Type";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "SafeTraK 3",
            "SafeTraK 3+",
            "SafeTraK 4"});
            this.comboBox1.Location = new System.Drawing.Point(172, 27);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 21);
            this.comboBox1.TabIndex = 2;
            this.comboBox1.Text = "SafeTraK 3";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // ucCalibration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlMain);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ucCalibration";
            this.Size = new System.Drawing.Size(605, 332);
            this.Load += new System.EventHandler(this.ucCalibration_Load);
            this.Resize += new System.EventHandler(this.ucCalibration_Resize);
            this.pnlMain.ResumeLayout(false);
            this.gbCalibration.ResumeLayout(false);
            this.gbCalibration.PerformLayout();
            this.ResumeLayout(false);
        }

    }
}
