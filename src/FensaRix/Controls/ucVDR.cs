/*
 * Lists the video clips a device reports and downloads chosen clips, data files, a preview image
 * or odometer files from it over an RP1210 CAN channel. 'Read VDR Log' fetches and parses a status
 * file on the UI thread and fills the list with VDR#### rows. The other buttons turn rows into
 * parallel lists of device names and local paths and start a background thread. Each file then
 * passes through FileRead, ExecuteRead_CANCASE, ReadRequestHeader_Cancase and BlockRead_Cancase,
 * which request it chunk by chunk and append each chunk to the local file. The current file is
 * held in shared fields, and two timers poll m_bInThread and the growing file.
 */
using SAfeData;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RP1210;
using System.Threading;


namespace FensaRix.Controls
{
    public partial class ucVDR : UserControl
    {
        #region Private Data Members

        /// <summary>
        /// Most data bytes one chunk carries; BlockRead_Cancase takes a chunk with fewer as the
        /// file's last. A chunk arrives as a size byte, then 4 data bytes in packet 1 and 6 in each
        /// later packet, so 253 bytes need packets 1 to 43, the highest sequence the reader
        /// accepts.
        /// </summary>
        private const uint m_cuiChunkSize = 253u;
        /// <summary>
        /// Request bytes carried by each data frame after its command and sequence bytes.
        /// </summary>
        private const int ciCanBuffSize = 6;
        /// <summary>
        /// Receive buffer size; incoming messages are read at fixed offsets up to index 17.
        /// </summary>
        private const int ciReadBuffSize = 24;
        /// <summary>
        /// Read results above this value are treated as errors; lower results go on to the frame
        /// checks.
        /// </summary>
        private const int ciReadError = 127;
        /// <summary>
        /// Sits between two zero bytes at offset 1 of an outgoing message and offset 5 of an
        /// incoming one, and picks out this exchange's messages.
        /// </summary>
        private const int ciFlag = 239;
        private const int ciPriority = 16;
        /// <summary>
        /// Outgoing frames go from ciFensarixAddress to ciSafeTrakAddress, and replies are accepted
        /// only with the two swapped.
        /// </summary>
        private const int ciFensarixAddress = 249;
        private const int ciSafeTrakAddress = 232;
        /// <summary>
        /// First data byte of the request start frame, of each acknowledgement and of each chunk
        /// packet the device sends.
        /// </summary>
        private const int ciRequest = 49;
        private const int ciRequestFlag = 1;
        private const int ciFilenameFlag = 5;
        /// <summary>
        /// Filler for unused frame bytes and for name padding; also the second data byte of an
        /// acknowledgement and the second and third of the end-of-chunk message.
        /// </summary>
        private const int ciDefaultVal = 255;
        /// <summary>
        /// First data byte of each request data frame.
        /// </summary>
        private const int ciDataTxRequest = 50;
        private const int ciDataWriteFlag = 6;
        private const int ciWriteFlag = 119;
        /// <summary>
        /// First payload byte of a read request, ahead of the chunk index and the file name.
        /// </summary>
        private const int ciReadFlag = 114;
        /// <summary>
        /// First data byte of the frame that ends a request; it carries the data-frame count.
        /// </summary>
        private const int ciEndTxRequest = 51;
        private const int ciEndHeaderRequestFlag = 1;
        private const int ciEndDataRequestFlag = 1;
        /// <summary>
        /// Outgoing message: six header bytes, then eight data bytes.
        /// </summary>
        private const int ciSendBuffSize = 14;
        private const int ciRecvBuffSize = 30;
        private const int ciDummyRecvBuffSize = 18;
        private const int ciVal2 = 2;
        /// <summary>
        /// First data byte of a device status message that ends a read; its status code sits two
        /// bytes later.
        /// </summary>
        private const int ciReadRequestViop = 51;
        private const uint cuiId0 = 0u;
        private const uint cuiId1 = 1u;
        private const uint cuiId2 = 2u;
        private const uint cuiId3 = 3u;
        private const uint cuiId4 = 4u;
        private const uint cuiId5 = 5u;
        private const uint cuiId6 = 6u;
        private const uint cuiId7 = 7u;
        private const uint cuiId8 = 8u;
        private const uint cuiId9 = 9u;
        private const uint cuiId10 = 10u;
        private const uint cuiId11 = 11u;
        private const uint cuiId12 = 12u;
        private const uint cuiId13 = 13u;
        private const uint cuiId14 = 14u;
        private const uint cuiId15 = 15u;
        private const uint cuiId16 = 16u;
        private const uint cuiId17 = 17u;
        private const uint cuiId18 = 18u;
        private const uint cuiId19 = 19u;
        private const uint cuiId20 = 20u;

        /// <summary>
        /// Folder the local files go to: the folder the user picked, or the log folder for previews
        /// and odometer files.
        /// </summary>
        private string m_sDirectoryPath = "";  
        /// <summary>
        /// Device-side name of the file being read, e.g. nand:/nand/vdr0012.mov; the request sends
        /// it and the chunks go to m_sFilePath.
        /// </summary>
        private string m_sFilename = "";     
        /// <summary>
        /// Local file the current read appends to; UpdateFileSize also polls it for progress.
        /// </summary>
        private string m_sFilePath = "";        
        /// <summary>
        /// Extension of the last started batch; a .jpg batch of one loads its result into the
        /// preview.
        /// </summary>
        private string m_sFileExtension = ""; 
        /// <summary>
        /// Preview image owned by this control; ClearPreviewImage disposes it.
        /// </summary>
        private Image m_imgCurrentImage;
        /// <summary>
        /// Outcome of the current file: set true before a read, cleared by a failed, cancelled or
        /// timed-out chunk.
        /// </summary>
        private bool m_bReadSuccessFlag; 
        /// <summary>
        /// Log folder, ending in a backslash; static, so all instances use the folder the last
        /// constructor set.
        /// </summary>
        private static string m_sLogPath = "";
        /// <summary>
        /// True while a download thread runs; timThreadCheck_Tick restores the controls once it
        /// turns false.
        /// </summary>
        private bool m_bInThread;  
        /// <summary>
        /// Set from the UI thread and polled by the download threads. Each download thread resets
        /// it when it starts, and VdrStatusRead before its one file.
        /// </summary>
        public bool m_bCancelDownload;
        
        /// <summary>
        /// Device names to read; index i here goes with index i of m_lsFilePathList.
        /// </summary>
        private List<string> m_lsFilenameList = new List<string>();
        private List<string> m_lsFilePathList = new List<string>();
        /// <summary>
        /// Unit chosen for odometer values; set on the UI thread before the odometer thread starts.
        /// </summary>
        private CONVERSION m_enumConversionType;
    
        /// <summary>
        /// Newest clip number, from the first field of the status file.
        /// </summary>
        private int m_iVdrIndex;     
        /// <summary>
        /// Highest clip number, from the last field of the status file; used once numbering has
        /// wrapped.
        /// </summary>
        private int m_iVdrMaxCount; 
        /// <summary>
        /// Second status field; when it is at most m_iVdrIndex the list runs from the newest clip
        /// down to 1 only.
        /// </summary>
        private int m_iLifeTimeTrigger;


        /// <summary>
        /// Results of the odometer thread in row order; filled on that thread and read by
        /// DisplayOdometerInfo after it finishes.
        /// </summary>
        private List<OdometerInfo> m_lsOdometerInfoList = new List<OdometerInfo>();

        private System.Windows.Forms.Button bnReadVDRLog;
        private System.Windows.Forms.Button bnReadSelectedClips;
        private System.Windows.Forms.Button bnReadDataFromSelected;
        private System.Windows.Forms.ListView lvFileList;
        private System.Windows.Forms.PictureBox pbPreview;
        private System.Windows.Forms.Button bnViewPreview;
        private System.Windows.Forms.Button bnClear;
        private System.Windows.Forms.Button bnSavePreviewToFile;
        private System.Windows.Forms.Button bnCopyToClipboard;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Timer timThreadCheck;
        private System.Windows.Forms.Label lbFileName;
        private System.Windows.Forms.Label lbFileSizeInfo;
        private System.Windows.Forms.Timer timFilesize;
        private System.Windows.Forms.Label lbTransferThrottle;
        private System.Windows.Forms.NumericUpDown ctlTransferThrottle;
        private System.Windows.Forms.Button bnCancelDownload;
        private System.Windows.Forms.Button bnReadOdometerInfo;

        #endregion Private Data Members

        #region Constructor and Events
        private IContainer components;

        /// <summary>
        /// Pairs a row name (VDR####) with its converted odometer reading.
        /// </summary>
        private struct OdometerInfo
        {
            public string sFilename; 
            public double dOdometerInfo; 
        };
        
        /// <summary>
        /// Set through SetHwConnected: true while the VDR controls are disabled for a transfer.
        /// </summary>
        public bool m_bHwConnected;

        /// <summary>
        /// Unit for odometer output; the value read from the file is treated as meters.
        /// </summary>
        private enum CONVERSION
        {
            METER_TO_KILOMETER,
            METER_TO_MILES,
            MAX_CONVERSION_COUNT
        };
        /// <summary>
        /// Builds the controls, then makes sure the log folder exists; that folder also receives
        /// the status file, preview images and odometer files.
        /// </summary>
        public ucVDR()
        {
            #region Log File Initialization
            
            InitializeComponent();
            
            // The log folder is at the root of the Windows drive, e.g. C:\Fensarix_Log\.
            // m_sLogPath is static and ends with a backslash.
            string localMachinePath = System.Environment.GetEnvironmentVariable("windir");
            string pathRoot = Path.GetPathRoot(localMachinePath);
            string pathlog = pathRoot + @"Fensarix_Log";

            if(!Directory.Exists(pathlog))
            {
                Directory.CreateDirectory(pathlog);
            }
            m_sLogPath = pathlog + @"\";
            #endregion
        }

