using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FensaRix.Classes;
using SAfeDMs;
using SAfeData;
using SAfeImage;


namespace FensaRix.Controls
{
	/// <summary>
	/// Displays a Form with a combo box allowing selection of 
	/// image display type. When an Image type is selected, a request is made to the Application
	/// for an image. In response, and when an image is obtained, it is displayed.

	/// </summary>
	public class ucImages : System.Windows.Forms.UserControl
	{
		#region Public Events

		// Allow the application to determine if a snapshot Get is in progress.
		public event UpdateTestStatusDelegate		UpdateTestStatus;
		// Allow the application to display any error messages.
		public event DisplayControlErrorDelegate	DisplayControlError;
		
		// ---------------------------------------------
		// Allow application to get path name and file 
		// name to save a image to.
		public event FileNameRequestDelegate			FileNameRequest;

		// ---------------------------------------
		// Notify application when a selection
		// for SafeTrak hardware module has
		// been made.
		public event ModuleTypeDelegate			ModuleTypeEvent;

		#endregion
        
		#region Private Member Variables

		private bool			rec, bitmap, Overlay;
		private System.Threading.Thread			RecordThread;
		private Image			CurrentImage;
        
		private int				m_iCurrentSafeTrakSelection; // name defines it all.
		private AviWriter		aw = new AviWriter();
		private byte[]			CurrentImageBytes = new byte[0];
		private bool			m_bCancelRequest;

		#endregion

		private int type, quality;
		private string VideoFile = "";

		private System.ComponentModel.IContainer components;

		public bool m_bHwConnected;
		public bool m_bSnapshotStatus;
		private void SetHwConnected()
		{
			// Hardware counts as connected only while a snapshot request is active.
			if (m_bSnapshotStatus)
			{
				m_bHwConnected = true;
			}
			else
			{
				if (!m_bSnapshotStatus) m_bHwConnected = false;
			}
		}
		
		private void SetSnapshotStatus(bool bSnapshotStatus)
		{
			m_bSnapshotStatus = bSnapshotStatus;
			SetHwConnected();
		}

		private delegate void Emergencystop();

