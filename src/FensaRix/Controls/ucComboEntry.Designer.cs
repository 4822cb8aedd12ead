namespace FensaRix.Controls
{
    partial class ucComboEntry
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucComboEntry));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.bnCancel = new System.Windows.Forms.Button();
            this.bnOk = new System.Windows.Forms.Button();
            this.cboValue = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            // Two blank placeholders (accept, cancel): no ImageListStreamer resource can be made under Mono.
            this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "accept.bmp");
            this.imageList1.Images.SetKeyName(1, "cancel.bmp");
            // 
            // bnCancel
            // 
            this.bnCancel.CausesValidation = false;
            this.bnCancel.ImageIndex = 1;
            this.bnCancel.ImageList = this.imageList1;
            this.bnCancel.Location = new System.Drawing.Point(168, 0);
            this.bnCancel.Name = "bnCancel";
            this.bnCancel.Size = new System.Drawing.Size(32, 24);
            this.bnCancel.TabIndex = 5;
            this.bnCancel.UseVisualStyleBackColor = true;
            this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
            // 
            // bnOk
            // 
            this.bnOk.ImageIndex = 0;
            this.bnOk.ImageList = this.imageList1;
            this.bnOk.Location = new System.Drawing.Point(136, 0);
            this.bnOk.Name = "bnOk";
            this.bnOk.Size = new System.Drawing.Size(32, 24);
            this.bnOk.TabIndex = 4;
            this.bnOk.UseVisualStyleBackColor = true;
            this.bnOk.Click += new System.EventHandler(this.bnOk_Click);
            // 
            // cboValue
            // 
            this.cboValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboValue.FormattingEnabled = true;
            this.cboValue.Location = new System.Drawing.Point(0, 2);
            this.cboValue.Name = "cboValue";
            this.cboValue.Size = new System.Drawing.Size(136, 21);
            this.cboValue.TabIndex = 6;
            // 
            // ucComboEntry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.cboValue);
            this.Controls.Add(this.bnCancel);
            this.Controls.Add(this.bnOk);
            this.Name = "ucComboEntry";
            this.Size = new System.Drawing.Size(200, 24);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button bnCancel;
        private System.Windows.Forms.Button bnOk;
        private System.Windows.Forms.ComboBox cboValue;
    }
}
