using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FensaRix.Controls
{
    partial class ucDiagnostics
    {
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

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbDTC = new System.Windows.Forms.GroupBox();
            this.lbActive = new System.Windows.Forms.ListBox();
            this.lbPrev = new System.Windows.Forms.ListBox();
            this.bnPrevClear = new System.Windows.Forms.Button();
            this.bnPrevSaveFile = new System.Windows.Forms.Button();
            this.bnPrevSaveClipboard = new System.Windows.Forms.Button();
            this.bnActiveClear = new System.Windows.Forms.Button();
            this.bnActiveSaveFile = new System.Windows.Forms.Button();
            this.bnActiveSaveClipboard = new System.Windows.Forms.Button();
            this.bnDM2ClearFaults = new System.Windows.Forms.Button();
            this.bnDM2ReadFaults = new System.Windows.Forms.Button();
            this.bnDM1ClearFaults = new System.Windows.Forms.Button();
            this.bnDM1ReadFaults = new System.Windows.Forms.Button();
            this.gbTests = new System.Windows.Forms.GroupBox();
            this.lbTest = new System.Windows.Forms.ListBox();
            this.bnTestExec = new System.Windows.Forms.Button();
            this.cboTest = new System.Windows.Forms.ComboBox();
            this.bnTestClear = new System.Windows.Forms.Button();
            this.bnTestSaveFile = new System.Windows.Forms.Button();
            this.bnTestSaveClipboard = new System.Windows.Forms.Button();
            this.timActive = new System.Windows.Forms.Timer(this.components);
            this.timPrev = new System.Windows.Forms.Timer(this.components);
            this.timTest = new System.Windows.Forms.Timer(this.components);
            this.cbSafeTrakType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gbSafeTrakType = new System.Windows.Forms.GroupBox();
            this.gbDTC.SuspendLayout();
            this.gbTests.SuspendLayout();
            this.gbSafeTrakType.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbDTC
            // 
            this.gbDTC.Controls.Add(this.lbActive);
            this.gbDTC.Controls.Add(this.lbPrev);
            this.gbDTC.Controls.Add(this.bnPrevClear);
            this.gbDTC.Controls.Add(this.bnPrevSaveFile);
            this.gbDTC.Controls.Add(this.bnPrevSaveClipboard);
            this.gbDTC.Controls.Add(this.bnActiveClear);
            this.gbDTC.Controls.Add(this.bnActiveSaveFile);
            this.gbDTC.Controls.Add(this.bnActiveSaveClipboard);
            this.gbDTC.Controls.Add(this.bnDM2ClearFaults);
            this.gbDTC.Controls.Add(this.bnDM2ReadFaults);
            this.gbDTC.Controls.Add(this.bnDM1ClearFaults);
            this.gbDTC.Controls.Add(this.bnDM1ReadFaults);
            this.gbDTC.Location = new System.Drawing.Point(8, 65);
            this.gbDTC.Name = "gbDTC";
            this.gbDTC.Size = new System.Drawing.Size(608, 352);
            this.gbDTC.TabIndex = 0;
            this.gbDTC.TabStop = false;
            this.gbDTC.Text = "Diagnostic Trouble Codes";
            // 
            // lbActive
            // 
            this.lbActive.FormattingEnabled = true;
            this.lbActive.HorizontalScrollbar = true;
            this.lbActive.Location = new System.Drawing.Point(168, 16);
            this.lbActive.Name = "lbActive";
            this.lbActive.ScrollAlwaysVisible = true;
            this.lbActive.Size = new System.Drawing.Size(304, 160);
            this.lbActive.TabIndex = 11;
            // 
            // lbPrev
            // 
            this.lbPrev.FormattingEnabled = true;
            this.lbPrev.HorizontalScrollbar = true;
            this.lbPrev.Location = new System.Drawing.Point(168, 184);
            this.lbPrev.Name = "lbPrev";
            this.lbPrev.ScrollAlwaysVisible = true;
            this.lbPrev.Size = new System.Drawing.Size(304, 160);
            this.lbPrev.TabIndex = 10;
            // 
            // bnPrevClear
            // 
            this.bnPrevClear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnPrevClear.Location = new System.Drawing.Point(480, 248);
            this.bnPrevClear.Name = "bnPrevClear";
            this.bnPrevClear.Size = new System.Drawing.Size(120, 24);
            this.bnPrevClear.TabIndex = 9;
            this.bnPrevClear.Text = "Clear Log";
            this.bnPrevClear.UseVisualStyleBackColor = true;
            this.bnPrevClear.Click += new System.EventHandler(this.bnPrevClear_Click);
            // 
            // bnPrevSaveFile
            // 
            this.bnPrevSaveFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnPrevSaveFile.Location = new System.Drawing.Point(480, 216);
            this.bnPrevSaveFile.Name = "bnPrevSaveFile";
            this.bnPrevSaveFile.Size = new System.Drawing.Size(120, 24);
            this.bnPrevSaveFile.TabIndex = 8;
            this.bnPrevSaveFile.Text = "Save To File";
            this.bnPrevSaveFile.UseVisualStyleBackColor = true;
            this.bnPrevSaveFile.Click += new System.EventHandler(this.bnPrevSaveFile_Click);
            // 
            // bnPrevSaveClipboard
            // 
            this.bnPrevSaveClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnPrevSaveClipboard.Location = new System.Drawing.Point(480, 184);
            this.bnPrevSaveClipboard.Name = "bnPrevSaveClipboard";
            this.bnPrevSaveClipboard.Size = new System.Drawing.Size(120, 24);
            this.bnPrevSaveClipboard.TabIndex = 7;
            this.bnPrevSaveClipboard.Text = "Save To Clipboard";
            this.bnPrevSaveClipboard.UseVisualStyleBackColor = true;
            this.bnPrevSaveClipboard.Click += new System.EventHandler(this.bnPrevSaveClipboard_Click);
            // 
            // bnActiveClear
            // 
            this.bnActiveClear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnActiveClear.Location = new System.Drawing.Point(480, 80);
            this.bnActiveClear.Name = "bnActiveClear";
            this.bnActiveClear.Size = new System.Drawing.Size(120, 24);
            this.bnActiveClear.TabIndex = 6;
            this.bnActiveClear.Text = "Clear Log";
            this.bnActiveClear.UseVisualStyleBackColor = true;
            this.bnActiveClear.Click += new System.EventHandler(this.bnActiveClear_Click);
            // 
            // bnActiveSaveFile
            // 
            this.bnActiveSaveFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnActiveSaveFile.Location = new System.Drawing.Point(480, 48);
            this.bnActiveSaveFile.Name = "bnActiveSaveFile";
            this.bnActiveSaveFile.Size = new System.Drawing.Size(120, 24);
            this.bnActiveSaveFile.TabIndex = 5;
            this.bnActiveSaveFile.Text = "Save To File";
            this.bnActiveSaveFile.UseVisualStyleBackColor = true;
            this.bnActiveSaveFile.Click += new System.EventHandler(this.bnActiveSaveFile_Click);
            // 
            // bnActiveSaveClipboard
            // 
            this.bnActiveSaveClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnActiveSaveClipboard.Location = new System.Drawing.Point(480, 16);
            this.bnActiveSaveClipboard.Name = "bnActiveSaveClipboard";
            this.bnActiveSaveClipboard.Size = new System.Drawing.Size(120, 24);
            this.bnActiveSaveClipboard.TabIndex = 4;
            this.bnActiveSaveClipboard.Text = "Save To Clipboard";
            this.bnActiveSaveClipboard.UseVisualStyleBackColor = true;
            this.bnActiveSaveClipboard.Click += new System.EventHandler(this.bnActiveSaveClipboard_Click);
            // 
            // bnDM2ClearFaults
            // 
            this.bnDM2ClearFaults.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnDM2ClearFaults.Location = new System.Drawing.Point(8, 216);
            this.bnDM2ClearFaults.Name = "bnDM2ClearFaults";
            this.bnDM2ClearFaults.Size = new System.Drawing.Size(152, 24);
            this.bnDM2ClearFaults.TabIndex = 3;
            this.bnDM2ClearFaults.Text = "DM3 Clear Previous Faults";
            this.bnDM2ClearFaults.UseVisualStyleBackColor = true;
            this.bnDM2ClearFaults.Click += new System.EventHandler(this.bnDM3ClearFaults_Click);
            // 
            // bnDM2ReadFaults
            // 
            this.bnDM2ReadFaults.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnDM2ReadFaults.Location = new System.Drawing.Point(8, 184);
            this.bnDM2ReadFaults.Name = "bnDM2ReadFaults";
            this.bnDM2ReadFaults.Size = new System.Drawing.Size(152, 24);
            this.bnDM2ReadFaults.TabIndex = 2;
            this.bnDM2ReadFaults.Text = "DM2 Read Previous Faults";
            this.bnDM2ReadFaults.UseVisualStyleBackColor = true;
            this.bnDM2ReadFaults.Click += new System.EventHandler(this.bnDM2ReadFaults_Click);
            // 
            // bnDM1ClearFaults
            // 
            this.bnDM1ClearFaults.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnDM1ClearFaults.Location = new System.Drawing.Point(8, 48);
            this.bnDM1ClearFaults.Name = "bnDM1ClearFaults";
            this.bnDM1ClearFaults.Size = new System.Drawing.Size(152, 24);
            this.bnDM1ClearFaults.TabIndex = 1;
            this.bnDM1ClearFaults.Text = "DM11 Clear Active Faults";
            this.bnDM1ClearFaults.UseVisualStyleBackColor = true;
            this.bnDM1ClearFaults.Click += new System.EventHandler(this.bnDM11ClearFaults_Click);
            // 
            // bnDM1ReadFaults
            // 
            this.bnDM1ReadFaults.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnDM1ReadFaults.Location = new System.Drawing.Point(8, 16);
            this.bnDM1ReadFaults.Name = "bnDM1ReadFaults";
            this.bnDM1ReadFaults.Size = new System.Drawing.Size(152, 24);
            this.bnDM1ReadFaults.TabIndex = 0;
            this.bnDM1ReadFaults.Text = "DM1 Read Active Faults";
            this.bnDM1ReadFaults.UseVisualStyleBackColor = true;
            this.bnDM1ReadFaults.Click += new System.EventHandler(this.bnDM1ReadFaults_Click);
            // 
            // gbTests
            // 
            this.gbTests.Controls.Add(this.lbTest);
            this.gbTests.Controls.Add(this.bnTestExec);
            this.gbTests.Controls.Add(this.cboTest);
            this.gbTests.Controls.Add(this.bnTestClear);
            this.gbTests.Controls.Add(this.bnTestSaveFile);
            this.gbTests.Controls.Add(this.bnTestSaveClipboard);
            this.gbTests.Location = new System.Drawing.Point(8, 417);
            this.gbTests.Name = "gbTests";
            this.gbTests.Size = new System.Drawing.Size(608, 199);
            this.gbTests.TabIndex = 1;
            this.gbTests.TabStop = false;
            this.gbTests.Text = "Diagnostic Tests";
            // 
            // lbTest
            // 
            this.lbTest.FormattingEnabled = true;
            this.lbTest.Location = new System.Drawing.Point(192, 16);
            this.lbTest.Name = "lbTest";
            this.lbTest.Size = new System.Drawing.Size(280, 160);
            this.lbTest.TabIndex = 15;
            // 
            // bnTestExec
            // 
            this.bnTestExec.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnTestExec.Location = new System.Drawing.Point(8, 40);
            this.bnTestExec.Name = "bnTestExec";
            this.bnTestExec.Size = new System.Drawing.Size(80, 24);
            this.bnTestExec.TabIndex = 14;
            this.bnTestExec.Text = "Execute Test";
            this.bnTestExec.UseVisualStyleBackColor = true;
            this.bnTestExec.Click += new System.EventHandler(this.bnTestExec_Click);
            // 
            // cboTest
            // 
            this.cboTest.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTest.FormattingEnabled = true;
            this.cboTest.Location = new System.Drawing.Point(8, 16);
            this.cboTest.Name = "cboTest";
            this.cboTest.Size = new System.Drawing.Size(176, 21);
            this.cboTest.TabIndex = 13;
            this.cboTest.SelectedIndexChanged += new System.EventHandler(this.cboTest_SelectedIndexChanged);
            // 
            // bnTestClear
            // 
            this.bnTestClear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnTestClear.Location = new System.Drawing.Point(480, 80);
            this.bnTestClear.Name = "bnTestClear";
            this.bnTestClear.Size = new System.Drawing.Size(120, 24);
            this.bnTestClear.TabIndex = 12;
            this.bnTestClear.Text = "Clear Log";
            this.bnTestClear.UseVisualStyleBackColor = true;
            this.bnTestClear.Click += new System.EventHandler(this.bnTestClear_Click);
            // 
            // bnTestSaveFile
            // 
            this.bnTestSaveFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnTestSaveFile.Location = new System.Drawing.Point(480, 48);
            this.bnTestSaveFile.Name = "bnTestSaveFile";
            this.bnTestSaveFile.Size = new System.Drawing.Size(120, 24);
            this.bnTestSaveFile.TabIndex = 11;
            this.bnTestSaveFile.Text = "Save To File";
            this.bnTestSaveFile.UseVisualStyleBackColor = true;
            this.bnTestSaveFile.Click += new System.EventHandler(this.bnTestSaveFile_Click);
            // 
            // bnTestSaveClipboard
            // 
            this.bnTestSaveClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnTestSaveClipboard.Location = new System.Drawing.Point(480, 16);
            this.bnTestSaveClipboard.Name = "bnTestSaveClipboard";
            this.bnTestSaveClipboard.Size = new System.Drawing.Size(120, 24);
            this.bnTestSaveClipboard.TabIndex = 10;
            this.bnTestSaveClipboard.Text = "Save To Clipboard";
            this.bnTestSaveClipboard.UseVisualStyleBackColor = true;
            this.bnTestSaveClipboard.Click += new System.EventHandler(this.bnTestSaveClipboard_Click);
            // 
            // timActive
            // 
            this.timActive.Tick += new System.EventHandler(this.timActive_Tick);
            // 
            // timPrev
            // 
            this.timPrev.Tick += new System.EventHandler(this.timPrev_Tick);
            // 
            // timTest
            // 
            this.timTest.Tick += new System.EventHandler(this.timTest_Tick);
            // 
            // cbSafeTrakType
            // 
            this.cbSafeTrakType.FormattingEnabled = true;
            this.cbSafeTrakType.Items.AddRange(new object[] {
            "SafeTraK 3",
            "SafeTraK 3+",
            "SafeTraK 4"});
            this.cbSafeTrakType.Location = new System.Drawing.Point(102, 17);
            this.cbSafeTrakType.Name = "cbSafeTrakType";
            this.cbSafeTrakType.Size = new System.Drawing.Size(126, 21);
            this.cbSafeTrakType.TabIndex = 28;
            this.cbSafeTrakType.Text = "SafeTraK 3";
            this.cbSafeTrakType.SelectedIndexChanged += new System.EventHandler(this.cbSafeTrakType_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 15);
            this.label1.TabIndex = 27;
            this.label1.Text = "Module Type";
            // 
            // gbSafeTrakType
            // 
            this.gbSafeTrakType.Controls.Add(this.cbSafeTrakType);
            this.gbSafeTrakType.Controls.Add(this.label1);
            this.gbSafeTrakType.Location = new System.Drawing.Point(200, 14);
            this.gbSafeTrakType.Name = "gbSafeTrakType";
            this.gbSafeTrakType.Size = new System.Drawing.Size(234, 45);
            this.gbSafeTrakType.TabIndex = 29;
            this.gbSafeTrakType.TabStop = false;
            this.gbSafeTrakType.Text = "Type";
            // 
            // ucDiagnostics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbSafeTrakType);
            this.Controls.Add(this.gbTests);
            this.Controls.Add(this.gbDTC);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.Name = "ucDiagnostics";
            this.Size = new System.Drawing.Size(624, 694);
            this.Load += new System.EventHandler(this.ucDiagnostics_Load);
            this.Resize += new System.EventHandler(this.ucDiagnostics_Resize);
            this.gbDTC.ResumeLayout(false);
            this.gbTests.ResumeLayout(false);
            this.gbSafeTrakType.ResumeLayout(false);
            this.gbSafeTrakType.PerformLayout();
            this.ResumeLayout(false);

        }

        private void SetHwConnected(bool bHwConnected)
        {
            m_bHwConnected = bHwConnected;
        }


        #endregion

        private System.Windows.Forms.GroupBox gbDTC;
        private System.Windows.Forms.Button bnActiveSaveClipboard;
        private System.Windows.Forms.Button bnDM2ClearFaults;
        private System.Windows.Forms.Button bnDM2ReadFaults;
        private System.Windows.Forms.Button bnDM1ClearFaults;
        private System.Windows.Forms.Button bnDM1ReadFaults;
        private System.Windows.Forms.ListBox lbActive;
        private System.Windows.Forms.ListBox lbPrev;
        private System.Windows.Forms.Button bnPrevClear;
        private System.Windows.Forms.Button bnPrevSaveFile;
        private System.Windows.Forms.Button bnPrevSaveClipboard;
        private System.Windows.Forms.Button bnActiveClear;
        private System.Windows.Forms.Button bnActiveSaveFile;
        private System.Windows.Forms.GroupBox gbTests;
        private System.Windows.Forms.ListBox lbTest;
        private System.Windows.Forms.Button bnTestExec;
        private System.Windows.Forms.ComboBox cboTest;
        private System.Windows.Forms.Button bnTestClear;
        private System.Windows.Forms.Button bnTestSaveFile;
        private System.Windows.Forms.Button bnTestSaveClipboard;
        private System.Windows.Forms.Timer timActive;
        private Timer timPrev;
        private Timer timTest;
        private ComboBox cbSafeTrakType;
        private Label label1;
        private GroupBox gbSafeTrakType;
    }
}
