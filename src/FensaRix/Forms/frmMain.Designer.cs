namespace FensaRix.Forms
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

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
            this.tcMain = new System.Windows.Forms.TabControl();
            this.tpGeneral = new System.Windows.Forms.TabPage();
            this.ucGeneral1 = new FensaRix.Controls.ucGeneral();
            if (m_enumVersion == VERSION.FENSARIX_LITE_VERSION)
            {
                this.tpDiagnostics = new System.Windows.Forms.TabPage();
                this.ucDiagnostics1 = new FensaRix.Controls.ucDiagnostics();
            }
            else if (m_enumVersion == VERSION.FULL_VERSION)
            {
                this.tpBusMon = new System.Windows.Forms.TabPage();
                this.ucMonitor1 = new FensaRix.Controls.ucMonitor();
                this.tpImages = new System.Windows.Forms.TabPage();
                this.ucImages1 = new FensaRix.Controls.ucImages();
                this.tpVIOPOpt = new System.Windows.Forms.TabPage();
                this.ucVIOP1 = new FensaRix.Controls.ucVIOP();
                this.tpCalibration = new System.Windows.Forms.TabPage();
                this.ucCalibration1 = new FensaRix.Controls.ucCalibration();
                this.tpDebug = new System.Windows.Forms.TabPage();
                this.ucDebug1 = new FensaRix.Controls.ucDebug();
                this.tpDiagnostics = new System.Windows.Forms.TabPage();
                this.ucDiagnostics1 = new FensaRix.Controls.ucDiagnostics();
            }
            this.tpVDR = new System.Windows.Forms.TabPage();
            this.ucVDR1 = new FensaRix.Controls.ucVDR();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.tcMain.SuspendLayout();
            this.tpGeneral.SuspendLayout();
            this.tpVDR.SuspendLayout();
            if (m_enumVersion == VERSION.FENSARIX_LITE_VERSION)
            {
                this.tpDiagnostics.SuspendLayout();
            }
            else if (m_enumVersion == VERSION.FULL_VERSION)
            {
                this.tpDiagnostics.SuspendLayout();
                this.tpBusMon.SuspendLayout();
                this.tpImages.SuspendLayout();
                this.tpVIOPOpt.SuspendLayout();
                this.tpCalibration.SuspendLayout();
                this.tpDebug.SuspendLayout();
            }
            this.SuspendLayout();
            // 
            // tcMain
            // 
            this.tcMain.Controls.Add(this.tpGeneral);
            if (m_enumVersion == VERSION.FENSARIX_LITE_VERSION)
            {
                this.tcMain.Controls.Add(this.tpDiagnostics);
            }
            else if (m_enumVersion == VERSION.FULL_VERSION)
            {
                this.tcMain.Controls.Add(this.tpBusMon);
                this.tcMain.Controls.Add(this.tpDiagnostics);
                this.tcMain.Controls.Add(this.tpImages);
                this.tcMain.Controls.Add(this.tpVIOPOpt);
                this.tcMain.Controls.Add(this.tpCalibration);
                this.tcMain.Controls.Add(this.tpDebug);
            }
            this.tcMain.Controls.Add(this.tpVDR);
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.Location = new System.Drawing.Point(0, 0);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedIndex = 0;
            this.tcMain.Size = new System.Drawing.Size(892, 705);
            this.tcMain.TabIndex = 0;
            this.tcMain.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tcMain_Selecting);
            // 
            // tpGeneral
            // 
            this.tpGeneral.BackColor = System.Drawing.SystemColors.Control;
            this.tpGeneral.Controls.Add(this.ucGeneral1);
            this.tpGeneral.Location = new System.Drawing.Point(4, 22);
            this.tpGeneral.Name = "tpGeneral";
            this.tpGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tpGeneral.Size = new System.Drawing.Size(884, 679);
            this.tpGeneral.TabIndex = 0;
            this.tpGeneral.Text = "General";
            // 
            // ucGeneral1
            // 
            this.ucGeneral1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucGeneral1.Location = new System.Drawing.Point(3, 3);
            this.ucGeneral1.Name = "ucGeneral1";
            this.ucGeneral1.Size = new System.Drawing.Size(878, 673);
            this.ucGeneral1.TabIndex = 0;
            this.ucGeneral1.Load += new System.EventHandler(this.ucGeneral1_Load);
            if (m_enumVersion == VERSION.FENSARIX_LITE_VERSION)
            {
                // 
                // tpDiagnostics
                // 
                this.tpDiagnostics.BackColor = System.Drawing.SystemColors.Control;
                this.tpDiagnostics.Controls.Add(this.ucDiagnostics1);
                this.tpDiagnostics.Location = new System.Drawing.Point(4, 22);
                this.tpDiagnostics.Name = "tpDiagnostics";
                this.tpDiagnostics.Size = new System.Drawing.Size(884, 679);
                this.tpDiagnostics.TabIndex = 2;
                this.tpDiagnostics.Text = "Diagnostics";
                // 
                // ucDiagnostics1
                // 
                this.ucDiagnostics1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucDiagnostics1.Location = new System.Drawing.Point(0, 0);
                this.ucDiagnostics1.Name = "ucDiagnostics1";
                this.ucDiagnostics1.Size = new System.Drawing.Size(192, 74);
                this.ucDiagnostics1.TabIndex = 0;
                this.ucDiagnostics1.ModuleTypeEvent += new FensaRix.Classes.ModuleTypeDelegate(this.SafeTrakTypeChanged);
            }
            else if (m_enumVersion == VERSION.FULL_VERSION)
            {
                // 
                // tpBusMon
                // 
                this.tpBusMon.BackColor = System.Drawing.SystemColors.Control;
                this.tpBusMon.Controls.Add(this.ucMonitor1);
                this.tpBusMon.Location = new System.Drawing.Point(4, 22);
                this.tpBusMon.Name = "tpBusMon";
                this.tpBusMon.Padding = new System.Windows.Forms.Padding(3);
                this.tpBusMon.Size = new System.Drawing.Size(884, 679);
                this.tpBusMon.TabIndex = 1;
                this.tpBusMon.Text = "J1939 Bus Monitor";
                // 
                // ucMonitor1
                // 
                this.ucMonitor1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucMonitor1.Location = new System.Drawing.Point(3, 3);
                this.ucMonitor1.Name = "ucMonitor1";
                this.ucMonitor1.Size = new System.Drawing.Size(878, 673);
                this.ucMonitor1.TabIndex = 0;
                this.ucMonitor1.ModuleTypeEvent += new FensaRix.Classes.ModuleTypeDelegate(this.SafeTrakTypeChanged);
                // 
                // tpDiagnostics
                // 
                this.tpDiagnostics.BackColor = System.Drawing.SystemColors.Control;
                this.tpDiagnostics.Controls.Add(this.ucDiagnostics1);
                this.tpDiagnostics.Location = new System.Drawing.Point(4, 22);
                this.tpDiagnostics.Name = "tpDiagnostics";
                this.tpDiagnostics.Size = new System.Drawing.Size(884, 679);
                this.tpDiagnostics.TabIndex = 2;
                this.tpDiagnostics.Text = "Diagnostics";
                // 
                // ucDiagnostics1
                // 
                this.ucDiagnostics1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucDiagnostics1.Location = new System.Drawing.Point(0, 0);
                this.ucDiagnostics1.Name = "ucDiagnostics1";
                this.ucDiagnostics1.Size = new System.Drawing.Size(192, 74);
                this.ucDiagnostics1.TabIndex = 0;
                this.ucDiagnostics1.ModuleTypeEvent += new FensaRix.Classes.ModuleTypeDelegate(this.SafeTrakTypeChanged);
                // 
                // tpImages
                // 
                this.tpImages.BackColor = System.Drawing.SystemColors.Control;
                this.tpImages.Controls.Add(this.ucImages1);
                this.tpImages.Location = new System.Drawing.Point(4, 22);
                this.tpImages.Name = "tpImages";
                this.tpImages.Size = new System.Drawing.Size(884, 679);
                this.tpImages.TabIndex = 3;
                this.tpImages.Text = "Images";
                // 
                // ucImages1
                // 
                this.ucImages1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucImages1.Location = new System.Drawing.Point(0, 0);
                this.ucImages1.Name = "ucImages1";
                this.ucImages1.Size = new System.Drawing.Size(192, 74);
                this.ucImages1.TabIndex = 0;
                this.ucImages1.ModuleTypeEvent += new FensaRix.Classes.ModuleTypeDelegate(this.SafeTrakTypeChanged);
                // 
                // tpVIOPOpt
                // 
                this.tpVIOPOpt.BackColor = System.Drawing.SystemColors.Control;
                this.tpVIOPOpt.Controls.Add(this.ucVIOP1);
                this.tpVIOPOpt.Location = new System.Drawing.Point(4, 22);
                this.tpVIOPOpt.Name = "tpVIOPOpt";
                this.tpVIOPOpt.Size = new System.Drawing.Size(884, 679);
                this.tpVIOPOpt.TabIndex = 4;
                this.tpVIOPOpt.Text = "VIOP Options";
                // 
                // ucVIOP1
                // 
                this.ucVIOP1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucVIOP1.Location = new System.Drawing.Point(0, 0);
                this.ucVIOP1.Name = "ucVIOP1";
                this.ucVIOP1.Size = new System.Drawing.Size(192, 74);
                this.ucVIOP1.TabIndex = 0;
                this.ucVIOP1.ModuleTypeEvent += new FensaRix.Classes.ModuleTypeDelegate(this.SafeTrakTypeChanged);
                // 
                // tpCalibration
                // 
                this.tpCalibration.BackColor = System.Drawing.SystemColors.Control;
                this.tpCalibration.Controls.Add(this.ucCalibration1);
                this.tpCalibration.Location = new System.Drawing.Point(4, 22);
                this.tpCalibration.Name = "tpCalibration";
                this.tpCalibration.Size = new System.Drawing.Size(884, 679);
                this.tpCalibration.TabIndex = 5;
                this.tpCalibration.Text = "Calibration";
                // 
                // ucCalibration1
                // 
                this.ucCalibration1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucCalibration1.Location = new System.Drawing.Point(0, 0);
                this.ucCalibration1.Name = "ucCalibration1";
                this.ucCalibration1.Size = new System.Drawing.Size(192, 74);
                this.ucCalibration1.TabIndex = 0;
                this.ucCalibration1.ModuleTypeEvent += new FensaRix.Classes.ModuleTypeDelegate(this.SafeTrakTypeChanged);
                // 
                // tpDebug
                // 
                this.tpDebug.BackColor = System.Drawing.SystemColors.Control;
                this.tpDebug.Controls.Add(this.ucDebug1);
                this.tpDebug.Location = new System.Drawing.Point(4, 22);
                this.tpDebug.Name = "tpDebug";
                this.tpDebug.Size = new System.Drawing.Size(884, 679);
                this.tpDebug.TabIndex = 6;
                this.tpDebug.Text = "Debug";
                // 
                // ucDebug1
                // 
                this.ucDebug1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ucDebug1.Location = new System.Drawing.Point(0, 0);
                this.ucDebug1.Name = "ucDebug1";
                this.ucDebug1.Size = new System.Drawing.Size(192, 74);
                this.ucDebug1.TabIndex = 0;
            }
            // 
            // tpVDR
            // 
            this.tpVDR.BackColor = System.Drawing.SystemColors.Control;
            this.tpVDR.Controls.Add(this.ucVDR1);
            this.tpVDR.Location = new System.Drawing.Point(4, 22);
            this.tpVDR.Name = "tpVDR";
            this.tpVDR.Size = new System.Drawing.Size(884, 679);
            this.tpVDR.TabIndex = 7;
            this.tpVDR.Text = "VDR";
            // 
            // ucVDR1
            // 
            this.ucVDR1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucVDR1.Location = new System.Drawing.Point(0, 0);
            this.ucVDR1.Name = "ucVDR1";
            this.ucVDR1.Size = new System.Drawing.Size(192, 74);
            this.ucVDR1.TabIndex = 0;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1050, 705);
            this.Controls.Add(this.tcMain);
            this.MinimumSize = new System.Drawing.Size(775, 575);
            this.Name = "frmMain";
            this.Text = "SafeTraK3 J1939 Tool ";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.tcMain.ResumeLayout(false);
            this.tpGeneral.ResumeLayout(false);
            this.tpVDR.ResumeLayout(false);
            if (m_enumVersion == VERSION.FENSARIX_LITE_VERSION)
            {
                this.tpDiagnostics.ResumeLayout(false);
            }
            else if (m_enumVersion == VERSION.FULL_VERSION)
            {
                this.tpDiagnostics.ResumeLayout(false);
                this.tpBusMon.ResumeLayout(false);
                this.tpImages.ResumeLayout(false);
                this.tpVIOPOpt.ResumeLayout(false);
                this.tpCalibration.ResumeLayout(false);
                this.tpDebug.ResumeLayout(false);
            }
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tcMain;
        private System.Windows.Forms.TabPage tpGeneral;
        private System.Windows.Forms.TabPage tpBusMon;
        private System.Windows.Forms.TabPage tpDiagnostics;
        private System.Windows.Forms.TabPage tpImages;
        private System.Windows.Forms.TabPage tpVIOPOpt;
        private System.Windows.Forms.TabPage tpCalibration;
        private System.Windows.Forms.TabPage tpDebug;
        private System.Windows.Forms.TabPage tpVDR;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private FensaRix.Controls.ucGeneral ucGeneral1;
        private FensaRix.Controls.ucDiagnostics ucDiagnostics1;
        private FensaRix.Controls.ucImages ucImages1;
        private FensaRix.Controls.ucMonitor ucMonitor1;
        private FensaRix.Controls.ucVIOP ucVIOP1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private FensaRix.Controls.ucCalibration ucCalibration1;
        private FensaRix.Controls.ucDebug ucDebug1;
        private FensaRix.Controls.ucVDR ucVDR1;
    }
}