		private System.ComponentModel.BackgroundWorker wrkImage;
        private Timer tmrImage;
		private System.Windows.Forms.GroupBox gbSnapshot;
		private System.Windows.Forms.Button bnCancel;
		private System.Windows.Forms.NumericUpDown ctlTransferThrottle;
		private System.Windows.Forms.Label lbTransferThrottle;
		private System.Windows.Forms.GroupBox gbSnapshotOptions;
		private System.Windows.Forms.Button bnSaveClipboard;
		private System.Windows.Forms.Button bnSaveFile;
		private System.Windows.Forms.Button bnClear;
		private System.Windows.Forms.ComboBox cbSafeTrakType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar prgImage;
		private System.Windows.Forms.CheckBox chkOverlay;
		private System.Windows.Forms.PictureBox pbSnapshot;
		private System.Windows.Forms.Button bnGetSnapshot;
		private System.Windows.Forms.ComboBox cboQuality;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		public ucImages()
		{
			InitializeComponent();

			// DoWork is wired in InitializeComponent; the completion handler is wired here and
			// runs on the UI thread, so it can update controls.
			wrkImage.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(wrkImage_RunWorkerCompleted);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.wrkImage = new System.ComponentModel.BackgroundWorker();
			this.tmrImage = new System.Windows.Forms.Timer(this.components);
			this.gbSnapshot = new System.Windows.Forms.GroupBox();
			this.bnCancel = new System.Windows.Forms.Button();
			this.ctlTransferThrottle = new System.Windows.Forms.NumericUpDown();
			this.lbTransferThrottle = new System.Windows.Forms.Label();
			this.gbSnapshotOptions = new System.Windows.Forms.GroupBox();
			this.bnSaveClipboard = new System.Windows.Forms.Button();
			this.bnSaveFile = new System.Windows.Forms.Button();
			this.bnClear = new System.Windows.Forms.Button();
			this.cbSafeTrakType = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.prgImage = new System.Windows.Forms.ProgressBar();
			this.chkOverlay = new System.Windows.Forms.CheckBox();
			this.pbSnapshot = new System.Windows.Forms.PictureBox();
			this.bnGetSnapshot = new System.Windows.Forms.Button();
			this.cboQuality = new System.Windows.Forms.ComboBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.gbSnapshot.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ctlTransferThrottle)).BeginInit();
			this.gbSnapshotOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbSnapshot)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// wrkImage
			// 
			this.wrkImage.DoWork += new System.ComponentModel.DoWorkEventHandler(this.wrkImage_DoWork);
			// 
			// tmrImage
			// 
			this.tmrImage.Tick += new System.EventHandler(this.tmrImage_Tick);
			// 
			// gbSnapshot
			// 
			this.gbSnapshot.BackColor = System.Drawing.Color.White;
			this.gbSnapshot.Controls.Add(this.bnCancel);
			this.gbSnapshot.Controls.Add(this.ctlTransferThrottle);
			this.gbSnapshot.Controls.Add(this.lbTransferThrottle);
			this.gbSnapshot.Controls.Add(this.gbSnapshotOptions);
			this.gbSnapshot.Controls.Add(this.cbSafeTrakType);
			this.gbSnapshot.Controls.Add(this.label1);
			this.gbSnapshot.Controls.Add(this.prgImage);
			this.gbSnapshot.Controls.Add(this.chkOverlay);
			this.gbSnapshot.Controls.Add(this.pbSnapshot);
			this.gbSnapshot.Controls.Add(this.bnGetSnapshot);
			this.gbSnapshot.Controls.Add(this.cboQuality);
			this.gbSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbSnapshot.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
			this.gbSnapshot.Location = new System.Drawing.Point(3, 3);
			this.gbSnapshot.Name = "gbSnapshot";
			this.gbSnapshot.Size = new System.Drawing.Size(778, 650);
			this.gbSnapshot.TabIndex = 0;
			this.gbSnapshot.TabStop = false;
			this.gbSnapshot.Text = "Snapshots";
			// 
			// bnCancel
			// 
			this.bnCancel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.bnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bnCancel.Location = new System.Drawing.Point(113, 309);
			this.bnCancel.Name = "bnCancel";
			this.bnCancel.Size = new System.Drawing.Size(99, 28);
			this.bnCancel.TabIndex = 30;
			this.bnCancel.Text = "Cancel";
			this.bnCancel.UseVisualStyleBackColor = true;
			this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
			// 
			// ctlTransferThrottle
			// 
			this.ctlTransferThrottle.Location = new System.Drawing.Point(120, 132);
			this.ctlTransferThrottle.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.ctlTransferThrottle.Name = "ctlTransferThrottle";
			this.ctlTransferThrottle.Size = new System.Drawing.Size(48, 20);
			this.ctlTransferThrottle.TabIndex = 29;
			this.ctlTransferThrottle.Value = new decimal(new int[] {
			25,
			0,
			0,
			0});
			// 
			// lbTransferThrottle
			// 
			this.lbTransferThrottle.AutoSize = true;
			this.lbTransferThrottle.Location = new System.Drawing.Point(9, 132);
			this.lbTransferThrottle.Name = "lbTransferThrottle";
			this.lbTransferThrottle.Size = new System.Drawing.Size(96, 15);
			this.lbTransferThrottle.TabIndex = 28;
			this.lbTransferThrottle.Text = "Transfer Throttle";
			// 
			// gbSnapshotOptions
			// 
			this.gbSnapshotOptions.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.gbSnapshotOptions.Controls.Add(this.bnSaveClipboard);
			this.gbSnapshotOptions.Controls.Add(this.bnSaveFile);
			this.gbSnapshotOptions.Controls.Add(this.bnClear);
			this.gbSnapshotOptions.Location = new System.Drawing.Point(9, 388);
			this.gbSnapshotOptions.Name = "gbSnapshotOptions";
			this.gbSnapshotOptions.Size = new System.Drawing.Size(201, 135);
			this.gbSnapshotOptions.TabIndex = 27;
			this.gbSnapshotOptions.TabStop = false;
			this.gbSnapshotOptions.Text = "Snapshot Save Options";
			// 
			// bnSaveClipboard
			// 
			this.bnSaveClipboard.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.bnSaveClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bnSaveClipboard.Location = new System.Drawing.Point(24, 31);
			this.bnSaveClipboard.Name = "bnSaveClipboard";
			this.bnSaveClipboard.Size = new System.Drawing.Size(150, 28);
			this.bnSaveClipboard.TabIndex = 7;
			this.bnSaveClipboard.Text = "Save To Clipboard";
			this.bnSaveClipboard.UseVisualStyleBackColor = true;
			this.bnSaveClipboard.Click += new System.EventHandler(this.bnSaveClipboard_Click);
			// 
			// bnSaveFile
			// 
			this.bnSaveFile.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.bnSaveFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bnSaveFile.Location = new System.Drawing.Point(24, 61);
			this.bnSaveFile.Name = "bnSaveFile";
			this.bnSaveFile.Size = new System.Drawing.Size(150, 28);
			this.bnSaveFile.TabIndex = 8;
			this.bnSaveFile.Text = "Save To File";
			this.bnSaveFile.UseVisualStyleBackColor = true;
			this.bnSaveFile.Click += new System.EventHandler(this.bnSaveFile_Click);
			// 
			// bnClear
			// 
			this.bnClear.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.bnClear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bnClear.Location = new System.Drawing.Point(24, 91);
			this.bnClear.Name = "bnClear";
			this.bnClear.Size = new System.Drawing.Size(150, 28);
			this.bnClear.TabIndex = 9;
			this.bnClear.Text = "Clear";
			this.bnClear.UseVisualStyleBackColor = true;
			this.bnClear.Click += new System.EventHandler(this.bnClear_Click);
			// 
			// cbSafeTrakType
			// 
			this.cbSafeTrakType.FormattingEnabled = true;
			this.cbSafeTrakType.Items.AddRange(new object[] {
			"SafeTraK 3",
			"SafeTraK 3+",
			"SafeTraK 4"});
			this.cbSafeTrakType.Location = new System.Drawing.Point(10, 53);
			this.cbSafeTrakType.Name = "cbSafeTrakType";
			this.cbSafeTrakType.Size = new System.Drawing.Size(146, 21);
			this.cbSafeTrakType.TabIndex = 26;
			this.cbSafeTrakType.Text = "SafeTraK 3";
			this.cbSafeTrakType.SelectedIndexChanged += new System.EventHandler(this.cbSafeTrakType_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 31);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(78, 15);
			this.label1.TabIndex = 25;
			this.label1.Text = "Module Type";
			// 
			// prgImage
			// 
			this.prgImage.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.prgImage.Location = new System.Drawing.Point(9, 348);
			this.prgImage.Name = "prgImage";
			this.prgImage.Size = new System.Drawing.Size(202, 28);
			this.prgImage.TabIndex = 24;
			// 
			// chkOverlay
			// 
			this.chkOverlay.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkOverlay.AutoSize = true;
			this.chkOverlay.Location = new System.Drawing.Point(14, 283);
			this.chkOverlay.Name = "chkOverlay";
			this.chkOverlay.Size = new System.Drawing.Size(66, 19);
			this.chkOverlay.TabIndex = 11;
			this.chkOverlay.Text = "Overlay";
			this.chkOverlay.UseVisualStyleBackColor = true;
			this.chkOverlay.CheckedChanged += new System.EventHandler(this.chkOverlay_CheckedChanged);
			// 
			// pbSnapshot
			// 
			this.pbSnapshot.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pbSnapshot.BackColor = System.Drawing.Color.Black;
			this.pbSnapshot.Location = new System.Drawing.Point(220, 7);
			this.pbSnapshot.Name = "pbSnapshot";
			this.pbSnapshot.Size = new System.Drawing.Size(429, 616);
			this.pbSnapshot.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbSnapshot.TabIndex = 10;
			this.pbSnapshot.TabStop = false;
			// 
			// bnGetSnapshot
			// 
			this.bnGetSnapshot.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.bnGetSnapshot.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bnGetSnapshot.Location = new System.Drawing.Point(9, 309);
			this.bnGetSnapshot.Name = "bnGetSnapshot";
			this.bnGetSnapshot.Size = new System.Drawing.Size(99, 28);
			this.bnGetSnapshot.TabIndex = 1;
			this.bnGetSnapshot.Text = "Get Snapshot";
			this.bnGetSnapshot.UseVisualStyleBackColor = true;
			this.bnGetSnapshot.Click += new System.EventHandler(this.bnGetSnapshot_Click);
			// 
			// cboQuality
			// 
			this.cboQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboQuality.FormattingEnabled = true;
			this.cboQuality.Items.AddRange(new object[] {
			"*Select Image Quality*",
			"Low (fastest)",
			"Medium",
			"High",
			"Full (slowest)"});
			this.cboQuality.Location = new System.Drawing.Point(9, 90);
			this.cboQuality.Name = "cboQuality";
			this.cboQuality.Size = new System.Drawing.Size(167, 21);
			this.cboQuality.TabIndex = 0;
			this.cboQuality.SelectedIndexChanged += new System.EventHandler(this.cboQuality_SelectedIndexChanged);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanel1.Controls.Add(this.gbSnapshot, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 98.79699F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 1.203007F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(784, 665);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// ucImages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "ucImages";
			this.Size = new System.Drawing.Size(784, 665);
			this.Load += new System.EventHandler(this.ucImages_Load);
			this.Resize += new System.EventHandler(this.ucImages_Resize);
			this.gbSnapshot.ResumeLayout(false);
			this.gbSnapshot.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ctlTransferThrottle)).EndInit();
			this.gbSnapshotOptions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbSnapshot)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

        #region Public Properties and Methods

        /// <summary>
        /// Called prior to showing control on Form.
        /// </summary>
        /// <param name="index">select current safetrak module in list.</param>
        public void SelectValue(int index)
        {
            // Setting SelectedIndex raises cbSafeTrakType_SelectedIndexChanged, which sets
            // m_iCurrentSafeTrakSelection and fires ModuleTypeEvent; the field is also set here for
            // an index that does not change.
            cbSafeTrakType.SelectedIndex = index;
            m_iCurrentSafeTrakSelection = index;
        }

		#endregion

		#region Private Methods

		private void ShowError(string pText)
		{
			// ---------------------------
			// Callback to the application
			// to display an error message
			// box.
			// ---------------------------
			if (DisplayControlError != null)
			{
				DisplayControlError(this, new ControlErrorEventArgs(pText.Trim()));
			}
		}
		private void SignalTestStatus(bool pInTest)
		{
			// -----------------------------
			// Callback to the application
			// to warn of an Test Request
			// Image request event.
			// -----------------------------
			if (UpdateTestStatus != null)
			{
				UpdateTestStatus(this, new TestStatusEventArgs(pInTest));
			}
		}

		private string GetFileNameSaveBitmap()
		{
			FileNameRequestEventArgs args = new FileNameRequestEventArgs();

			// -------------------------------------------
			// Check if FileAndPath event is set to a
			// proper method. If it is, callback to the 
			// application to ask for a file name.
			// -------------------------------------------
			if (FileNameRequest != null)
			{
				args.Filter = "Bitmap Files (*.bmp)|*.bmp|All Files (*.*)|*.*";
				args.FilterIndex = 1;
				args.DefaultExtension = "bmp";
				args.InitialFileName = "*.bmp";
				
				args.InitialPath = AppGlobal.StartupPath();
				args.SaveFile = true;
				args.Title = "Save Snapshot as Bitmap";

				FileNameRequest(this, args);

				return args.PathAndFileName;
			}

			// No handler attached: returns an empty name, which SaveImageToFile treats as a
			// cancel.
			return ""; 
		}

		private string GetFileNameSaveJPEG()
		{
			FileNameRequestEventArgs args = new FileNameRequestEventArgs();

			// -------------------------------------------
			// Check if FileAndPath event is set to a
			// proper method. If it is, callback to the 
			// application to ask for a file name.
			// -------------------------------------------
			if (FileNameRequest != null)
			{
				args.Filter = "JPEG Files (*.jpg)|*.jpg|All Files (*.*)|*.*";
				args.FilterIndex = 1;
				args.DefaultExtension = "jpg";
				args.InitialFileName = "*.jpg";
				
				args.InitialPath = AppGlobal.StartupPath();
				args.SaveFile = true;
				args.Title = "Save Snapshot as JPEG";

				FileNameRequest(this, args);

				return args.PathAndFileName;
			}

			return ""; 
		}

        private void FillQualityList()
        {
            cboQuality.Items.Clear();

            // Item order matters: GetSnapshot maps indices 1 to 4 to quality values and
            // cboQuality_SelectedIndexChanged treats index 4 as full quality.
            cboQuality.Items.Add("*Select Image Quality*");
            cboQuality.Items.Add("Low (fastest)");
            cboQuality.Items.Add("Medium");
            cboQuality.Items.Add("High");
            cboQuality.Items.Add("Full (slowest)");
            cboQuality.SelectedIndex = 0;
        }

		private void SaveImageToClipboard()
		{
			// copy image to windows clipboard.
			Bitmap CurBitmap = null;

			// Reads CurrentImage, not the picture box, so an image can still be copied after Clear
			// has blanked the display.
			CurBitmap = (Bitmap)CurrentImage;
			if (CurBitmap == null)
			{
				ShowError("Nothing to save to Windows Clipboard.");
				return;
			}

			Clipboard.SetImage(CurBitmap);
		}

		private void MoveControls()
		{
			int Top			= 0;
			int Left		= 0;

			int Height		= 0;
			int Width		= 0;

			Width			= gbSnapshot.Width;
			Height			= gbSnapshot.Height;

			// Centres the group box. Example: control 784x665 and box 778x650 give Left = 392 -
			// 389 = 3 and Top = 332 - 325 = 7, both raised to 8.
			Top				= this.Height / 2 - Height / 2;
			Left			= this.Width  / 2 - Width  / 2;

			// ------------------------
			// Make sure that it does
			// not go off the screen.
			// ------------------------
			
			if (Left < 8)
			{
				Left		= 8;
			}

			if (Top < 8)
			{
				Top			= 8;
			}


			gbSnapshot.Top		= Top;
			gbSnapshot.Left		= Left;
		}

		private byte[] Int32ToByteArray(int i)
		{
			// big-endian byte order.
			byte[] bytes = new byte[4];

			// Most significant byte first. Example: 258 gives {0, 0, 1, 2}.
			bytes[0] = (byte)(i >> 24);
			bytes[1] = (byte)(i >> 16);
			bytes[2] = (byte)(i >> 8);
			bytes[3] = (byte)i;

			return bytes;
		}

		private void GetSnapshot()
		{
			// --------------------------------------------
			// First make sure a proper option
			// has been selected - if so, make the
			// call to get the image from the Firmware.
			// 
			// If the call to the firmware fails, 
			// then make a call to the application
			// to display an error message.
			// --------------------------------------------
			if (cboQuality.SelectedIndex < 1)
			{
				ShowError("Invalid selection for image quality.");
				cboQuality.Focus();
				SetSnapshotStatus(false);
				return;
			}

			// These controls stay disabled until wrkImage_RunWorkerCompleted re-enables them,
			// which keeps a second transfer from starting while one is in progress.
			cboQuality.Enabled = false;
			bnCancel.Enabled = true;
			bnGetSnapshot.Enabled = false;
			bnSaveClipboard.Enabled = false;
			bnSaveFile.Enabled = false;
			chkOverlay.Enabled = false;
			ctlTransferThrottle.Enabled = false;

			try
			{
				// Type 2 is the plain snapshot and type 3 adds the overlay; quality is 25, 50, 75
				// or 100 for list indices 1 to 4.
				type = 2;
				if (Overlay) type = 3;
				quality = 25;

				switch(cboQuality.SelectedIndex)
				{
					case 1:
					{
						bitmap = false;
						quality = 25;
						break;
					}
					case 2:
					{
						bitmap = false;
						quality = 50;
						break;
					}
					case 3:
					{
						bitmap = false;
						quality = 75;
						break;
					}
					case 4:
                    { 
                        // SafeTraK 3+ needs to set bitmap flag to NOT, and SAfeImage
                        // class treats this like a non-jpeg, but it isn't - it is a 
                        // bitmap - seems there is confusion in SAfeImage class code
                        if (m_iCurrentSafeTrakSelection == 2)
                        {
                            bitmap = false;
                        }
                        else
                        {
                            bitmap = true;
                        }

						quality = 100;
						
						break;
					}
				}

				wrkImage.RunWorkerAsync();

                tmrImage.Enabled = true;

			}
			catch (Exception)
			{
			}
		}

		public Bitmap CopyDataToBitmap(byte[] data)
		{
			//Here create the Bitmap to the know height, width and format
			Bitmap bmp = new Bitmap(752, 480, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            /* Assign specific palette to the image */
            System.Drawing.Imaging.ColorPalette greyscalePalette = bmp.Palette;
            // Greyscale palette: index i maps to RGB (i, i, i); without it the default indexed
            // palette would colour the raw pixel values.
            for (int i = 0; i < 256; i++)
            {
                greyscalePalette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }
            bmp.Palette = greyscalePalette;

            //Create a BitmapData and Lock all pixels to be written
			System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);

            //Copy data to the BitmapData Scan0, no more than the locked buffer holds
            int bufferLength = Math.Abs(bmpData.Stride) * bmp.Height;
            // Copies at most the locked buffer length; a shorter payload leaves the remaining rows
            // at their initial value, and a longer one is truncated.
            Marshal.Copy(data, 0, bmpData.Scan0, Math.Min(data.Length, bufferLength));

            //Unlock all locked pixels
            bmp.UnlockBits(bmpData);

            System.IO.MemoryStream M = new System.IO.MemoryStream();
			bmp.Save(M, System.Drawing.Imaging.ImageFormat.Bmp);

			// Replaces the raw pixel bytes with a BMP-encoded copy, so SaveImageToFile writes a
			// readable .bmp instead of headerless pixel data.
			CurrentImageBytes = M.ToArray();

            //return image
            return bmp;
		}

		private void ClearSnapshot()
		{
			pbSnapshot.Image = null;
		}

		private void SaveImageToFile()
		{
			string st = "";
			
			if (pbSnapshot.Image == null)
			{
				ShowError("No image to save.");
				return;
			}

			if (cboQuality.SelectedIndex < 1)
			{
				ShowError("Invalid seletion for Image Quality.");
				return;
			}

			// The bitmap flag comes from the most recent GetSnapshot, so the dialog matches the
			// last requested quality rather than the current list selection.
			if (bitmap)
			{
				st = GetFileNameSaveBitmap();
			}
			else
			{
				st = GetFileNameSaveJPEG();
			}

			// An empty name means the dialog was cancelled or no FileNameRequest handler is
			// attached.
			if (st == "") return;

			try
			{
				// Bytes are written unchanged; the chosen extension only names the file and does
				// not re-encode the image.
				System.IO.File.WriteAllBytes(st, CurrentImageBytes);
			}
			catch
			{
				ShowError("Unable to save image in the format specified.");
			}
		}

		private void CallSetup()
		{
		}

		#region Video: movie code

		private Size AspectRatio(Size VideoSize, Size PanelSize)
		{
			int Width = 0;
		
			// Reserves 28 pixels of panel height and scales width to keep the aspect ratio,
			// truncating. Example: video 752x480, panel height 508 gives 752x480. A zero video
			// height throws DivideByZeroException.
			Width = ((VideoSize.Width * (PanelSize.Height - 28)) / VideoSize.Height);

			return new Size(Width, PanelSize.Height - 28);
		}

		#endregion


		#endregion
		private void ucImages_Load(object sender, System.EventArgs e)
		{
			FillQualityList ();
			MoveControls ();

			bnGetSnapshot.Enabled = true;
			cboQuality.Enabled = true;

			bnClear.Enabled = true;
			bnSaveClipboard.Enabled = true;
			bnSaveFile.Enabled = true;
		}

		private void ucImages_Resize(object sender, System.EventArgs e)
		{
			MoveControls ();
		}

		private void cboQuality_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            // --------------------------------------
			// Check for high quality display res
			// --------------------------------------
			if (cboQuality.SelectedIndex == 4)
			{
				chkOverlay.Checked = false;
				chkOverlay.Enabled = false;
			}
			else
			{
				chkOverlay.Enabled = true;
			}
		}

		private void bnSaveClipboard_Click(object sender, System.EventArgs e)
		{	
			SaveImageToClipboard ();
		}

		private void bnSaveFile_Click(object sender, System.EventArgs e)
		{	
			SaveImageToFile ();
		}

		private void bnClear_Click(object sender, System.EventArgs e)
		{	
			ClearSnapshot ();
		}

		private void bnGetSnapshot_Click(object sender, System.EventArgs e)
		{
            // Status is set before validation; GetSnapshot sets it back to false when the quality
            // selection is rejected.
            SetSnapshotStatus(true);
			GetSnapshot ();
		}

		private void bnSetup_Click(object sender, System.EventArgs e)
		{	
			CallSetup ();
		}

		private void chkOverlay_CheckedChanged(object sender, System.EventArgs e)
		{
			Overlay = chkOverlay.Checked;
		}

		private void wrkImage_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
            m_bCancelRequest = false;
            
            // Cancel flag is cleared before the transfer and passed by ref, so bnCancel_Click can
            // set it while this blocking call is running.
            byte[] lImageBytes = SAfeImages.Type2Or3_CAN(type, quality, (int)ctlTransferThrottle.Value, ref m_bCancelRequest);

            // The image and its bytes change together, and only for a whole, uncancelled
            // transfer that decodes; otherwise the shown snapshot and what is saved stay as they
            // were. The result tells the completion handler which it was.
            e.Result = false;
			if (lImageBytes != null && !m_bCancelRequest)
			{
				// -------------------------------
				// Create image from byte array
				// -------------------------------
				if (quality == 100
                    && (m_iCurrentSafeTrakSelection == 0 || m_iCurrentSafeTrakSelection == 1))
				{
                    CurrentImage = CopyDataToBitmap(lImageBytes);
				}
                else
                {
					CurrentImage = Image.FromStream(new MemoryStream(lImageBytes));
					CurrentImageBytes = lImageBytes;
				}
				e.Result = true;
			}
		}

		private void wrkImage_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
            // A cancelled transfer leaves the previously displayed snapshot in place; a failed
            // one, or one that does not decode, is reported. The snapshot replaced is disposed.
            if (e.Error == null && (bool)e.Result)
            {
                if (pbSnapshot.Image != null && pbSnapshot.Image != CurrentImage)
                    pbSnapshot.Image.Dispose();
                pbSnapshot.Image = CurrentImage;
            }
            else if (!m_bCancelRequest)
            {
                ShowError("Unable to get the snapshot from SafeTrak.");
            }
            
            tmrImage.Enabled = false;
			cboQuality.Enabled = true;
			bnGetSnapshot.Enabled = true;
			bnCancel.Enabled = false;
			bnSaveClipboard.Enabled = true;
			bnSaveFile.Enabled = true;
			// Full quality has no overlay, as cboQuality_SelectedIndexChanged rules.
			chkOverlay.Enabled = cboQuality.SelectedIndex != 4;
			ctlTransferThrottle.Enabled = true;
			prgImage.Value = 0;
            SetSnapshotStatus(false);
		}

		private void tmrImage_Tick(object sender, System.EventArgs e)
		{
			if (SAfeImages.CurrentBytes < SAfeImages.TotalBytes)
			{
				// Maximum is set before Value because Value greater than Maximum throws
				// ArgumentOutOfRangeException.
				prgImage.Maximum = SAfeImages.TotalBytes;
				prgImage.Value = SAfeImages.CurrentBytes;
			}
		}

		private void cbSafeTrakType_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBox cb = (ComboBox)sender;
			int st = 0;
			
			if (cb.SelectedIndex != -1)
			{
				st = cb.SelectedIndex;
				m_iCurrentSafeTrakSelection = st;
				// ------------------------------------
				// Callback to application
				// to allow safetrak compatibility 
				// via Sensor Dimensions.
				// ------------------------------------
				if (ModuleTypeEvent != null)
				{
					ModuleTypeEvent(st);
				}
			}
		}

		private void bnCancel_Click(object sender, EventArgs e)
		{
            // Only raises the flag; the transfer reads it by ref, and the completion handler then
            // discards the result.
            m_bCancelRequest = true;
		}
	}
}