        /// <summary>
        /// The designer container owns both timers, so disposing it stops them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, places them in groupBox1 and wires the button clicks, both timers
        /// and Load. timFilesize gets 1000 ms here, which DisableControlsInVdrTab replaces with 100
        /// ms; timThreadCheck's interval is set when a download starts. Cancel starts disabled, and
        /// the throttle starts at 25 with a minimum of 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bnReadVDRLog = new System.Windows.Forms.Button();
            this.bnReadSelectedClips = new System.Windows.Forms.Button();
            this.bnReadDataFromSelected = new System.Windows.Forms.Button();
            this.lvFileList = new System.Windows.Forms.ListView();
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.bnViewPreview = new System.Windows.Forms.Button();
            this.bnClear = new System.Windows.Forms.Button();
            this.bnSavePreviewToFile = new System.Windows.Forms.Button();
            this.bnCopyToClipboard = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.bnReadOdometerInfo = new System.Windows.Forms.Button();
            this.bnCancelDownload = new System.Windows.Forms.Button();
            this.ctlTransferThrottle = new System.Windows.Forms.NumericUpDown();
            this.lbTransferThrottle = new System.Windows.Forms.Label();
            this.lbFileSizeInfo = new System.Windows.Forms.Label();
            this.lbFileName = new System.Windows.Forms.Label();
            this.timThreadCheck = new System.Windows.Forms.Timer(this.components);
            this.timFilesize = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ctlTransferThrottle)).BeginInit();
            this.SuspendLayout();
            // 
            // bnReadVDRLog
            // 
            this.bnReadVDRLog.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnReadVDRLog.Location = new System.Drawing.Point(9, 24);
            this.bnReadVDRLog.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnReadVDRLog.Name = "bnReadVDRLog";
            this.bnReadVDRLog.Size = new System.Drawing.Size(230, 30);
            this.bnReadVDRLog.TabIndex = 0;
            this.bnReadVDRLog.Text = "Read VDR Log";
            this.bnReadVDRLog.UseVisualStyleBackColor = true;
            this.bnReadVDRLog.Click += new System.EventHandler(this.bnReadVDRLog_Click);
            // 
            // bnReadSelectedClips
            // 
            this.bnReadSelectedClips.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnReadSelectedClips.Location = new System.Drawing.Point(9, 102);
            this.bnReadSelectedClips.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnReadSelectedClips.Name = "bnReadSelectedClips";
            this.bnReadSelectedClips.Size = new System.Drawing.Size(230, 30);
            this.bnReadSelectedClips.TabIndex = 1;
            this.bnReadSelectedClips.Text = "Read Selected Clips";
            this.bnReadSelectedClips.UseVisualStyleBackColor = true;
            this.bnReadSelectedClips.Click += new System.EventHandler(this.bnReadSelectedClips_Click);
            // 
            // bnReadDataFromSelected
            // 
            this.bnReadDataFromSelected.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnReadDataFromSelected.Location = new System.Drawing.Point(9, 141);
            this.bnReadDataFromSelected.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnReadDataFromSelected.Name = "bnReadDataFromSelected";
            this.bnReadDataFromSelected.Size = new System.Drawing.Size(230, 30);
            this.bnReadDataFromSelected.TabIndex = 2;
            this.bnReadDataFromSelected.Text = "Read Data From Selected";
            this.bnReadDataFromSelected.UseVisualStyleBackColor = true;
            this.bnReadDataFromSelected.Click += new System.EventHandler(this.bnReadDataFromSelected_Click);
            // 
            // lvFileList
            // 
            this.lvFileList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lvFileList.Location = new System.Drawing.Point(9, 341);
            this.lvFileList.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lvFileList.Name = "lvFileList";
            this.lvFileList.Size = new System.Drawing.Size(230, 285);
            this.lvFileList.TabIndex = 3;
            this.lvFileList.UseCompatibleStateImageBehavior = false;
            // 
            // pbPreview
            // 
            this.pbPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbPreview.Location = new System.Drawing.Point(245, 23);
            this.pbPreview.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.Size = new System.Drawing.Size(724, 447);
            this.pbPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbPreview.TabIndex = 4;
            this.pbPreview.TabStop = false;
            // 
            // bnViewPreview
            // 
            this.bnViewPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bnViewPreview.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnViewPreview.Location = new System.Drawing.Point(265, 524);
            this.bnViewPreview.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnViewPreview.Name = "bnViewPreview";
            this.bnViewPreview.Size = new System.Drawing.Size(314, 34);
            this.bnViewPreview.TabIndex = 5;
            this.bnViewPreview.Text = "View Preview";
            this.bnViewPreview.UseVisualStyleBackColor = true;
            this.bnViewPreview.Click += new System.EventHandler(this.bnViewPreview_Click);
            // 
            // bnClear
            // 
            this.bnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bnClear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnClear.Location = new System.Drawing.Point(630, 524);
            this.bnClear.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnClear.Name = "bnClear";
            this.bnClear.Size = new System.Drawing.Size(314, 34);
            this.bnClear.TabIndex = 6;
            this.bnClear.Text = "Clear";
            this.bnClear.UseVisualStyleBackColor = true;
            this.bnClear.Click += new System.EventHandler(this.bnClear_Click);
            // 
            // bnSavePreviewToFile
            // 
            this.bnSavePreviewToFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bnSavePreviewToFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnSavePreviewToFile.Location = new System.Drawing.Point(265, 577);
            this.bnSavePreviewToFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnSavePreviewToFile.Name = "bnSavePreviewToFile";
            this.bnSavePreviewToFile.Size = new System.Drawing.Size(314, 34);
            this.bnSavePreviewToFile.TabIndex = 7;
            this.bnSavePreviewToFile.Text = "Save Preview To File";
            this.bnSavePreviewToFile.UseVisualStyleBackColor = true;
            this.bnSavePreviewToFile.Click += new System.EventHandler(this.bnSavePreviewToFile_Click);
            // 
            // bnCopyToClipboard
            // 
            this.bnCopyToClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bnCopyToClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnCopyToClipboard.Location = new System.Drawing.Point(630, 577);
            this.bnCopyToClipboard.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bnCopyToClipboard.Name = "bnCopyToClipboard";
            this.bnCopyToClipboard.Size = new System.Drawing.Size(314, 34);
            this.bnCopyToClipboard.TabIndex = 8;
            this.bnCopyToClipboard.Text = "Copy Preview To Clipboard";
            this.bnCopyToClipboard.UseVisualStyleBackColor = true;
            this.bnCopyToClipboard.Click += new System.EventHandler(this.bnCopyToClipboard_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.bnReadOdometerInfo);
            this.groupBox1.Controls.Add(this.bnCancelDownload);
            this.groupBox1.Controls.Add(this.ctlTransferThrottle);
            this.groupBox1.Controls.Add(this.lbTransferThrottle);
            this.groupBox1.Controls.Add(this.lbFileSizeInfo);
            this.groupBox1.Controls.Add(this.lbFileName);
            this.groupBox1.Controls.Add(this.bnCopyToClipboard);
            this.groupBox1.Controls.Add(this.bnSavePreviewToFile);
            this.groupBox1.Controls.Add(this.bnClear);
            this.groupBox1.Controls.Add(this.bnViewPreview);
            this.groupBox1.Controls.Add(this.pbPreview);
            this.groupBox1.Controls.Add(this.lvFileList);
            this.groupBox1.Controls.Add(this.bnReadDataFromSelected);
            this.groupBox1.Controls.Add(this.bnReadSelectedClips);
            this.groupBox1.Controls.Add(this.bnReadVDRLog);
            this.groupBox1.Location = new System.Drawing.Point(19, 20);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Size = new System.Drawing.Size(988, 636);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            // 
            // bnReadOdometerInfo
            // 
            this.bnReadOdometerInfo.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnReadOdometerInfo.Location = new System.Drawing.Point(9, 63);
            this.bnReadOdometerInfo.Name = "bnReadOdometerInfo";
            this.bnReadOdometerInfo.Size = new System.Drawing.Size(230, 30);
            this.bnReadOdometerInfo.TabIndex = 14;
            this.bnReadOdometerInfo.Text = "Read Odometer Info";
            this.bnReadOdometerInfo.UseVisualStyleBackColor = true;
            this.bnReadOdometerInfo.Click += new System.EventHandler(this.bnReadOdometerInfo_Click);
            // 
            // bnCancelDownload
            // 
            this.bnCancelDownload.Enabled = false;
            this.bnCancelDownload.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnCancelDownload.Location = new System.Drawing.Point(9, 258);
            this.bnCancelDownload.Name = "bnCancelDownload";
            this.bnCancelDownload.Size = new System.Drawing.Size(230, 30);
            this.bnCancelDownload.TabIndex = 13;
            this.bnCancelDownload.Text = "Cancel Download";
            this.bnCancelDownload.UseVisualStyleBackColor = true;
            this.bnCancelDownload.Click += new System.EventHandler(this.bnCancelDownload_Click);
            // 
            // ctlTransferThrottle
            // 
            this.ctlTransferThrottle.Location = new System.Drawing.Point(117, 296);
            this.ctlTransferThrottle.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.ctlTransferThrottle.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.ctlTransferThrottle.Name = "ctlTransferThrottle";
            this.ctlTransferThrottle.Size = new System.Drawing.Size(48, 21);
            this.ctlTransferThrottle.TabIndex = 12;
            this.ctlTransferThrottle.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // lbTransferThrottle
            // 
            this.lbTransferThrottle.AutoSize = true;
            this.lbTransferThrottle.Location = new System.Drawing.Point(9, 300);
            this.lbTransferThrottle.Name = "lbTransferThrottle";
            this.lbTransferThrottle.Size = new System.Drawing.Size(96, 15);
            this.lbTransferThrottle.TabIndex = 11;
            this.lbTransferThrottle.Text = "Transfer Throttle";
            // 
            // lbFileSizeInfo
            // 
            this.lbFileSizeInfo.AutoSize = true;
            this.lbFileSizeInfo.Location = new System.Drawing.Point(9, 222);
            this.lbFileSizeInfo.Name = "lbFileSizeInfo";
            this.lbFileSizeInfo.Size = new System.Drawing.Size(0, 15);
            this.lbFileSizeInfo.TabIndex = 10;
            // 
            // lbFileName
            // 
            this.lbFileName.AutoSize = true;
            this.lbFileName.Location = new System.Drawing.Point(9, 191);
            this.lbFileName.Name = "lbFileName";
            this.lbFileName.Size = new System.Drawing.Size(0, 15);
            this.lbFileName.TabIndex = 9;
            // 
            // timThreadCheck
            // 
            this.timThreadCheck.Tick += new System.EventHandler(this.timThreadCheck_Tick);
            // 
            // timFilesize
            // 
            this.timFilesize.Interval = 1000;
            this.timFilesize.Tick += new System.EventHandler(this.timFilesize_Tick);
            // 
            // ucVDR
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ucVDR";
            this.Size = new System.Drawing.Size(1025, 673);
            this.Load += new System.EventHandler(this.ucVDR_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ctlTransferThrottle)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Three columns: clip name, newest/oldest marker, odometer value. Sorting stays off so
        /// rows keep the newest-first order they are added in, which the markers and
        /// DisplayOdometerInfo rely on.
        /// </summary>
        private void ucVDR_Load(object sender, EventArgs e)
        {
            lvFileList.View = View.Details;
            lvFileList.LabelEdit = false;
            lvFileList.CheckBoxes = true;
            lvFileList.FullRowSelect = true;
            lvFileList.GridLines = false;
            lvFileList.Sorting = SortOrder.None;
            lvFileList.Columns.Add("File List", 80, HorizontalAlignment.Right);
            lvFileList.Columns.Add(" ", 55, HorizontalAlignment.Left);
            lvFileList.Columns.Add("Odometer", 100, HorizontalAlignment.Left);
        }

        /// <summary>
        /// Downloads the one checked clip's JPEG into the log folder on the download thread;
        /// DisplayDownloadStatusUpdate then loads it into the preview. Any other number of checked
        /// rows shows a message, unchecks every row and restores the controls.
        /// </summary>
        private void bnViewPreview_Click(object sender, EventArgs e)
        {
            try
            {
                // Disables all the VDR Controls
                DisableControlsInVdrTab();

                // An empty list, or the red 'no clips' row added with checkboxes off, goes to the
                // hint message below.
                if(lvFileList.Items.Count>0 && lvFileList.CheckBoxes)
                {
                    int iSelectedCount = 0;
                    for(int i=0; i<lvFileList.Items.Count; i++)
                    {
                        if (lvFileList.Items[i].Checked) 
                            iSelectedCount++;                        
                    }

                    if(iSelectedCount==1)
                    {
                        // Previews go to the log folder rather than a folder the user picks.
                        m_sDirectoryPath = ucVDR.m_sLogPath;

                        // Converting selected item datalog details to VDR####.JPG
                        for (int i = 0; i < lvFileList.Items.Count; i++)
                        {
                            if (lvFileList.Items[i].Checked)
                            {
                                // For row VDR0012, m_sFilePath becomes the log folder plus
                                // \vdr0012.jpg and m_sFilename becomes nand:/nand/vdr0012.jpg.
                                m_sFilename = lvFileList.Items[i].Text;
                                m_sFilename = m_sFilename.ToLower() + ".jpg";
                                m_sFilePath = m_sDirectoryPath + "\\" + m_sFilename;
                                m_sFilename = "nand:/nand/" + m_sFilename.ToLower();

                                // Download File
                                if (lvFileList.Items[i].Checked == true)
                                {
                                    // Clearing the preview before downloading new files
                                    ClearPreviewImage();

                                    // if File exists , Delete it
                                    File.Delete(m_sFilePath);

                                    // Delete log file
                                    DeleteFile(m_sLogPath + "VDR_Download_Log.txt");

                                    // Above, the preview is released before the old file is
                                    // deleted: Image.FromFile keeps its file open until the image
                                    // is disposed, so previewing the same clip again would
                                    // otherwise fail to delete it. With the file gone
                                    // CheckFileExist does not prompt. The batch is this one file,
                                    // so index 0 is the path DisplayDownloadStatusUpdate loads.
                                    m_lsFilenameList.Clear();
                                    m_lsFilePathList.Clear();

                                    m_lsFilenameList.Add(m_sFilename);
                                    m_lsFilePathList.Add(m_sFilePath);
                                    // Marks the batch as a preview so a successful result is
                                    // shown.
                                    m_sFileExtension = ".jpg";
                                    // Returns at once; the controls stay disabled until the thread
                                    // ends.
                                    StartDownload();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Captions switch to the limited-version name when
                        // Data.CheckLimitedVersion says so; most messages in this control repeat
                        // this pattern.
                        string sOnLaneVideo = "FensaRix";
                        if (Data.CheckLimitedVersion())
                        {
                            sOnLaneVideo = "OnLane Video";
                        }
                        MessageBox.Show("Please select a single VDR clip to Preview!!", sOnLaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        // Unchecks all rows so the next attempt starts from a clean selection.
                        for (int i = 0; i < lvFileList.Items.Count; i++)
                        {
                            lvFileList.Items[i].Checked = false;
                        }
                        EnableControlsInVdrTab();
                    }
                }
                else
                {
                    string sOnLaneVideo = "FensaRix";
                    if (Data.CheckLimitedVersion())
                    {
                        sOnLaneVideo = "OnLane Video";
                        MessageBox.Show("Please select a VDR clip from the list to download (Or)\nClick 'Read VDR Log' button to retrieve a list of clips from the OnLane Device.",
                         sOnLaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Please select a VDR clip from the list to download (Or)\nClick 'Read VDR Log' button to retrieve a list of clips from the SafeTraK Device.",
                         sOnLaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }                  
                    EnableControlsInVdrTab();
                }
            }
            catch 
            {
                // Catches only failures on this thread, such as a file that cannot be deleted; the
                // transfer itself runs on the download thread.
                string sOnLaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnLaneVideo = "OnLane Video";
                }
                MessageBox.Show("Unable to display the selected clip in the preview pane!!",sOnLaneVideo,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);   
                EnableControlsInVdrTab();
            }   
        }

        private void bnCopyToClipboard_Click(object sender, EventArgs e)
        {
            // Copy image to clipboard
            SaveImageToClipboard();
        }
        
        /// <summary>
        /// Copies the current preview to the clipboard, or says there is nothing to copy.
        /// </summary>
        private void SaveImageToClipboard()
        {
            Bitmap bitmap = null;

            bitmap = (Bitmap)m_imgCurrentImage;
           
            if(bitmap == null)
            {
                string sOnLaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnLaneVideo = "OnLane Video";
                }
                MessageBox.Show("Nothing to save to Windows Clipboard!!",sOnLaneVideo,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);                
                return;
            }
            Clipboard.SetImage(bitmap);
        }
        
        /// <summary>
        /// Asks for a target file and saves the current preview there; a cancelled dialog returns
        /// early, and save failures end in a message.
        /// </summary>
        private void SaveImageToFile()
        {
            string sPath="";

            sPath = GetFileNameSaveJPEG();

            // An empty path means the dialog was cancelled.
            if(sPath=="")
            {
                return;    
            }

            try
            {                
                if (m_imgCurrentImage != null)
                {
                    m_imgCurrentImage.Save(sPath);
                }
                else
                {
                    string sOnLaneVideo = "FensaRix";
                    if (Data.CheckLimitedVersion())
                    {
                        sOnLaneVideo = "OnLane Video";
                    }
                    MessageBox.Show("No image exist in Preview!! Please click 'View Preview' button to fetch new image.", sOnLaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);   
                }
            }
            catch
            {
                string sOnLaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnLaneVideo = "OnLane Video";
                }
                MessageBox.Show("Unable to save image in the format specified.",sOnLaneVideo,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);                                                 
            }
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is not confirmed.
        /// </summary>
        private string GetFileNameSaveJPEG()
        {
            //Code to save the file in jpeg format.
            SaveFileDialog saveSTImageFileDialog = new SaveFileDialog();
            saveSTImageFileDialog.Filter = "JPEG Files (*.jpg)|*.jpg";            

            saveSTImageFileDialog.Title = "Please Enter A Filename To Snapshot Preview";
            if (saveSTImageFileDialog.ShowDialog() == DialogResult.OK)
            {
                string sFilepath = saveSTImageFileDialog.FileName;

                return sFilepath;
            }
            return "";
        }

        private void bnSavePreviewToFile_Click(object sender, EventArgs e)
        {
            SaveImageToFile();            
        }

        /// <summary>
        /// An empty list makes the download buttons ask for 'Read VDR Log' again.
        /// </summary>
        private void bnClear_Click(object sender, EventArgs e)
        {
            ClearPreviewImage();
            lvFileList.Items.Clear();
        }

        /// <summary>
        /// Detaches the image from the box before disposing it, so the box does not paint a
        /// disposed image; disposing also releases the file Image.FromFile opened.
        /// </summary>
        private void ClearPreviewImage()
        {
            pbPreview.Image = null;
            if(m_imgCurrentImage != null)
            {
                m_imgCurrentImage.Dispose();
                m_imgCurrentImage = null;                
            }
        }
        #endregion Constructor and Events

        #region Members
        /// <summary>
        /// Reads m_sFilename into m_sFilePath on a download thread and reports the outcome on the
        /// labels. Returns false without a transfer when the local file exists and the user keeps
        /// it. A failed read deletes the partial file, and an exception from the transfer is shown
        /// in a message box and also returns false. bOverwriteFlag true replaces an existing file
        /// without asking.
        /// </summary>
        private bool FileRead(bool bOverwriteFlag)
        {
            try
            {
                if (!CheckFileExist(bOverwriteFlag))
                {
                    return false;
                }

                // Assumed good until a chunk fails; BlockRead_Cancase clears it.
                m_bReadSuccessFlag = true;

                // FileRead runs on the download threads; the labels and the preview box belong to
                // the UI thread.
                this.Invoke((MethodInvoker)UpdateDownloadFileinfo);

                ExecuteRead();

                // ExecuteRead also returns normally after a cancel or after exhausted retries, so
                // this flag, not the absence of an exception, decides success.
                if (m_bReadSuccessFlag)
                {
                    this.Invoke((MethodInvoker)UpdateDownloadCompleteInfo);
                    WriteLog(" Download successful. ");
                    return true;
                }
                else
                {
                    this.Invoke((MethodInvoker)UpdateDownloadInCompleteInfo);
                    WriteLog("Error: Downloading file.");
                    // Chunks already appended are removed, so a failed download does not leave
                    // part of a file behind.
                    if (System.IO.File.Exists(m_sFilePath))
                        System.IO.File.Delete(m_sFilePath);
                    return false;
                 }
            }
            catch(System.Exception e)
            {
                string sMessage = e.Message;
                this.Invoke((MethodInvoker)UpdateDownloadInCompleteInfo);
                string sOnLaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnLaneVideo = "OnLane Video";
                }
                MessageBox.Show(sMessage, sOnLaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }
        /// <summary>
        /// UI-thread twin of FileRead for the status file: it deletes any old copy without asking
        /// and calls the label updates directly instead of through Invoke. The UI waits for the
        /// whole transfer.
        /// </summary>
        private bool VdrStatusRead()
        {
            try
            {
                if (System.IO.File.Exists(m_sFilePath))
                    System.IO.File.Delete(m_sFilePath);

                m_bReadSuccessFlag = true;
                m_bCancelDownload = false;

                UpdateDownloadFileinfo();
                ExecuteRead();

                if (m_bReadSuccessFlag)
                {
                    UpdateDownloadCompleteInfo();
                    return true;
                }
                else
                {
                    UpdateDownloadInCompleteInfo();
                    if (System.IO.File.Exists(m_sFilePath))
                        System.IO.File.Delete(m_sFilePath);
                    return false;
                }
            }
            catch (System.Exception e)
            {
                string sMessage = e.Message;
                UpdateDownloadInCompleteInfo();
                string sOnLaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnLaneVideo = "OnLane Video";
                }
                MessageBox.Show(sMessage, sOnLaneVideo,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }
        /// <summary>
        /// Returns true when m_sFilePath is free to write: absent, or deleted because
        /// bOverwriteFlag is set or the user answered Yes; No returns false and the caller skips
        /// the file. Chunks are appended, so an old file left in place would get the new data added
        /// to its end.
        /// </summary>
        private bool CheckFileExist(bool bOverwriteFlag)
        {
            // To check the existence of the file
            bool ret = true;
            if (System.IO.File.Exists(m_sFilePath))
            {
                string sOnLaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnLaneVideo = "OnLane Video";
                }
                if (true == bOverwriteFlag)
                {
                    System.IO.File.Delete(m_sFilePath);
                }
                else if (MessageBox.Show("Windows filename already exist in the specified path!!\n" +
                    " Do you want to overwrite it?", sOnLaneVideo, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    System.IO.File.Delete(m_sFilePath);
                }
                else
                    ret = false;
            }
            return ret;
        }

        public void ExecuteRead()
        {
            // The callers clear the cancel flag: the download threads once, when they start, so a
            // cancel pressed between files (at an overwrite prompt) is not lost.
            ExecuteRead_CANCASE();
        }

        /// <summary>
        /// Downloads m_sFilename chunk by chunk over a newly opened channel. For index 0, 1, 2 and
        /// on, it sends a read request and lets BlockRead_Cancase receive and append that chunk. It
        /// stops at the last chunk, at a cancel, or when one chunk fails eleven times in a row (the
        /// first try plus ten retries). The outcome is left in m_bReadSuccessFlag; setup or request
        /// failures throw, and after setup the channel is disconnected on both normal and exception
        /// exits.
        /// </summary>
        public void ExecuteRead_CANCASE()
        {
            RP1210.RP1210Channel pConn = null; // Encapsulated RP1210 connection (send/recv functionality)

            // First we create a new connection instance(s) (CreateChannel)
            // Second we connect to the channel(s) (Connect)                
            int iPacketCount = 0;                   // No of packets
            int iByteSize = 0;                      // Bytes
            int iRetryCount = 0;                    // Stores the retry count

            bool bLastChunk = false;                // Whether chunk indicates last chunk
            bool bTimeout = false;                  // Timeout occured in the previous chunk got

            // The padded name is built once for all chunks; e.g. nand:/nand/vdr_status.txt (25
            // characters) gives 29 bytes in 5 frames.
            char[] sPaddedText = GetPaddedFileName_And_PacketCount(ref iPacketCount, ref iByteSize); // Padding string

            try
            {
                // Any setup failure surfaces as one generic connection message.
                Initialize_CAN_Setup_Cancase(ref pConn);
            }
            catch
            {
                throw new System.Exception("Unable To Initialize CAN Setup. Please check the Device connection.");
            }  
            
            try
            {
                // Only a successful chunk advances the index, so a retry asks for the same chunk
                // again.
                UInt32 iChunkData = 0;                  // Chunk data which contains the length of the current chunk  

                WriteLog("=============================================================================");
                WriteLog("   Filename : " + m_sFilePath);
                WriteLog("=============================================================================");

                while (true)
                {
                    // Checked only between chunks, so a cancel waits for the chunk in progress to
                    // finish or time out.
                    if (m_bCancelDownload == true)
                    {
                        m_bReadSuccessFlag = false;

                        WriteLog("Download cancelled Successfully");
                        break;
                    }

                    WriteLog("File read request with chunk index : " + iChunkData.ToString());

                    // An unacknowledged frame throws and leaves the loop through the catch below;
                    // only receive failures are retried.
                    ReadRequestHeader_Cancase(pConn, iByteSize, iPacketCount, sPaddedText, iChunkData);

                    WriteLog("==== Header Request Successful ====");

                    // Data is appended only when a chunk's end message matches its packet count,
                    // so retrying a failed index does not duplicate bytes in the file.
                    if (true == BlockRead_Cancase(pConn, ref bLastChunk, ref bTimeout))
                    {
                        // Setting the value to default retry count
                        iRetryCount = 0;

                        if (true == bLastChunk)
                        {
                            WriteLog("============ Recevied Last Chunk ==========");
                            break;
                        }

                        // Increment the index number to send the request
                        iChunkData++;
                        WriteLog("Incrementing chunk index : " + iChunkData.ToString());
                    }
                    else
                    {
                        // After ten retries the loop gives up with m_bReadSuccessFlag still false
                        // from the failed chunk.
                        if (iRetryCount >= 10)
                        {
                            WriteLog("============ Reached Maximum Retry Count ==========");
                            break;
                        }

                        iRetryCount++;
                        WriteLog("============ Chunk Failed - Retry Count : " + iRetryCount.ToString() + " ============");
                    }
                }
            }
            catch
            {
                // Any exception inside the loop, from a request or from file I/O, is replaced by
                // one generic message after the channel is closed.
                pConn.Disconnect();
                throw new System.Exception("Unable to read file from the device. Please check the Device connection.");
            }
          
            pConn.Disconnect();

        }

        /// <summary>
        /// Asks the module for one chunk of m_sFilename: a start frame (ciRequest, ciFilenameFlag,
        /// iByteSize as four bytes), iPacketCount data frames (ciDataTxRequest, sequence from 0,
        /// six bytes) carrying ciReadFlag, the chunk index (high, low) and sPaddedText, and an end
        /// frame (ciEndTxRequest, sequence). Each frame must be acknowledged with ciRequest, FF, 0
        /// within two seconds, or this throws.
        /// </summary>
        private void ReadRequestHeader_Cancase(RP1210Channel pConn, int iByteSize, int iPacketCount, char[] sPaddedText, UInt32 iChunkData)
        {
            // Chunk index as two bytes, high byte first: index 300 gives 0x01, 0x2C.
            byte[] abChunk = ChunkData2Hex((int)iChunkData);
            // The payload is a whole number of six-byte frames; the name was padded so that 3
            // leading bytes plus the padded name fill it exactly, e.g. 3 + 27 = 30 for the
            // 25-character status file name.
            byte[] abPayload = new byte[iPacketCount * ciCanBuffSize];
            abPayload[0] = ciReadFlag;
            abPayload[1] = abChunk[0];
            abPayload[2] = abChunk[1];
            // The bound on abPayload keeps the copy inside the payload. Each char becomes one
            // byte, so the padding char 255 goes out as 0xFF and the terminator as 0.
            for (int i = 0; i < sPaddedText.Length && i + 3 < abPayload.Length; i++)
            {
                abPayload[i + 3] = (byte)sPaddedText[i];
            }

            // The byte count from GetPaddedFileName_And_PacketCount goes out big-endian in four
            // bytes, e.g. 29 as 00 00 00 1D.
            SendRequestFrame(pConn, new byte[] { ciRequest, ciFilenameFlag, (byte)(iByteSize >> 24), (byte)(iByteSize >> 16),
                (byte)(iByteSize >> 8), (byte)iByteSize, ciDefaultVal, ciDefaultVal });
            for (int iPacket = 0; iPacket < iPacketCount; iPacket++)
            {
                byte[] abFrame = new byte[8];
                abFrame[0] = ciDataTxRequest;
                // Sequence numbers count from 0.
                abFrame[1] = (byte)iPacket;
                Array.Copy(abPayload, iPacket * ciCanBuffSize, abFrame, 2, ciCanBuffSize);
                SendRequestFrame(pConn, abFrame);
            }
            // The end frame repeats the number of data frames sent.
            SendRequestFrame(pConn, new byte[] { ciEndTxRequest, (byte)iPacketCount, ciDefaultVal, ciDefaultVal,
                ciDefaultVal, ciDefaultVal, ciDefaultVal, ciDefaultVal });
        }

        /// <summary>
        /// Sends eight data bytes from the tool to the module and waits for the acknowledgement.
        /// </summary>
        private void SendRequestFrame(RP1210Channel pConn, byte[] abData)
        {
            // Layout follows the RP1210 J1939 send format: three parameter-group bytes, low byte
            // first (0x00, ciFlag, 0x00), then priority, source address, destination address and
            // the eight data bytes. Unset header bytes stay zero.
            byte[] abSend = new byte[ciSendBuffSize];
            abSend[1] = ciFlag;
            abSend[3] = ciPriority;
            abSend[4] = ciFensarixAddress;
            abSend[5] = ciSafeTrakAddress;
            Array.Copy(abData, 0, abSend, 6, abData.Length);
            if (pConn.Write(abSend, false) != RP1210ErrorCode.ERR_SUCCESS)
            {
                throw new Exception("Unable to send the read request.");
            }

            // Two-second wall-clock limit; each blocking Read can wait up to the channel's
            // blocking timeout first, so the limit is checked between reads.
            DateTime startTime = DateTime.Now;
            while (DateTime.Now.Subtract(startTime).TotalMilliseconds < 2000)
            {
                byte[] ablRet = new byte[ciReadBuffSize];
                if (pConn.Read(ref ablRet, true) > ((RP1210ErrorCode)ciReadError))
                {
                    throw new Exception("Error reading the acknowledgement.");
                }
                // A received message has a four-byte timestamp ahead of the same layout, so the
                // offsets shift by four: parameter group at 4 to 6, source at 8, destination at 9,
                // data from 10. Only an acknowledgement (ciRequest, 0xFF) from the device to this
                // tool ends the wait; other traffic is skipped.
                if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00
                    && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress
                    && ablRet[10] == ciRequest && ablRet[11] == ciDefaultVal)
                {
                    // The third data byte is the device's verdict: zero accepts the frame,
                    // anything else throws.
                    if (ablRet[12] != 0)
                    {
                        throw new Exception("The read request was rejected.");
                    }
                    return;
                }
            }
            throw new Exception("No acknowledgement of the read request.");
        }

        /// <summary>
        /// Opens the channel ExecuteRead_CANCASE uses, with device id and baud rate from
        /// Classes.Commands, then sets all receive filters to pass and a blocking read timeout. A
        /// failed connect resets tmpConn to null; a failed command disconnects the channel before
        /// throwing.
        /// </summary>
        private void Initialize_CAN_Setup_Cancase(ref RP1210Channel tmpConn)
        {
            RP1210.RP1210Device dev = null;
            RP1210.RP1210ErrorCode res;
            byte[] bmsg = null;

            try
            {
                dev = new RP1210.RP1210Device();
            }
            catch
            {
                throw new Exception("Could not setup device");
            }

            tmpConn = dev.CreateChannel((short)Classes.Commands.GetDeviceId(), Classes.Commands.GetBaudRate(),
                1024, 1024, true);
           
            if (tmpConn == null)
            {
                throw new Exception("Could not setup channel");
            }

            res = tmpConn.Connect();
            if (res != RP1210ErrorCode.ERR_SUCCESS)
            {
                tmpConn = null;

                throw new Exception("Could not connect");
            }

            bmsg = null;
            // With every message passed, the read loops match addresses and parameter group
            // themselves.
            res = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, bmsg);
            if (res != RP1210ErrorCode.ERR_SUCCESS)
            {
                tmpConn.Disconnect();
                throw new Exception("Could not set filter states to pass");
            }
            bmsg = new byte[2];
            bmsg[0] = 100;  // 100 ms between clock ticks
            bmsg[1] = 10;   // read timeout = 10 ticks
            res = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_BLOCKING_TIMEOUT,
                bmsg);
            if (res != RP1210ErrorCode.ERR_SUCCESS)
            {
                tmpConn.Disconnect();
                throw new Exception("Could not set blocking timeout");
            }
        }

        /// <summary>
        /// Receives one chunk answering the request just sent and appends its data to m_sFilePath.
        /// Returns true on a complete chunk or a good device status. Returns false on a read error,
        /// a status error, a packet-count mismatch or two seconds with no accepted packet.
        /// bLastChunk is set when the chunk is short or a status message arrived, and
        /// m_bReadSuccessFlag is set equal to the return value on each exit.
        /// </summary>
        private bool BlockRead_Cancase(RP1210Channel pConn, ref bool bLastChunk, ref bool bTimeout)
        {
            byte[] ablRet = null;
            bool bReturn = true;
            RP1210ErrorCode rpl = new RP1210ErrorCode();

            int iExpectedSequenceCount = 0;
            int iPacketCount = 0;
            int iByteSize = 0;
            int iDummyByte = 0;
            bool bLastFlag = false;
            int iDataByteCount = 0;
            byte[] abDataPacket = null;

            //For Checking Timeout;
            DateTime startTime;
            startTime = DateTime.Now;

            WriteLog("Block read start time");

            // Each pass reads at most one message; unrelated messages fall through to the timeout
            // check.
            do
            {
                // A fresh zeroed buffer each pass, so bytes from an earlier message cannot match
                // again.
                ablRet = new byte[ciReadBuffSize];
                rpl = pConn.Read(ref ablRet, true);

                // Error reading message
                if (rpl > ((RP1210ErrorCode)ciReadError))
                {
                    WriteLog("API: Error Reading Message");
                    bReturn = false;
                    m_bReadSuccessFlag = false;
                    break;
                }
                // A message from another source is only logged; the tests below still reject it.
                if (ablRet[8] != ciSafeTrakAddress)
                {
                    WriteLog("Warning: Message from unexpected source address");
                }

                // A device status message sets bLastFlag. Codes 0 and 1 count as success without
                // writing data, so the download ends; 2 and other codes fail the chunk, which the
                // caller retries.
                if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00
                 && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress && ablRet[10] == ciReadRequestViop )
                {
                    bLastFlag = true;
                    switch (ablRet[12])
                    {
                        case 1:
                            m_bReadSuccessFlag = true;
                            bReturn = true;
                            WriteLog("End Of File from VIOP");
                            break;
                        case 2:
                            m_bReadSuccessFlag = false;
                            bReturn = false;
                            WriteLog("Error: From VIOP - IO ERROR");
                            break;
                        case 0:
                            m_bReadSuccessFlag = true;
                            bReturn = true;
                            WriteLog("NO ERROR - From VIOP");
                            break;
                        default:
                            m_bReadSuccessFlag = false;
                            bReturn = false;
                            WriteLog("Error: From VIOP - Other ERRORS");
                            break;
                    }

                    break;

                }    
                
                // Accepts only the next expected sequence number, from 0 up to 43. A repeated or
                // skipped packet is ignored, and if the expected one never comes the two-second
                // timeout fails the chunk.
                if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00 
                 && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress
                 && ablRet[10] == ciRequest && ablRet[11] == iExpectedSequenceCount
                 && iExpectedSequenceCount <= 43)
                {
                    // Its a valid packet

                    // Resetting the start Time
                    startTime = DateTime.Now;
                    WriteLog("Resetting start time");

                    // Packet 0 holds the chunk's size byte at ablRet[15]: the number of data bytes
                    // plus two.
                    if (iExpectedSequenceCount == 0)
                    {
                        iByteSize = ablRet[15];
                        iDummyByte = iByteSize - 2;

                        // Packets expected after packet 0, rounded up: size 14 gives 2 remainder
                        // 2, so 3 packets.
                        iPacketCount = iByteSize / 6;
                        if ((iByteSize % 6) != 0)
                        {
                            iPacketCount++;
                        }
                        WriteLog("=======================================================================");
                        WriteLog("==== Expected packet count: " + iPacketCount.ToString() + "====");
                        // 300 bytes covers the most a chunk can write: 4 + 6 × 42 = 256 bytes over
                        // packets 1 to 43.
                        abDataPacket = new byte[300];
                        abDataPacket.Initialize();
                        // Its a final packet
                        
                        if ( (iByteSize - 2) < m_cuiChunkSize)
                        {
                            bLastFlag = true;
                            WriteLog("==== Its final packet ====");
                        }

                    }
                    else if (iExpectedSequenceCount == 1)
                    {
                        WriteLog("========= Actual sequence count:" + iExpectedSequenceCount.ToString() + "==============");

                        int iTempByteCount = 0;

                        // Packet 1 carries data only in its last four bytes; ablRet[12] and [13]
                        // are skipped, which is why the data total is the size minus two. A chunk
                        // shorter than four data bytes keeps fewer.
                        if ((iByteSize - 2) >= 4)
                        {
                            iTempByteCount = 4;
                        }
                        else 
                        {
                            iTempByteCount = (iByteSize - 2);
                         }


                        abDataPacket[iDataByteCount++] = ablRet[14];
                        abDataPacket[iDataByteCount++] = ablRet[15];
                        abDataPacket[iDataByteCount++] = ablRet[16];
                        abDataPacket[iDataByteCount++] = ablRet[17];

                        // All four slots are written, but the count is cut back to the real bytes.
                        iDataByteCount = iTempByteCount; 

                      
                        iDummyByte -= iTempByteCount;          

                        if ((iByteSize-2) <= 4 )
                        {
                            WriteLog("=======================================================================");
                        }

                    }
                    else
                    {
                        WriteLog("========= Actual sequence count:" + iExpectedSequenceCount.ToString() + "==============");

                        int iTempByteCount = 0;

                        // size + 6 - 6n is the number of data bytes left for packet n. Size 14:
                        // packet 2 has 8 left, so all 6 are kept; packet 3 has 2, so 2 are kept.
                        // The total is 4 + 6 + 2 = 12 = 14 - 2.
                        int iByteCount = iExpectedSequenceCount * 6;
                        if ((iByteSize + 6 -iByteCount ) >= 6)
                        {
                            iTempByteCount = 6;
                        }
                        else
                        {
                           iTempByteCount = (iByteSize+6 -iByteCount);
                        }


                        abDataPacket[iDataByteCount++] = ablRet[12];
                        abDataPacket[iDataByteCount++] = ablRet[13];
                        abDataPacket[iDataByteCount++] = ablRet[14];
                        abDataPacket[iDataByteCount++] = ablRet[15];
                        abDataPacket[iDataByteCount++] = ablRet[16];
                        abDataPacket[iDataByteCount++] = ablRet[17];

                        // All six slots were written; stepping the count back over the unused ones
                        // leaves it at the real data length, so the extra bytes are overwritten or
                        // never written to the file.
                        int iTemp = 6 - iTempByteCount;
                        iDataByteCount -= iTemp;
                        iDummyByte -= iTempByteCount;
                      
                        // iDummyByte counts data bytes still due; it only controls this log
                        // divider.
                        if (iDummyByte <= 0)
                        {
                            WriteLog("=======================================================================");
                        }
                    }

                    // Incrementing the variable to get next packet
                    iExpectedSequenceCount++;


                }
                else if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00
                    && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress
                    && ablRet[10] == ciRequest && ablRet[11] == 0xFF && ablRet[12] == 0xFF
                    && iPacketCount > 0)
                {
                    // End-of-chunk message (ciRequest, 0xFF, 0xFF), taken only after packet 0 has
                    // set a packet count. iExpectedSequenceCount is already one past the last
                    // accepted packet: for size 14, packets 0 to 3 leave it at 4, so 3 is compared
                    // with 3.
                    WriteLog("Note: Default value of Actual Sequence count = -1 and Expected Sequence count = 0");
                    // Reduce 1 to match expected Sequece count starts with 0
                    int iActualSequenceCount = iExpectedSequenceCount-1;

                    // End of Message transmission
                    if (iActualSequenceCount < iPacketCount)
                    {
                        // Fewer packets than the size promised fails the chunk.
                        WriteLog("==== Unexpected: End Of Message From ST4 ======");
                        WriteLog(String.Format("==== Actual Sequence count: {0}, Expected Sequence count: {1} ======", iActualSequenceCount, iPacketCount));
                        WriteLog("==== Actual Sequence count < Expected Sequence count ======");
                        bReturn = false;
                        m_bReadSuccessFlag = false;
                        WriteLog("=======================================================================");
                        break;
                    }
                    else if (iActualSequenceCount == iPacketCount)
                    {
                        WriteLog("==== End Of Message From ST4 ======");
                        WriteLog(String.Format("==== Actual Sequence count: {0}, Expected Sequence count: {1} ======", iActualSequenceCount, iPacketCount));
                        WriteLog("==== Actual Sequence count = Expected Sequence count ======");

                        WriteLog("=======================================================================");
                        WriteLog("Chunk Received Successfully.. Chunk Size : " + iDataByteCount.ToString());
                        bReturn = true;
                        m_bReadSuccessFlag = true;
                           
                        // Append mode creates the file on the first chunk and adds each later
                        // chunk at its end; an existing file must therefore be removed before a
                        // download starts.
                        System.IO.FileStream Fs = new
                            System.IO.FileStream(m_sFilePath, System.IO.FileMode.Append,
                            System.IO.FileAccess.Write);

                        System.IO.BinaryWriter BnW = new
                            System.IO.BinaryWriter(Fs);

                        // Only the chunk's real data is written, not the whole 300-byte buffer.
                        BnW.Write(abDataPacket, 0, iDataByteCount);

                        BnW.Close();
                        Fs.Close();
                        
                        break;
                    }
                    else
                    {
                        // More packets than the size allows also fails the chunk.
                        WriteLog("==== End Of Message From ST4 ======");                        
                        WriteLog("==== Actual Sequence count > Expected Sequence count ======");
                        WriteLog("=======================================================================");
                        bReturn = false;
                        m_bReadSuccessFlag = false;
                        break;
                    }    

                }

                DateTime endTime = DateTime.Now;
                TimeSpan mspan = endTime.Subtract(startTime);
                // Measured from the last accepted packet, or from the start if none came; since
                // Read can block first, it is checked once per read.
                if (mspan.TotalMilliseconds > 2000)
                {
                    WriteLog("==== Chunk Timeout ======");
                    bReturn = false;
                    m_bReadSuccessFlag = false;
                    break;
                }

            } while (true);
            bLastChunk = bLastFlag;
            return bReturn;
        }


        /// <summary>
        /// Builds the name bytes for a read request and the request's sizes. iByteSize is the name
        /// length plus four: the three leading payload bytes and a terminating zero. Name and
        /// terminator are padded with char 255 until they and the three leading bytes fill whole
        /// six-byte frames, and iPacketCount is that frame count. E.g. 25 characters give iTemp 23,
        /// one padding char, a 27-char array and 1 + 24/6 = 5 frames.
        /// </summary>
        private char[] GetPaddedFileName_And_PacketCount(ref int iPacketCount, ref int iByteSize)
        {
            string sFilename = m_sFilename;

            char[] sPaddedCharText = null;

            iByteSize = sFilename.Length;
            iByteSize += 4;  // 4 For Request Index + Chunk Index + RUD No + LPE No
            // Name plus terminator, less the three bytes that share the first frame with
            // ciReadFlag and the chunk index.
            int iTemp = (sFilename.Length + 1) - 3;
            iPacketCount = 1;

            // A remainder means the tail needs padding: 25 characters leave 23, remainder 5, so
            // one 0xFF is added. Without one, e.g. 20 characters (iTemp 18), the array is just
            // name plus terminator: 21 chars in 4 frames.
            if (0 != (iTemp % 6))
            {
                int iMod = iTemp % 6;
                iTemp += (6 - iMod);
                int iPaddingCount = 6 - iMod;
                sPaddedCharText = new char[sFilename.Length + 1 + iPaddingCount];
                sFilename.CopyTo(0, sPaddedCharText, 0, sFilename.Length);

                // The slot right after the name keeps its default '\0' as the terminator; padding
                // starts one past it.
                for (int i = sFilename.Length + 1; i < sFilename.Length + 1 + iPaddingCount; i++)
                {
                    sPaddedCharText[i] = (char)ciDefaultVal;
                }

            }
            else
            {
                // Already 6 bytes align
                sPaddedCharText = new char[sFilename.Length + 1];
                sFilename.CopyTo(0, sPaddedCharText, 0, sFilename.Length);
            }

            iPacketCount = iPacketCount + (iTemp / 6);

            return sPaddedCharText;
        }


        /// <summary>
        /// Variant of Initialize_CAN_Setup_Cancase that opens a J1939 channel on device id 16
        /// instead of the configured device and baud rate; the filter and blocking-timeout setup is
        /// the same.
        /// </summary>
        private void Initialize_CAN_Setup(ref RP1210Channel tmpConn)
        {
            RP1210.RP1210Device dev = null;
            RP1210.RP1210ErrorCode res;
            byte[] bmsg = null;

            try
            {
                dev = new RP1210.RP1210Device();
            }
            catch
            {
                throw new Exception("Could not setup device");
            }

            tmpConn = dev.CreateChannel((short)16, "J1939");           // First means Device Id and second means Protocol

            if (tmpConn == null)
            {
                throw new Exception("Could not setup channel");
            }

            res = tmpConn.Connect();
            if (res != RP1210ErrorCode.ERR_SUCCESS)
            {
                throw new Exception("Could not connect");
            }

            bmsg =new byte[1];
            res = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, bmsg);
            if (res != RP1210ErrorCode.ERR_SUCCESS)
            {
                tmpConn.Disconnect();
                throw new Exception("Could not set filter states to pass");
            }
            bmsg = new byte[2];
            bmsg[0] = 100;  // 100 ms between clock ticks
            bmsg[1] = 10;   // read timeout = 10 ticks
            res = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_BLOCKING_TIMEOUT,
                bmsg);
            if (res != RP1210ErrorCode.ERR_SUCCESS)
            {
                tmpConn.Disconnect();
                throw new Exception("Could not set blocking timeout");
            }
        }

        /// <summary>
        /// Same packet handling as BlockRead_Cancase, with log lines around each Read; the notes
        /// there apply here.
        /// </summary>
        private bool BlockRead(RP1210.RP1210Channel pConn, ref bool bLastChunk, ref bool bTimeout)
        {
            byte[] ablRet = null;
            bool bReturn = true;
            RP1210.RP1210ErrorCode rpl = new RP1210.RP1210ErrorCode();

            int iExpectedSequenceCount = 0;
            int iPacketCount = 0;
            int iByteSize = 0;
            int iDummyByte = 0;
            bool bLastFlag = false;
            int iDataByteCount = 0;
            byte[] abDataPacket = null;

            //For Checking Timeout;
            DateTime startTime;
            startTime = DateTime.Now;

            WriteLog("Block read start time");

            do
            {
                ablRet = new byte[ciReadBuffSize];
                WriteLog("API Read read start time");
                rpl = pConn.Read(ref ablRet, true);
                WriteLog("API Read read end time");

                // Error reading message
                if (rpl > ((RP1210.RP1210ErrorCode)ciReadError))
                {
                    WriteLog("API: Error Reading Message");
                    bReturn = false;
                    m_bReadSuccessFlag = false;
                    break;
                }

                if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00
                 && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress && ablRet[10] == ciReadRequestViop)
                {
                    bLastFlag = true;
                    switch (ablRet[12])
                    {
                        case 1:
                            m_bReadSuccessFlag = true;
                            bReturn = true;
                            WriteLog("End Of File from VIOP");
                            break;
                        case 2:
                            m_bReadSuccessFlag = false;
                            bReturn = false;
                            WriteLog("Error: From VIOP - IO ERROR");
                            break;
                        case 0:
                            m_bReadSuccessFlag = true;
                            bReturn = true;
                            WriteLog("NO ERROR - From VIOP");
                            break;
                        default:
                            m_bReadSuccessFlag = false;
                            bReturn = false;
                            WriteLog("Error: From VIOP - Other ERRORS");
                            break;
                    }

                    break;

                } 

                if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00 
                 && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress
                 && ablRet[10] == ciRequest && ablRet[11] == iExpectedSequenceCount
                 && iExpectedSequenceCount <= 43 )
                {
                    // Its a valid packet

                    // Resetting the start Time
                    startTime = DateTime.Now;
                    WriteLog("Resetting start time");

                    if (iExpectedSequenceCount == 0)
                    {
                        iByteSize = ablRet[15];
                        iDummyByte = iByteSize - 2;

                        iPacketCount = iByteSize / 6;
                        if ((iByteSize % 6) != 0)
                        {
                            iPacketCount++;
                        }
                        WriteLog("=======================================================================");
                        WriteLog("==== Expected packet count: " + iPacketCount.ToString() + "====");
                        abDataPacket = new byte[300];
                        abDataPacket.Initialize();
                        // Its a final packet
                        if ( iByteSize - 2  < m_cuiChunkSize)
                        {
                            bLastFlag = true;
                            WriteLog("==== Its final packet ====");
                        }

                    }
                    else if (iExpectedSequenceCount == 1)
                    {
                        WriteLog("========= Actual sequence count:" + iExpectedSequenceCount.ToString() + "==============");

                        int iTempByteCount = 0;

                        if ((iByteSize - 2) >= 4)
                        {
                            iTempByteCount = 4;
                        }
                        else
                        {
                            iTempByteCount =(iByteSize - 2);
                        }

                        abDataPacket[iDataByteCount++] = ablRet[14];
                        abDataPacket[iDataByteCount++] = ablRet[15];
                        abDataPacket[iDataByteCount++] = ablRet[16];
                        abDataPacket[iDataByteCount++] = ablRet[17];

                        iDataByteCount = iTempByteCount; 
                        iDummyByte -= iTempByteCount;

                        if ((iByteSize-2) <= 4)
                        {
                            WriteLog("=======================================================================");
                        }

                    }
                    else
                    {
                        WriteLog("========= Actual sequence count:" + iExpectedSequenceCount.ToString() + "==============");

                        int iTempByteCount = 0;

                        int iByteCount = iExpectedSequenceCount * 6;
                        if ((iByteSize+ 6 - iByteCount) >= 6)
                        {
                            iTempByteCount = 6;
                        }
                        else
                        {
                            iTempByteCount =(iByteSize+6 - iByteCount); 
                        }


                        abDataPacket[iDataByteCount++] = ablRet[12];
                        abDataPacket[iDataByteCount++] = ablRet[13];
                        abDataPacket[iDataByteCount++] = ablRet[14];
                        abDataPacket[iDataByteCount++] = ablRet[15];
                        abDataPacket[iDataByteCount++] = ablRet[16];
                        abDataPacket[iDataByteCount++] = ablRet[17];

                        int iTemp = 6 - iTempByteCount;
                        iDataByteCount -= iTemp;
                        iDummyByte -= iTempByteCount;
                      
                        if (iDummyByte <= 0)
                        {
                            WriteLog("=======================================================================");
                        }
                    }

                    // Incrementing the variable to get next packet
                    iExpectedSequenceCount++;


                }
                else if (ablRet[4] == 0x00 && ablRet[5] == ciFlag && ablRet[6] == 0x00 
                    && ablRet[8] == ciSafeTrakAddress && ablRet[9] == ciFensarixAddress
                    && ablRet[10] == ciRequest && ablRet[11] == 0xFF && ablRet[12] == 0xFF
                    && iPacketCount > 0)
                {
                    WriteLog("Note: Default value of Actual Sequence count = -1 and Expected Sequence count = 0");
                    
                    int iActualSequenceCount = iExpectedSequenceCount-1; 

                    // End of Message transmission
                    if (iActualSequenceCount < iPacketCount)
                    {
                        WriteLog("==== Unexpected: End Of Message From ST4 ======");
                        WriteLog(String.Format("==== Actual Sequence count: {0}, Expected Sequence count: {1} ======", iActualSequenceCount, iPacketCount));
                        WriteLog("==== Actual Sequence count < Expected Sequence count ======");
                        bReturn = false;
                        m_bReadSuccessFlag = false;
                        WriteLog("=======================================================================");
                        break;
                    }
                    else if (iActualSequenceCount == iPacketCount)
                    {
                        WriteLog("==== End Of Message From ST4 ======");
                        WriteLog(String.Format("==== Actual Sequence count: {0}, Expected Sequence count: {1} ======", iActualSequenceCount, iPacketCount));
                        WriteLog("==== Actual Sequence count = Expected Sequence count ======");

                        WriteLog("=======================================================================");
                        WriteLog("Chunk Received Successfully.. Chunk Size : " + iDataByteCount.ToString());
                        bReturn = true;
                        m_bReadSuccessFlag = true;
                            
                        System.IO.FileStream Fs = new
                            System.IO.FileStream(m_sFilePath, System.IO.FileMode.Append,
                            System.IO.FileAccess.Write);

                        System.IO.BinaryWriter BnW = new
                            System.IO.BinaryWriter(Fs);

                        BnW.Write(abDataPacket, 0, iDataByteCount);

                        BnW.Close();
                        Fs.Close();
                        
                        break;
                    }
                    else
                    {
                        WriteLog("==== End Of Message From ST4 ======");
                        WriteLog("==== Actual Sequence count > Expected Sequence count ======");
                        WriteLog("=======================================================================");
                        bReturn = false;
                        m_bReadSuccessFlag = false;
                        break;
                    }

                }

                DateTime endTime = DateTime.Now;
                TimeSpan mspan = endTime.Subtract(startTime);
                if (mspan.TotalMilliseconds > 2000)
                {
                    WriteLog("==== Chunk Timeout ======");
                    bReturn = false;
                    m_bReadSuccessFlag = false;
                    break;
                }

            } while (true);
            bLastChunk = bLastFlag;
            return bReturn;
        }

        /// <summary>
        /// Returns the chunk index as two bytes, high byte first, by way of a four-digit hex
        /// string: 300 is "12C", padded to "012C", then read back as 0x01 and 0x2C.
        /// </summary>
        private byte[] ChunkData2Hex(int iChunkData)
        {

            String sVal = iChunkData.ToString("X");

            // The fifth char stays '\0' and is appended too, so the string is 5 long and iIndex 4
            // gives a two-byte result.
            char[] myArr = new char[5];
            myArr[4] = '\0';

            if (sVal.Length == 4)
            {
                myArr[3] = sVal[3];
                myArr[2] = sVal[2];
                myArr[1] = sVal[1];
                myArr[0] = sVal[0];
            }

            if (sVal.Length == 3)
            {
                myArr[3] = sVal[2];
                myArr[2] = sVal[1];
                myArr[1] = sVal[0];
                myArr[0] = '0';
            }

            if (sVal.Length == 2)
            {
                myArr[3] = sVal[1];
                myArr[2] = sVal[0];
                myArr[1] = '0';
                myArr[0] = '0';
            }

            if (sVal.Length == 1)
            {
                myArr[3] = sVal[0];
                myArr[2] = '0';
                myArr[1] = '0';
                myArr[0] = '0';
            }

            StringBuilder stringBuilder = new StringBuilder(5);
            stringBuilder.Append(myArr);
            sVal = stringBuilder.ToString();

            int iIndex = sVal.Length - 1;

            byte[] abVal = new byte[iIndex / 2];

            // Steps over the four hex digits two at a time.
            for (int i = 0; i < iIndex; i += 2)
            {
                abVal[i / 2] = Convert.ToByte(sVal.Substring(i, 2), 16);
            }

            return abVal;
        }

        #endregion Members

        #region Events

        /// <summary>
        /// Downloads each checked clip as vdr####.mov into a folder the user picks; the check
        /// helpers restore the controls themselves when they fail.
        /// </summary>
        private void bnReadSelectedClips_Click(object sender, EventArgs e)
        {
            DisableControlsInVdrTab();

            if (CheckForAvailabilityOfList())
            {
                if (CheckListItemSelected())
                {
                    PromptDirectoryPathAndDownload("vdr", ".mov");
                }
            }   
        }


        /// <summary>
        /// Runs on the UI thread through Invoke from the download thread, which waits for it, so
        /// the controls stay disabled until this message is closed. A single successful,
        /// uncancelled .jpg download is loaded from m_lsFilePathList[0] into the preview.
        /// </summary>
        private void DisplayDownloadStatusUpdate(int iSuccessCount, int iSelectedCount)
        {
            string sDisplayMessage = string.Format("{0} Files selected for download.\n {1} Files downloaded successfully",
                        iSelectedCount,iSuccessCount);

            if (iSelectedCount == 1)
            {
                sDisplayMessage = string.Format("{0} File selected for download.\n{1} File downloaded successfully", iSelectedCount, iSuccessCount);

                if (m_sFileExtension == ".jpg" && m_bCancelDownload == false && iSuccessCount == 1)
                {
                    // Image.FromFile keeps the file open until ClearPreviewImage disposes the
                    // image.
                    m_imgCurrentImage = Image.FromFile(m_lsFilePathList[0]);
                    pbPreview.Image = m_imgCurrentImage;
                }
            }
            else if (iSelectedCount > 1)
            {
                sDisplayMessage = string.Format("{0} Files selected for download.\n{1} Files downloaded successfully", iSelectedCount, iSuccessCount);
            }


            string sOnlaneVideo = "FensaRix";
            if (Data.CheckLimitedVersion())
            {
                sOnlaneVideo = "OnLane Video";
            }

            MessageBox.Show(sDisplayMessage, sOnlaneVideo,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 

          
        }

        /// <summary>
        /// Fetches nand:/nand/vdr_status.txt into the log folder on the UI thread, parses it, and
        /// lists the clips newest first with the newest and oldest marked. Clips are numbered in a
        /// ring from 1 to m_iVdrMaxCount, with m_iVdrIndex the newest. A failed transfer leaves one
        /// red message row with checkboxes off, which the other buttons refuse.
        /// </summary>
        private void bnReadVDRLog_Click(object sender, EventArgs e)
        {
            bnReadVDRLog.Enabled = false;            

            m_sFilename = "nand:/nand/vdr_status.txt";

            m_sFilePath = m_sLogPath + @"\vdr_status.txt";

            lvFileList.Items.Clear();

            if (VdrStatusRead())
            {
                if (ParseVdrIndexAndMaxcount())
                {
                    // Trigger at most the index: only index down to 1 is listed, e.g. index 3
                    // gives VDR0003 (Newest), VDR0002, VDR0001 (Oldest). An index of 1 gets only
                    // Newest, and 0 lists nothing.
                    if (m_iLifeTimeTrigger <= m_iVdrIndex)
                    {
                        lvFileList.Items.Clear();
                        lvFileList.CheckBoxes = true;
                        // iCount tracks the row just added so its colour can be set.
                        for (int iIndex = m_iVdrIndex, iCount = 0; iIndex >= 1; iIndex--)
                        {

                            string sIndex = "";
                            Format4DigitIndex(iIndex, ref sIndex);
                            // An empty result means the number has more than four digits; listing
                            // stops there.
                            if (sIndex != "")
                            {
                                string sVdrFilename = "VDR" + sIndex;
                                ListViewItem lvItem = new ListViewItem(sVdrFilename, 0);
                                if (iIndex == m_iVdrIndex)
                                {
                                    lvItem.SubItems.Add("Newest");
                                }
                                else if (iIndex == 1)
                                {
                                    lvItem.SubItems.Add("Oldest");
                                }
                                lvFileList.Items.Add(lvItem);
                                lvFileList.Items[iCount++].BackColor = Color.FromArgb(255, 255, 255);
                            }
                            else
                            {
                                string sInformationMessage = "Index count exceeds 4 digits";

                                string sOnlaneVideo = "FensaRix";
                                if (Data.CheckLimitedVersion())
                                {
                                    sOnlaneVideo = "OnLane Video";
                                }

                                MessageBox.Show(sInformationMessage, sOnlaneVideo,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                                break;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the numbering has wrapped: index down to 1, then max down to
                        // index + 1, which is the oldest. Index 5 and max 10 give VDR0005
                        // (Newest), VDR0004 to VDR0001, then VDR0010 to VDR0006 (Oldest).
                        lvFileList.Items.Clear();
                        lvFileList.CheckBoxes = true;
                        int iCount = 0;
                        for (int iIndex = m_iVdrIndex; iIndex >= 1; iIndex--)
                        {

                            string sIndex = "";
                            Format4DigitIndex(iIndex, ref sIndex);
                            if (sIndex != "")
                            {
                                string sVdrFilename = "VDR" + sIndex;
                                ListViewItem lvItem = new ListViewItem(sVdrFilename, 0);
                                lvFileList.Items.Add(lvItem);
                                if (iIndex == m_iVdrIndex)
                                {
                                    lvItem.SubItems.Add("Newest");
                                }
                                lvFileList.Items[iCount++].BackColor = Color.FromArgb(255, 255, 255);
                            }
                            else
                            {
                                string sInformationMessage = "Index count exceeds 4 digits";

                                string sOnlaneVideo = "FensaRix";
                                if (Data.CheckLimitedVersion())
                                {
                                    sOnlaneVideo = "OnLane Video";
                                }

                                MessageBox.Show(sInformationMessage, sOnlaneVideo,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                                break;
                            }
                        }

                        for (int iIndex = m_iVdrMaxCount; iIndex > m_iVdrIndex; iIndex--)
                        {

                            string sIndex = "";
                            Format4DigitIndex(iIndex, ref sIndex);
                            if (sIndex != "")
                            {
                                string sVdrFilename = "VDR" + sIndex;
                                ListViewItem lvItem = new ListViewItem(sVdrFilename, 0);
                                lvFileList.Items.Add(lvItem);
                                if (iIndex == m_iVdrIndex+1)
                                {
                                    lvItem.SubItems.Add("Oldest");
                                }
                                lvFileList.Items[iCount++].BackColor = Color.FromArgb(255, 255, 255);
                            }
                            else
                            {
                                string sInformationMessage = "Index count exceeds 4 digits";

                                string sOnlaneVideo = "FensaRix";
                                if (Data.CheckLimitedVersion())
                                {
                                    sOnlaneVideo = "OnLane Video";
                                }

                                MessageBox.Show(sInformationMessage, sOnlaneVideo,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when the status transfer fails, including after VdrStatusRead's own
                // error message.
                string sOnlaneVideo = "FensaRix";
                string sInformationMessage = "No Video clips were found on the SafeTraK Device.";
                if (Data.CheckLimitedVersion())
                {
                    sOnlaneVideo = "OnLane Video";
                    MessageBox.Show("No Video clips were found on the OnLane Device.", sOnlaneVideo,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    sInformationMessage = "No Video clips were found on the OnLane Device.";
                }
                else
                {
                    MessageBox.Show("No Video clips were found on the SafeTraK Device.", sOnlaneVideo,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                // Checkboxes off marks the list as holding no clips, which
                // CheckForAvailabilityOfList and bnViewPreview_Click test.
                lvFileList.CheckBoxes = false;
                ListViewItem lvItem = new ListViewItem( sInformationMessage, 0 );
                lvFileList.Items.Add(lvItem);
                lvFileList.Items[0].BackColor = Color.FromArgb(255, 0, 0);
            }

            // Re-enabled after either outcome; a failed parse leaves the list empty.
            bnReadVDRLog.Enabled = true;
          
        }

        /// <summary>
        /// Reads the first line of the status file as three integers separated by single spaces:
        /// clip index, trigger and maximum count, e.g. "57 120 200". The first field runs to the
        /// first space, the second lies between the first two spaces, the last follows the final
        /// space. A missing file or line, fewer than three fields, a doubled space or a non-number
        /// throws, is caught, and ends in a message and false.
        /// </summary>
        private bool ParseVdrIndexAndMaxcount()
        {
            StreamReader SrVdrStatusData;
           
            try
            {
                SrVdrStatusData = new StreamReader(m_sFilePath);

                string sVdrDatainfo = "";

                sVdrDatainfo = SrVdrStatusData.ReadLine();

                SrVdrStatusData.Close();

                sVdrDatainfo = sVdrDatainfo.Trim();

                int iSpaceIndex1 = sVdrDatainfo.IndexOf(' ');
                // The substring keeps the trailing space; Convert.ToInt32 accepts surrounding
                // white space.
                string sTempData = sVdrDatainfo.Substring(0, iSpaceIndex1 + 1);
                m_iVdrIndex = Convert.ToInt32(sTempData);

                int iSpaceIndex2 = sVdrDatainfo.IndexOf(' ', iSpaceIndex1 + 1);
                sTempData = sVdrDatainfo.Substring(iSpaceIndex1 + 1, iSpaceIndex2 - iSpaceIndex1 - 1);
                m_iLifeTimeTrigger = Convert.ToInt32(sTempData);

                int iSpaceIndex3 = sVdrDatainfo.LastIndexOf(' ');
                sTempData = sVdrDatainfo.Substring(iSpaceIndex3 + 1, sVdrDatainfo.Length - iSpaceIndex3 - 1);
                m_iVdrMaxCount = Convert.ToInt32(sTempData);

                return true;

            }
            catch
            {
                string sInformationDialog = "Unable to Parse/Find " + m_sFilename + ". Please check the file validity!!";
                
                string sOnlaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnlaneVideo = "OnLane Video";
                }

                MessageBox.Show(sInformationDialog, sOnlaneVideo,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);                
                return false;
            }
        }


        /// <summary>
        /// Same flow as bnReadSelectedClips_Click, for edr####.csv data files.
        /// </summary>
        private void bnReadDataFromSelected_Click(object sender, EventArgs e)
        {
            DisableControlsInVdrTab();

            if (CheckForAvailabilityOfList())
            {
                if (CheckListItemSelected())
                {
                    PromptDirectoryPathAndDownload("edr", ".csv");
                }
            }
        }
       
        /// <summary>
        /// Download thread: reads each pair from the two lists through FileRead, counting
        /// successes, then reports the count on the UI thread. A cancel stops the current file and
        /// skips the rest. m_bInThread turns false only after the report returns, so timThreadCheck
        /// restores the controls after the message is closed.
        /// </summary>
        private void ProcessDownloadThreadFunc()
        {
            int iProcessCount = 0;
            m_bCancelDownload = false;
            for (int iIndex = 0; iIndex < m_lsFilenameList.Count; iIndex++)
            {
                if (m_bCancelDownload == true)
                {
                    WriteLog("Multiple Downloads cancelled Successfully");
                    break;
                }
                
                // The whole read path and the progress timer use these fields, so they are set
                // before FileRead.
                m_sFilename = m_lsFilenameList[iIndex];
                m_sFilePath = m_lsFilePathList[iIndex];

                // Clearing the log file
                DeleteFile(m_sLogPath + "VDR_Download_Log.txt");

                // Overwrite off: an existing local file prompts, and No skips it without a
                // transfer. The log was just emptied, so it holds this file's trace only.
                if (FileRead(false))
                {
                    iProcessCount++;
                }
               
            }
            this.Invoke((MethodInvoker)(() => DisplayDownloadStatusUpdate(iProcessCount, m_lsFilenameList.Count)));
            m_bInThread = false;
        }


        /// <summary>
        /// Polls every second while a download thread runs; the controls come back only once the
        /// thread has cleared m_bInThread.
        /// </summary>
        private void timThreadCheck_Tick(object sender, EventArgs e)
        {
            if (m_bInThread == false)
            {
                timThreadCheck.Enabled = false;
                EnableControlsInVdrTab();
            }
        }

        /// <summary>
        /// Locks the tab for a transfer: download and list controls off, Cancel on, the hardware
        /// flag set and the file-size label refreshed every 100 ms from m_sFilePath.
        /// </summary>
        private void DisableControlsInVdrTab()
        {
            bnClear.Enabled = false;            
            bnCopyToClipboard.Enabled = false;            
            bnReadDataFromSelected.Enabled = false;
            bnReadSelectedClips.Enabled = false;
            bnReadVDRLog.Enabled = false;
            bnSavePreviewToFile.Enabled = false;
            bnViewPreview.Enabled = false;
            lvFileList.Enabled = false;
            ctlTransferThrottle.Enabled = false;

            bnCancelDownload.Enabled = true;
            // One download at a time: the odometer read shares the lists, fields and channel.
            bnReadOdometerInfo.Enabled = false;
            SetHwConnected(true);

            timFilesize.Interval = 100;
            timFilesize.Enabled = true;
        }

        /// <summary>
        /// Undoes DisableControlsInVdrTab, including stopping the file-size refresh.
        /// </summary>
        private void EnableControlsInVdrTab()
        {
            bnClear.Enabled = true;                       
            bnCopyToClipboard.Enabled = true;            
            bnReadDataFromSelected.Enabled = true;
            bnReadSelectedClips.Enabled = true;
            bnReadVDRLog.Enabled = true;
            bnSavePreviewToFile.Enabled = true;
            bnViewPreview.Enabled = true;
            lvFileList.Enabled = true;
            ctlTransferThrottle.Enabled = true;

            bnCancelDownload.Enabled = false;
            bnReadOdometerInfo.Enabled = true;
            SetHwConnected(false);
            timFilesize.Enabled = false;
        }

        /// <summary>
        /// Starts ProcessDownloadThreadFunc as a background thread, so it does not keep the process
        /// alive on exit. m_bInThread is set before the timer and thread start, so no tick can find
        /// it false and restore the controls early.
        /// </summary>
        private void StartDownload()
        {
            timThreadCheck.Interval = 1000;
            m_bInThread = true;
            timThreadCheck.Enabled = true;

            Thread ProcessDownloadThread = new Thread(new ThreadStart(ProcessDownloadThreadFunc));

            ProcessDownloadThread.IsBackground = true;
            ProcessDownloadThread.Start();
        }

        /// <summary>
        /// Rebuilds the two download lists from the checked rows. Every row is parsed, checked or
        /// not, and its text must be a three-letter prefix and four digits such as VDR0012; another
        /// shape makes Substring or int.Parse throw. With prefix edr and extension .csv, VDR0012
        /// becomes local m_sDirectoryPath\edr0012.csv and device name nand:/nand/edr0012.csv.
        /// </summary>
        private void UpdateListFromSelectedItems(string sFilename, string sExtension)
        {
            m_lsFilenameList.Clear();
            m_lsFilePathList.Clear();
            for (int iCount = 0; iCount < lvFileList.Items.Count; iCount++)
            {
                string sIndexKey = lvFileList.Items[iCount].Text;
                string sSubString = sIndexKey.Substring(3, 4);
                int iIndex = int.Parse(sSubString);
                // Format the last 4 digits to display 4 digit format
                string sIndexData = "";
                Format4DigitIndex(iIndex, ref sIndexData);
                m_sFilename = sFilename + sIndexData;
                m_sFilename = m_sFilename.ToLower() + sExtension;
                m_sFilePath = m_sDirectoryPath + "\\" + m_sFilename;
                m_sFilename = "nand:/nand/" + m_sFilename.ToLower();


                if (lvFileList.Items[iCount].Checked == true)
                {
                    m_lsFilenameList.Add(m_sFilename);
                    m_lsFilePathList.Add(m_sFilePath);

                }

            }
        }

        /// <summary>
        /// Asks for a download folder; confirming starts the thread for the checked rows,
        /// cancelling restores the controls.
        /// </summary>
        private void PromptDirectoryPathAndDownload(string sFilename, string sExtension)
        {
            FolderBrowserDialog fbdDialog = new FolderBrowserDialog();
            DialogResult drResult = fbdDialog.ShowDialog();
            if (drResult == DialogResult.OK)
            {
                m_sFileExtension = sExtension;
                m_sDirectoryPath = fbdDialog.SelectedPath;
                UpdateListFromSelectedItems(sFilename, sExtension);
                StartDownload();
            }
            else
            {
                EnableControlsInVdrTab();
            }
        }

        /// <summary>
        /// True when the list holds clips, meaning rows are present and checkboxes on. Otherwise it
        /// shows a hint and re-enables the controls for the caller.
        /// </summary>
        private bool CheckForAvailabilityOfList()
        {
            bool bPresentInList = false;
            if (lvFileList.Items.Count > 0 && lvFileList.CheckBoxes)
            {
                bPresentInList = true;
            }
            else
            {
                string sOnlaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnlaneVideo = "OnLane Video";
                    MessageBox.Show("Please Click 'Read VDR Log' button to retrieve a list of clips from the OnLane Device.",
               sOnlaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show("Please Click 'Read VDR Log' button to retrieve a list of clips from the SafeTraK Device.",
                sOnlaneVideo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                
                EnableControlsInVdrTab();
                bPresentInList = false;
            }
            return bPresentInList;
        }

        /// <summary>
        /// True if any row is checked; otherwise it shows a message and re-enables the controls.
        /// </summary>
        private bool CheckListItemSelected()
        {
            bool bItemSelected = false;
            for (int iCount = 0; iCount < lvFileList.Items.Count; iCount++)
            {
                // Download all the checked files
                if (lvFileList.Items[iCount].Checked == true)
                {
                    bItemSelected = true;
                }
            }

            if (bItemSelected == false)
            {
                string sOnlaneVideo = "FensaRix";
                if (Data.CheckLimitedVersion())
                {
                    sOnlaneVideo = "OnLane Video";
                }
                MessageBox.Show("Please select a VDR clip from the list to download!!", sOnlaneVideo,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                EnableControlsInVdrTab();
            }
            return bItemSelected;
        }

        /// <summary>
        /// Zero-pads 1 to 4 digits: 7 gives 0007 and 123 gives 0123. For five or more digits
        /// sIndexData is left as it was; callers start it as an empty string to detect that.
        /// </summary>
        private void Format4DigitIndex(int iIndex, ref string sIndexData)
        {
            string sIndex = iIndex.ToString();
            switch (sIndex.Length)
            {
                case 1:
                    sIndexData = "000" + iIndex.ToString();
                    break;
                case 2:
                    sIndexData = "00" + iIndex.ToString();
                    break;
                case 3:
                    sIndexData = "0" + iIndex.ToString();
                    break;
                case 4:
                    sIndexData = iIndex.ToString();
                    break;                
            }
        }

        #endregion Events

        private void timFilesize_Tick(object sender, EventArgs e)
        {
            UpdateFileSize();
        }

        #region TEST
        /// <summary>
        /// Set by EnableLog; gates WriteLog.
        /// </summary>
        bool m_bLogEnabled;

        /// <summary>
        /// Shows the size of m_sFilePath: under 1024 bytes in bytes, otherwise in KB with two
        /// decimals, e.g. 2560 bytes as 2.50 KB. If the file does not exist the label is left
        /// unchanged; an error while reading it, such as the file vanishing after the check, shows
        /// 0 bytes.
        /// </summary>
        public void UpdateFileSize()
        {           
            try
            {
                if (System.IO.File.Exists(m_sFilePath) == true)
                {
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(m_sFilePath);
                    long nLen = fInfo.Length;

                    if (nLen < 1024)
                        lbFileSizeInfo.Text = "File Size : " + nLen.ToString() + " Bytes";
                    else
                    {
                        float fInKB = (nLen / 1024.0F);
                        lbFileSizeInfo.Text = "File Size : " + fInKB.ToString("0.00") + " KB";
                    }
                }
            }
            catch
            {
                lbFileSizeInfo.Text = "File Size : 0 Bytes";
            }
        }

        /// <summary>
        /// Each label helper shows the part of m_sFilePath after the last backslash, or all of it
        /// when there is none. They touch controls, so download threads reach them through Invoke.
        /// </summary>
        public void UpdateDownloadCompleteInfo()
        {
            string sFile = m_sFilePath;
            int iIndex = m_sFilePath.LastIndexOf("\\");
            sFile = m_sFilePath.Substring(iIndex + 1, m_sFilePath.Length - iIndex - 1);
            lbFileName.Text = sFile + " downloaded successfully.";

            UpdateFileSize();
        }

        /// <summary>
        /// FileRead and VdrStatusRead call this before deleting a partial file, so the size shown
        /// is that of the partial file.
        /// </summary>
        public void UpdateDownloadInCompleteInfo()
        {
            string sFile = m_sFilePath;
            int iIndex = m_sFilePath.LastIndexOf("\\");
            sFile = m_sFilePath.Substring(iIndex + 1, m_sFilePath.Length - iIndex - 1);
            lbFileName.Text = "Unable to download " + sFile;

            UpdateFileSize();
        }

        /// <summary>
        /// Resets both labels at the start of a file.
        /// </summary>
        public void UpdateDownloadFileinfo()
        {
            string sFile = m_sFilePath;
            int iIndex = m_sFilePath.LastIndexOf("\\");
            sFile = m_sFilePath.Substring(iIndex + 1, m_sFilePath.Length - iIndex - 1);
            lbFileName.Text = "Downloading " + sFile;
            lbFileSizeInfo.Text = "File Size : 0 Bytes";

        }

        /// <summary>
        /// Appends one timestamped line to VDR_Download_Log.txt in the log folder, only once
        /// EnableLog has been called. The file is opened and closed on each call, so lines already
        /// written stay if a transfer throws. Timestamp fields are not zero-padded.
        /// </summary>
        public void WriteLog(string sLogInfo)
        {
            if (IsLogEnabled())
            {
                string sFilepath = m_sLogPath + "VDR_Download_Log.txt";
                StreamWriter SwtrLog = new StreamWriter(sFilepath, true);
                DateTime dtNow = DateTime.Now;

                string sTimeString = string.Format("{0}/{1}/{2} {3}:{4}:{5}:{6} =>",
                    dtNow.Day, dtNow.Month, dtNow.Year, dtNow.Hour, dtNow.Minute, dtNow.Second, dtNow.Millisecond);

                SwtrLog.WriteLine(sTimeString + sLogInfo);
                SwtrLog.Close();
            }
        }

        /// <summary>
        /// A missing file is not an error.
        /// </summary>
        private void DeleteFile(string sPath)
        {
            if (System.IO.File.Exists(sPath))
            {
                System.IO.File.Delete(sPath);
            }
        }


        /// <summary>
        /// Mirrors the VDR tab's transfer state into the public m_bHwConnected.
        /// </summary>
        private void SetHwConnected(bool bHwConnected)
        {
            m_bHwConnected = bHwConnected;
        }
        /// <summary>
        /// Logging stays off until this is called; this control has no way to turn it off again.
        /// </summary>
        public void EnableLog()
        {
            m_bLogEnabled = true;
        }

        public bool IsLogEnabled()
        {
            return m_bLogEnabled;
        }

        /// <summary>
        /// Only raises the flag; the worker notices it before its next chunk or file.
        /// </summary>
        private void bnCancelDownload_Click(object sender, EventArgs e)
        {
            m_bCancelDownload = true;
        }

        /// <summary>
        /// Downloads odo####.txt for every row, checked or not, into the log folder, then replaces
        /// the list with the readings. The unit chosen here is applied to each value on the thread.
        /// </summary>
        private void bnReadOdometerInfo_Click(object sender, EventArgs e)
        {
            if (CheckForAvailabilityOfList())
            {
                DisableControlsInVdrTab();

                DialogResult drResult = MessageBox.Show("The odometer value is in miles. "
                    +"Would you like to display it in Kilometers?", "Covert to Kilometers?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);               

                if (drResult == DialogResult.Yes)
                {
                    m_enumConversionType = CONVERSION.METER_TO_KILOMETER;
                }
                else
                {
                    m_enumConversionType = CONVERSION.METER_TO_MILES;
                }
                m_lsFilenameList.Clear();
                m_lsFilePathList.Clear();

                m_sDirectoryPath = ucVDR.m_sLogPath;

                for (int iCount = 0; iCount < lvFileList.Items.Count; iCount++)
                {
                    string sIndexKey = lvFileList.Items[iCount].Text;
                    string sSubString = sIndexKey.Substring(3, 4);
                    int iIndex = int.Parse(sSubString);
                    // Format the last 4 digits to display 4 digit format
                    string sIndexData = "";
                    Format4DigitIndex(iIndex, ref sIndexData);
                    m_sFilename = "odo" + sIndexData;
                    m_sFilename = m_sFilename.ToLower() + ".txt";
                    // The log folder already ends in a backslash, so none is added: VDR0012 gives
                    // the log folder plus odo0012.txt and nand:/nand/odo0012.txt.
                    m_sFilePath = m_sDirectoryPath + m_sFilename;
                    m_sFilename = "nand:/nand/" + m_sFilename.ToLower();

                    m_lsFilenameList.Add(m_sFilename);
                    m_lsFilePathList.Add(m_sFilePath);
                }

                DownloadOdometerInfo();
            }
        }

        /// <summary>
        /// Same start-up as StartDownload, for the odometer thread.
        /// </summary>
        private void DownloadOdometerInfo()
        {
            timThreadCheck.Interval = 1000;
            m_bInThread = true;
            timThreadCheck.Enabled = true;

            Thread DownloadOdometerInfoThread = new Thread(new ThreadStart(DownloadOdometerInfoThreadFunc));

            DownloadOdometerInfoThread.IsBackground = true;
            DownloadOdometerInfoThread.Start();
        }

        /// <summary>
        /// Odometer thread: downloads each file with overwrite on, reads a number from its first
        /// line, converts it and keeps it with its VDR#### name. Files that fail to download or
        /// parse are left out, so the rebuilt list can be shorter. Unlike ProcessDownloadThreadFunc
        /// it shows no summary; the rebuilt list is the result.
        /// </summary>
        public void DownloadOdometerInfoThreadFunc()
        {
            m_bCancelDownload = false;
            m_lsOdometerInfoList.Clear();
            for (int iIndex = 0; iIndex < m_lsFilenameList.Count; iIndex++)
            {
                if (m_bCancelDownload == true)
                {
                    WriteLog("Multiple Downloads cancelled Successfully");
                    break;
                }

                m_sFilename = m_lsFilenameList[iIndex];
                m_sFilePath = m_lsFilePathList[iIndex];

                // Clearing the log file
                DeleteFile(m_sLogPath + "VDR_Download_Log.txt");

                if (FileRead(true))
                {
                    double dOdometerInfo;
                    // Leaving through continue still disposes the reader, because of the using
                    // block.
                    using (StreamReader tmpSr = new StreamReader(m_sFilePath))
                    {
                        string sOInfo = tmpSr.ReadLine();
                        // An empty file, or one without a number, is left out as a failed one.
                        if (sOInfo == null || !double.TryParse(sOInfo.Trim(), out dOdometerInfo))
                            continue;
                        tmpSr.Close();
                    }

                    // The number is taken as meters: 123456 gives 123.5 km, or 76.7 miles (123456
                    // × 0.000621371 = 76.71).
                    if (m_enumConversionType == CONVERSION.METER_TO_KILOMETER)
                    {
                        dOdometerInfo = dOdometerInfo * 0.001;
                        dOdometerInfo = Math.Round(dOdometerInfo, 1);
                    }
                    else if (m_enumConversionType == CONVERSION.METER_TO_MILES)
                    {
                        dOdometerInfo = dOdometerInfo * 0.000621371;
                        dOdometerInfo = Math.Round(dOdometerInfo, 1);
                    }

                    // The last 'o' in nand:/nand/odo0012.txt is the one ending odo, so the next
                    // four characters are 0012 and the row name becomes VDR0012 again.
                    int iSubastrIndex = m_sFilename.LastIndexOf('o');
                    string sIndexKey = m_sFilename.Substring(iSubastrIndex + 1, 4);

                    if (sIndexKey != "")
                    {
                        string sDatalogFilename = "VDR" + sIndexKey;

                        OdometerInfo structOdoMeter = new OdometerInfo();

                        structOdoMeter.sFilename = sDatalogFilename;
                        structOdoMeter.dOdometerInfo = dOdometerInfo;
                        m_lsOdometerInfoList.Add(structOdoMeter);
                    }
                }
            }
             // The list view belongs to the UI thread.
             this.Invoke((MethodInvoker)DisplayOdometerInfo);
             // Cleared after Invoke returns, so the controls come back only once the list is
             // rebuilt.
             m_bInThread = false;           
        }

        /// <summary>
        /// Rebuilds the list from the results in the order of the rows they came from. The first is
        /// marked Newest, the last Oldest and the rest blank, each with its reading in the third
        /// column; a single result is marked Newest only.
        /// </summary>
        public void DisplayOdometerInfo()
        {
            lvFileList.Items.Clear();
            lvFileList.CheckBoxes = true;

            foreach (OdometerInfo odoInfo in m_lsOdometerInfoList)
            {
                ListViewItem lvItem = new ListViewItem(odoInfo.sFilename, 0);
                lvFileList.Items.Add(lvItem);
                if (lvFileList.Items.Count == 1)
                {
                    lvItem.SubItems.Add("Newest");
                    lvItem.SubItems.Add(odoInfo.dOdometerInfo.ToString());
                }
                else if (lvFileList.Items.Count == m_lsOdometerInfoList.Count)
                {
                    lvItem.SubItems.Add("Oldest");
                    lvItem.SubItems.Add(odoInfo.dOdometerInfo.ToString());
                }
                else
                {
                    lvItem.SubItems.Add("");
                    lvItem.SubItems.Add(odoInfo.dOdometerInfo.ToString());
                }
            }
        }
        #endregion TEST
    }

}
