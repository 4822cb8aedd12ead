using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


using FensaRix.Classes;

namespace FensaRix.Forms
{
    /// <summary>
    /// Dialog that edits a working copy of the capture settings. The copy goes into Params only
    /// when Ok passes every check, so closing the form any other way leaves Params unchanged.
    /// </summary>
    public class frmVideoSetup : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.Label lblPrefix;
        private System.Windows.Forms.TextBox txtPrefix;
        private System.Windows.Forms.TextBox txtLength;
        private System.Windows.Forms.Label lblLength;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button bnOk;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;

        /// <summary>
        /// Callers set Params before the form loads, because the Load handler copies from it.
        /// </summary>
        VideoCollectionParams prvParams = new VideoCollectionParams();
        VideoCollectionParams prvTempParams = new VideoCollectionParams();
       
        public frmVideoSetup()
        {
            InitializeComponent();
        }

        public VideoCollectionParams Params
        {
            get
            {
                return prvParams;
            }

            set
            {
                prvParams = value;
            }

        }
        private bool ValidateLength()
        {
            // ValidateIntegerValue will ensure that the value 
            // is a value between the min and max specified, inclusive 
            if ( !AppGlobal.ValidateIntegerValue(txtLength, 0, 100000))
            {
                AppGlobal.ErrMsg(this, "Invalid value for Capture Length.");

                return false;
            }
            return true;
        }

        private bool ValidatePrefix()
        {
            // Any character outside this list, including spaces, dots and path separators, is
            // rejected. For example, "run 1" fails at the space.
            String validchars = "0123456789_-+=$()abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ~";
            int i;

             // Surrounding whitespace is trimmed first. An empty prefix is not an error; it is
             // replaced by a generated one.
             txtPrefix.Text = txtPrefix.Text.Trim();
            if (txtPrefix.Text == "")
            {
                prvTempParams.GenPrefix();
                txtPrefix.Text = prvTempParams.Prefix;
                return true;
            }
            for (i = 0; i < txtPrefix.Text.Length; i++)
            {
                if (validchars.IndexOf(txtPrefix.Text[i]) < 0)
                {
                    AppGlobal.ErrMsg(this, "Invalid character in Filename Prefix.");

                    return false;
                }
            }
            return true;

        }

        private void frmVideoSetup_Load(object sender, EventArgs e)
        {
            prvTempParams.Path = prvParams.Path;
            prvTempParams.Prefix = prvParams.Prefix;
            prvTempParams.CaptureLength = prvParams.CaptureLength;

            lblPath.Text = prvTempParams.Path;


            if (prvTempParams.Prefix == "")
                prvTempParams.GenPrefix();

            txtPrefix.Text = prvTempParams.Prefix;
            // Shown as saved, so Ok without an edit keeps it.
            txtLength.Text = prvTempParams.CaptureLength.ToString();
           
        }

        private void button1_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = prvTempParams.Path;
            if (folderBrowserDialog1.ShowDialog(this) != DialogResult.OK)
                return;

