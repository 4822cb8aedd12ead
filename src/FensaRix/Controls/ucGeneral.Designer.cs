namespace FensaRix.Controls
{
    partial class ucGeneral
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.lbDeviceId = new System.Windows.Forms.Label();
            this.cbDeviceIdSelect = new System.Windows.Forms.ComboBox();
            this.lbDeviceSelection = new System.Windows.Forms.Label();
            this.cbCanDeviceSelect = new System.Windows.Forms.ComboBox();
            this.bnResSys = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lbStatus = new System.Windows.Forms.ListBox();
            this.gbReset = new System.Windows.Forms.GroupBox();
            this.bnResDSP = new System.Windows.Forms.Button();
            this.lblSN = new System.Windows.Forms.Label();
            this.lblSNTitle = new System.Windows.Forms.Label();
            this.lblCal = new System.Windows.Forms.Label();
            this.lblCalTitle = new System.Windows.Forms.Label();
            this.lblDSP = new System.Windows.Forms.Label();
            this.lblDSPTitle = new System.Windows.Forms.Label();
            this.lblVIOP = new System.Windows.Forms.Label();
            this.lblVIOPTitle = new System.Windows.Forms.Label();
            this.lblECU = new System.Windows.Forms.Label();
            this.lblECUTitle = new System.Windows.Forms.Label();
            this.bnClearAll = new System.Windows.Forms.Button();
            this.bnGetSerial = new System.Windows.Forms.Button();
            this.bnGetPart = new System.Windows.Forms.Button();
            this.timResetSystem = new System.Windows.Forms.Timer(this.components);
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.cmbBaudRate = new System.Windows.Forms.ComboBox();
            this.gbMain.SuspendLayout();
            this.gbReset.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.cmbBaudRate);
            this.gbMain.Controls.Add(this.lblBaudRate);
            this.gbMain.Controls.Add(this.lbDeviceId);
            this.gbMain.Controls.Add(this.cbDeviceIdSelect);
            this.gbMain.Controls.Add(this.lbDeviceSelection);
            this.gbMain.Controls.Add(this.cbCanDeviceSelect);
            this.gbMain.Controls.Add(this.bnResSys);
            this.gbMain.Controls.Add(this.label2);
            this.gbMain.Controls.Add(this.lbStatus);
            this.gbMain.Controls.Add(this.gbReset);
            this.gbMain.Controls.Add(this.lblSN);
            this.gbMain.Controls.Add(this.lblSNTitle);
            this.gbMain.Controls.Add(this.lblCal);
            this.gbMain.Controls.Add(this.lblCalTitle);
            this.gbMain.Controls.Add(this.lblDSP);
            this.gbMain.Controls.Add(this.lblDSPTitle);
            this.gbMain.Controls.Add(this.lblVIOP);
            this.gbMain.Controls.Add(this.lblVIOPTitle);
            this.gbMain.Controls.Add(this.lblECU);
            this.gbMain.Controls.Add(this.lblECUTitle);
            this.gbMain.Controls.Add(this.bnClearAll);
            this.gbMain.Controls.Add(this.bnGetSerial);
            this.gbMain.Controls.Add(this.bnGetPart);
            this.gbMain.Location = new System.Drawing.Point(19, 9);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(589, 511);
            this.gbMain.TabIndex = 0;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "System Info";
            // 
            // lbDeviceId
            // 
            this.lbDeviceId.AutoSize = true;
            this.lbDeviceId.Location = new System.Drawing.Point(143, 66);
            this.lbDeviceId.Name = "lbDeviceId";
            this.lbDeviceId.Size = new System.Drawing.Size(54, 15);
            this.lbDeviceId.TabIndex = 25;
            this.lbDeviceId.Text = "DeviceId";
            // 
            // cbDeviceIdSelect
            // 
            this.cbDeviceIdSelect.FormattingEnabled = true;
            this.cbDeviceIdSelect.Location = new System.Drawing.Point(243, 66);
            this.cbDeviceIdSelect.Name = "cbDeviceIdSelect";
            this.cbDeviceIdSelect.Size = new System.Drawing.Size(200, 23);
            this.cbDeviceIdSelect.TabIndex = 24;
            this.cbDeviceIdSelect.SelectedIndexChanged += new System.EventHandler(this.cbCanDeviceIdSelect_SelectedIndexChanged);
            // 
            // lbDeviceSelection
            // 
            this.lbDeviceSelection.AutoSize = true;
            this.lbDeviceSelection.Location = new System.Drawing.Point(143, 36);
            this.lbDeviceSelection.Name = "lbDeviceSelection";
            this.lbDeviceSelection.Size = new System.Drawing.Size(71, 15);
            this.lbDeviceSelection.TabIndex = 23;
            this.lbDeviceSelection.Text = "CAN Device";
            // 
            // cbCanDeviceSelect
            // 
            this.cbCanDeviceSelect.FormattingEnabled = true;
            this.cbCanDeviceSelect.Location = new System.Drawing.Point(243, 31);
            this.cbCanDeviceSelect.Name = "cbCanDeviceSelect";
            this.cbCanDeviceSelect.Size = new System.Drawing.Size(256, 23);
            this.cbCanDeviceSelect.TabIndex = 22;
            this.cbCanDeviceSelect.SelectedIndexChanged += new System.EventHandler(this.cbCanDeviceSelect_SelectedIndexChanged);
            // 
            // bnResSys
            // 
            this.bnResSys.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnResSys.Location = new System.Drawing.Point(75, 336);
            this.bnResSys.Name = "bnResSys";
            this.bnResSys.Size = new System.Drawing.Size(367, 37);
            this.bnResSys.TabIndex = 2;
            this.bnResSys.Text = "Reset System";
            this.bnResSys.UseVisualStyleBackColor = true;
            this.bnResSys.Click += new System.EventHandler(this.bnResSys_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 381);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 15);
            this.label2.TabIndex = 19;
            this.label2.Text = "Status";
            // 
            // lbStatus
            // 
            this.lbStatus.FormattingEnabled = true;
            this.lbStatus.ItemHeight = 15;
            this.lbStatus.Location = new System.Drawing.Point(19, 403);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(508, 94);
            this.lbStatus.TabIndex = 18;
            // 
            // gbReset
            // 
            this.gbReset.Controls.Add(this.bnResDSP);
            this.gbReset.Location = new System.Drawing.Point(19, 320);
            this.gbReset.Name = "gbReset";
            this.gbReset.Size = new System.Drawing.Size(12, 12);
            this.gbReset.TabIndex = 4;
            this.gbReset.TabStop = false;
            this.gbReset.Text = "Resets";
            this.gbReset.Visible = false;
            // 
            // bnResDSP
            // 
            this.bnResDSP.Location = new System.Drawing.Point(2, 83);
            this.bnResDSP.Name = "bnResDSP";
            this.bnResDSP.Size = new System.Drawing.Size(12, 12);
            this.bnResDSP.TabIndex = 1;
            this.bnResDSP.Text = "Reset DSP";
            this.bnResDSP.UseVisualStyleBackColor = true;
            this.bnResDSP.Visible = false;
            this.bnResDSP.Click += new System.EventHandler(this.bnResDSP_Click);
            // 
            // lblSN
            // 
            this.lblSN.BackColor = System.Drawing.Color.Transparent;
            this.lblSN.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblSN.Location = new System.Drawing.Point(241, 278);
            this.lblSN.Name = "lblSN";
            this.lblSN.Size = new System.Drawing.Size(163, 18);
            this.lblSN.TabIndex = 12;
            // 
            // lblSNTitle
            // 
            this.lblSNTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblSNTitle.Location = new System.Drawing.Point(148, 278);
            this.lblSNTitle.Name = "lblSNTitle";
            this.lblSNTitle.Size = new System.Drawing.Size(93, 18);
            this.lblSNTitle.TabIndex = 11;
            this.lblSNTitle.Text = "S/N:";
            this.lblSNTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblCal
            // 
            this.lblCal.BackColor = System.Drawing.Color.Transparent;
            this.lblCal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblCal.Location = new System.Drawing.Point(241, 212);
            this.lblCal.Name = "lblCal";
            this.lblCal.Size = new System.Drawing.Size(163, 18);
            this.lblCal.TabIndex = 10;
            // 
            // lblCalTitle
            // 
            this.lblCalTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblCalTitle.Location = new System.Drawing.Point(148, 213);
            this.lblCalTitle.Name = "lblCalTitle";
            this.lblCalTitle.Size = new System.Drawing.Size(93, 18);
            this.lblCalTitle.TabIndex = 9;
            this.lblCalTitle.Text = "Cal. P/N:";
            this.lblCalTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblDSP
            // 
            this.lblDSP.BackColor = System.Drawing.Color.Transparent;
            this.lblDSP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblDSP.Location = new System.Drawing.Point(241, 194);
            this.lblDSP.Name = "lblDSP";
            this.lblDSP.Size = new System.Drawing.Size(163, 18);
            this.lblDSP.TabIndex = 8;
            // 
            // lblDSPTitle
            // 
            this.lblDSPTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblDSPTitle.Location = new System.Drawing.Point(148, 196);
            this.lblDSPTitle.Name = "lblDSPTitle";
            this.lblDSPTitle.Size = new System.Drawing.Size(93, 18);
            this.lblDSPTitle.TabIndex = 7;
            this.lblDSPTitle.Text = "DSP P/N:";
            this.lblDSPTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblVIOP
            // 
            this.lblVIOP.BackColor = System.Drawing.Color.Transparent;
            this.lblVIOP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVIOP.Location = new System.Drawing.Point(241, 176);
            this.lblVIOP.Name = "lblVIOP";
            this.lblVIOP.Size = new System.Drawing.Size(163, 18);
            this.lblVIOP.TabIndex = 6;
            // 
            // lblVIOPTitle
            // 
            this.lblVIOPTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblVIOPTitle.Location = new System.Drawing.Point(148, 177);
            this.lblVIOPTitle.Name = "lblVIOPTitle";
            this.lblVIOPTitle.Size = new System.Drawing.Size(93, 18);
            this.lblVIOPTitle.TabIndex = 5;
            this.lblVIOPTitle.Text = "VIOP P/N:";
            this.lblVIOPTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblECU
            // 
            this.lblECU.BackColor = System.Drawing.Color.Transparent;
            this.lblECU.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblECU.Location = new System.Drawing.Point(241, 158);
            this.lblECU.Name = "lblECU";
            this.lblECU.Size = new System.Drawing.Size(163, 18);
            this.lblECU.TabIndex = 4;
            // 
            // lblECUTitle
            // 
            this.lblECUTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblECUTitle.Location = new System.Drawing.Point(148, 158);
            this.lblECUTitle.Name = "lblECUTitle";
            this.lblECUTitle.Size = new System.Drawing.Size(93, 18);
            this.lblECUTitle.TabIndex = 3;
            this.lblECUTitle.Text = "ECU P/N:";
            this.lblECUTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // bnClearAll
            // 
            this.bnClearAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnClearAll.Location = new System.Drawing.Point(435, 158);
            this.bnClearAll.Name = "bnClearAll";
            this.bnClearAll.Size = new System.Drawing.Size(93, 37);
            this.bnClearAll.TabIndex = 2;
            this.bnClearAll.Text = "Clear All";
            this.bnClearAll.UseVisualStyleBackColor = true;
            this.bnClearAll.Click += new System.EventHandler(this.bnClearAll_Click);
            // 
            // bnGetSerial
            // 
            this.bnGetSerial.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnGetSerial.Location = new System.Drawing.Point(20, 268);
            this.bnGetSerial.Name = "bnGetSerial";
            this.bnGetSerial.Size = new System.Drawing.Size(121, 37);
            this.bnGetSerial.TabIndex = 1;
            this.bnGetSerial.Text = "Get Serial Number";
            this.bnGetSerial.UseVisualStyleBackColor = true;
            this.bnGetSerial.Click += new System.EventHandler(this.bnGetSerial_Click);
            // 
            // bnGetPart
            // 
            this.bnGetPart.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnGetPart.Location = new System.Drawing.Point(20, 158);
            this.bnGetPart.Name = "bnGetPart";
            this.bnGetPart.Size = new System.Drawing.Size(121, 37);
            this.bnGetPart.TabIndex = 0;
            this.bnGetPart.Text = "Get Part Numbers";
            this.bnGetPart.UseVisualStyleBackColor = true;
            this.bnGetPart.Click += new System.EventHandler(this.bnGetPart_Click);
            // 
            // timResetSystem
            // 
            this.timResetSystem.Tick += new System.EventHandler(this.tim_SystemResetUpdate);
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.AutoSize = true;
            this.lblBaudRate.Location = new System.Drawing.Point(143, 100);
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Size = new System.Drawing.Size(65, 15);
            this.lblBaudRate.TabIndex = 26;
            this.lblBaudRate.Text = "Baud Rate";
            // 
            // cmbBaudRate
            // 
            this.cmbBaudRate.FormattingEnabled = true;
            this.cmbBaudRate.Location = new System.Drawing.Point(243, 100);
            this.cmbBaudRate.Name = "cmbBaudRate";
            this.cmbBaudRate.Size = new System.Drawing.Size(102, 23);
            this.cmbBaudRate.TabIndex = 27;
            this.cmbBaudRate.SelectedIndexChanged += new System.EventHandler(this.cmbBaudRate_SelectedIndexChanged);
            // 
            // ucGeneral
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ucGeneral";
            this.Size = new System.Drawing.Size(665, 524);
            this.Load += new System.EventHandler(this.ucGeneral_Load);
            this.Resize += new System.EventHandler(this.ucGeneral_Resize);
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.gbReset.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Button bnGetSerial;
        private System.Windows.Forms.Button bnGetPart;
        private System.Windows.Forms.Label lblECU;
        private System.Windows.Forms.Label lblECUTitle;
        private System.Windows.Forms.Button bnClearAll;
        private System.Windows.Forms.Label lblSN;
        private System.Windows.Forms.Label lblSNTitle;
        private System.Windows.Forms.Label lblCal;
        private System.Windows.Forms.Label lblCalTitle;
        private System.Windows.Forms.Label lblDSP;
        private System.Windows.Forms.Label lblDSPTitle;
        private System.Windows.Forms.Label lblVIOP;
        private System.Windows.Forms.Label lblVIOPTitle;
        private System.Windows.Forms.ListBox lbStatus;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Timer timResetSystem;
        private System.Windows.Forms.Button bnResSys;
        private System.Windows.Forms.GroupBox gbReset;
        private System.Windows.Forms.Button bnResDSP;
        private System.Windows.Forms.Label lbDeviceSelection;
        private System.Windows.Forms.ComboBox cbCanDeviceSelect;
        private System.Windows.Forms.ComboBox cbDeviceIdSelect;
        private System.Windows.Forms.Label lbDeviceId;
        private System.Windows.Forms.Label lblBaudRate;
        private System.Windows.Forms.ComboBox cmbBaudRate;
    }
}