            prvTempParams.Path = folderBrowserDialog1.SelectedPath;
            lblPath.Text = prvTempParams.Path;
        }

        private void txtPrefix_Validating(object sender, CancelEventArgs e)
        {
            // Setting Cancel keeps focus in the prefix box until the text passes.
            if (!ValidatePrefix())
            {
                e.Cancel = true;
            }
            else
            {
                prvTempParams.Prefix = txtPrefix.Text;
                e.Cancel = false;
            }
            // end if
        }

        private void textBox1_Validating(object sender, CancelEventArgs e)
        {

            if (!ValidateLength())
            {
                // Frames and size are reset to 0 so that results from an earlier valid length are
                // not left on screen.
                textBox2.Text = "0";
                textBox3.Text = "0";

                e.Cancel = true;
                return;
            }
            // Parsed only after ValidateLength has accepted the text.
            prvTempParams.CaptureLength = Convert.ToInt32(txtLength.Text, 10);
            textBox2.Text = prvTempParams.CalculateFrames().ToString();
            textBox3.Text = prvTempParams.CalculateSize().ToString();
        }

        /// <summary>
        /// Checks run in the order directory, prefix, length. The first failure returns without
        /// touching Params.
        /// </summary>
        private void bnOk_Click(object sender, EventArgs e)
        {
            // Validate entries
            if ( !Directory.Exists(prvTempParams.Path))
            {
                AppGlobal.ErrMsg(this, "Invalid capture directory.");
                return;
            }

            if ( !ValidatePrefix())
            {
                txtPrefix.Focus();
                return;
            }
            prvTempParams.Prefix = txtPrefix.Text;

            if (!ValidateLength())
            {
                txtLength.Focus();
                textBox2.Text = "0";
                textBox3.Text = "0";
                return;
            }
            prvTempParams.CaptureLength = Convert.ToInt32(txtLength.Text, 10);
            textBox2.Text = prvTempParams.CalculateFrames().ToString();
            textBox3.Text = prvTempParams.CalculateSize().ToString();

            



            // Now copy into params and save
            prvParams.Path = prvTempParams.Path;
            prvParams.CaptureLength = prvTempParams.CaptureLength;
            prvParams.Prefix = prvTempParams.Prefix;

            // Save
            if (!prvParams.Save(AppGlobal.StartupPath() + "\\videocollectioncfg.xml"))
            {
                AppGlobal.ErrMsg(this, "Unable to save Video Collection parameters.");
            }
            // Closes even when the save fails, and Params already holds the new values by then.
            Close();
            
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
            this.button1 = new System.Windows.Forms.Button();
            this.lblPath = new System.Windows.Forms.Label();
            this.lblPrefix = new System.Windows.Forms.Label();
            this.txtPrefix = new System.Windows.Forms.TextBox();
            this.txtLength = new System.Windows.Forms.TextBox();
            this.lblLength = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.bnOk = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(8, 8);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(176, 24);
            this.button1.TabIndex = 0;
            this.button1.Text = "Path for Captured Files (browse)";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblPath
            // 
            this.lblPath.Location = new System.Drawing.Point(192, 8);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(336, 24);
            this.lblPath.TabIndex = 1;
            this.lblPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPrefix
            // 
            this.lblPrefix.Location = new System.Drawing.Point(8, 40);
            this.lblPrefix.Name = "lblPrefix";
            this.lblPrefix.Size = new System.Drawing.Size(104, 24);
            this.lblPrefix.TabIndex = 2;
            this.lblPrefix.Text = "Filename Prefix:";
            this.lblPrefix.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtPrefix
            // 
            this.txtPrefix.Location = new System.Drawing.Point(120, 40);
            this.txtPrefix.MaxLength = 64;
            this.txtPrefix.Name = "txtPrefix";
            this.txtPrefix.Size = new System.Drawing.Size(176, 20);
            this.txtPrefix.TabIndex = 3;
            this.txtPrefix.Validating += new System.ComponentModel.CancelEventHandler(this.txtPrefix_Validating);
            // 
            // txtLength
            // 
            this.txtLength.Location = new System.Drawing.Point(120, 64);
            this.txtLength.MaxLength = 10;
            this.txtLength.Name = "txtLength";
            this.txtLength.Size = new System.Drawing.Size(80, 20);
            this.txtLength.TabIndex = 5;
            this.txtLength.Text = "0";
            this.txtLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtLength.Validating += new System.ComponentModel.CancelEventHandler(this.textBox1_Validating);
            // 
            // lblLength
            // 
            this.lblLength.Location = new System.Drawing.Point(8, 64);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new System.Drawing.Size(104, 24);
            this.lblLength.TabIndex = 4;
            this.lblLength.Text = "Capture Length:";
            this.lblLength.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(208, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 24);
            this.label2.TabIndex = 6;
            this.label2.Text = "Seconds = ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(272, 64);
            this.textBox2.MaxLength = 64;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(80, 20);
            this.textBox2.TabIndex = 7;
            this.textBox2.Text = "0";
            this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(360, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 24);
            this.label3.TabIndex = 8;
            this.label3.Text = "Frames = ";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(416, 64);
            this.textBox3.MaxLength = 64;
            this.textBox3.Name = "textBox3";
            this.textBox3.ReadOnly = true;
            this.textBox3.Size = new System.Drawing.Size(80, 20);
            this.textBox3.TabIndex = 9;
            this.textBox3.Text = "0";
            this.textBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(504, 64);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 24);
            this.label4.TabIndex = 10;
            this.label4.Text = "MBytes";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // bnOk
            // 
            this.bnOk.Location = new System.Drawing.Point(456, 96);
            this.bnOk.Name = "bnOk";
            this.bnOk.Size = new System.Drawing.Size(88, 32);
            this.bnOk.TabIndex = 11;
            this.bnOk.Text = "Ok";
            this.bnOk.UseVisualStyleBackColor = true;
            this.bnOk.Click += new System.EventHandler(this.bnOk_Click);
            // 
            // frmVideoSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(553, 136);
            this.Controls.Add(this.bnOk);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtLength);
            this.Controls.Add(this.lblLength);
            this.Controls.Add(this.txtPrefix);
            this.Controls.Add(this.lblPrefix);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmVideoSetup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Video Collection Setup";
            this.Load += new System.EventHandler(this.frmVideoSetup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
