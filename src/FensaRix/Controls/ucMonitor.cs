using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using FensaRix.Classes;
using RP1210;

namespace FensaRix.Controls
{
    /// <summary>
    /// J1939 bus monitor: while listening, a reader thread pushes every message the adapter
    /// receives into a ring buffer and the UI timer moves them into the list (time, PGN, source,
    /// destination, data bytes).
    /// </summary>
    public class ucMonitor : UserControl
    {
        public event DisplayControlErrorDelegate DisplayControlError;
        public event FileNameRequestDelegate FileNameRequest;
        public event ModuleTypeDelegate ModuleTypeEvent;

        /// <summary>
        /// True while listening; frmMain then keeps the tab from being left.
        /// </summary>
        public bool m_bHwConnected;

        private RP1210Channel m_Conn;
        private Thread m_ReadThread;
        private volatile bool m_bListen;
        /// <summary>
        /// Shared by the reader thread and the display timer, so every Push and Pop happens under a
        /// lock on this object. Entries are whole frames of at most 64 bytes, the size of the read
        /// buffer.
        /// </summary>
        private VehicleMessageRingBuffer m_Messages = new VehicleMessageRingBuffer(1024, 64);
        private DataElement m_Count = new DataElement();
        private int m_iCount;

        private ComboBox cbSafeTrakType;
        private Button bnStart;
        private Button bnStop;
        private Button bnSaveFile;
        private Button bnClear;
        private ListBox lbMessages;
        private Label lblCount;
        private Label lblSpinner;
        private System.Windows.Forms.Timer timDisplay;

        public ucMonitor()
        {
            Label lblType = new Label();
            lblType.Text = "Module Type";
            lblType.SetBounds(8, 11, 80, 20);
            cbSafeTrakType = new ComboBox();
            cbSafeTrakType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSafeTrakType.Items.AddRange(new object[] { "SafeTraK 3", "SafeTraK 3+", "SafeTraK 4" });
            // The index is set before the handler is attached, so building the control raises no
            // ModuleTypeEvent.
            cbSafeTrakType.SelectedIndex = 0;
            cbSafeTrakType.SetBounds(90, 8, 121, 21);
            cbSafeTrakType.SelectedIndexChanged += new EventHandler(cbSafeTrakType_SelectedIndexChanged);
            bnStart = NewButton("Start", 230, new EventHandler(bnStart_Click));
            bnStop = NewButton("Stop", 320, new EventHandler(bnStop_Click));
            bnStop.Enabled = false;
            bnSaveFile = NewButton("Save To File", 410, new EventHandler(bnSaveFile_Click));
            bnClear = NewButton("Clear", 500, new EventHandler(bnClear_Click));
            lblSpinner = new Label();
            lblSpinner.SetBounds(600, 11, 16, 20);
            lblCount = new Label();
            lblCount.SetBounds(620, 11, 200, 20);
            lbMessages = new ListBox();
            lbMessages.Font = new Font(FontFamily.GenericMonospace, 9F);
            lbMessages.HorizontalScrollbar = true;
            lbMessages.SetBounds(8, 40, 860, 620);
            lbMessages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            timDisplay = new System.Windows.Forms.Timer();
            timDisplay.Interval = 100;
            timDisplay.Tick += new EventHandler(timDisplay_Tick);
            this.Controls.AddRange(new Control[] { lblType, cbSafeTrakType, bnStart, bnStop, bnSaveFile, bnClear, lblSpinner, lblCount, lbMessages });
            this.Size = new Size(878, 673);
            m_Count.CtrlText = lblCount;
            m_Count.CtrlSpinner = lblSpinner;
        }

        /// <summary>
        /// Buttons share one row: top 6, 85 wide, 24 high. Only the left edge differs.
        /// </summary>
        private Button NewButton(string pText, int pLeft, EventHandler pClick)
        {
            Button lButton = new Button();
            lButton.Text = pText;
            lButton.SetBounds(pLeft, 6, 85, 24);
            lButton.Click += pClick;
            return lButton;
        }

        private void ShowError(string pText)
        {
            // With no subscriber the error is dropped without a trace.
            if (DisplayControlError != null)
                DisplayControlError(this, new ControlErrorEventArgs(pText.Trim()));
        }

        /// <summary>
        /// Module Type set from another tab.
        /// </summary>
        public void SelectValue(int index)
        {
            // Setting a different index raises SelectedIndexChanged and so ModuleTypeEvent.
            // Setting the same index raises nothing. An index below -1 or past the last item
            // throws ArgumentOutOfRangeException.
            cbSafeTrakType.SelectedIndex = index;
        }

        private void cbSafeTrakType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // -1 means no selection, which is not passed on.
            if (cbSafeTrakType.SelectedIndex != -1 && ModuleTypeEvent != null)
                ModuleTypeEvent(cbSafeTrakType.SelectedIndex);
        }

        private void bnStart_Click(object sender, EventArgs e)
        {
            try
            {
                m_Conn = new RP1210Device().CreateChannel((short)Commands.GetDeviceId(), Commands.GetBaudRate(), 1024, 1024, true);
                RP1210ErrorCode lResult = m_Conn.Connect();
                // Each step runs only if the one before it succeeded, so lResult holds the first
                // failure code.
                if (lResult == RP1210ErrorCode.ERR_SUCCESS)
                    lResult = m_Conn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, null);
                if (lResult == RP1210ErrorCode.ERR_SUCCESS)
                    lResult = m_Conn.SetBlockingTimeout(100);
                if (lResult != RP1210ErrorCode.ERR_SUCCESS)
                {
                    // Disconnect runs on every failure path, including a failed Connect.
                    m_Conn.Disconnect();
                    ShowError("Unable to connect to the CAN device (" + lResult.ToString() + ").");
                    return;
                }
            }
            catch (Exception ex)
            {
                ShowError("Unable to connect to the CAN device: " + ex.Message);
                return;
            }
            // These flags are set only after the channel is fully set up, so the tab is locked
            // only while a live connection exists.
            m_bHwConnected = true;
            // The flag must be true before the thread starts, or the read loop would exit at once.
            m_bListen = true;
            m_ReadThread = new Thread(new ThreadStart(ReadThreadFunc));
            // A background thread does not keep the process alive if the application closes while
            // listening.
            m_ReadThread.IsBackground = true;
            m_ReadThread.Start();
            timDisplay.Enabled = true;
            bnStart.Enabled = false;
            bnStop.Enabled = true;
            cbSafeTrakType.Enabled = false;
        }

        private void bnStop_Click(object sender, EventArgs e)
        {
            m_bListen = false;
            // Join waits for the read in progress, which takes up to the 100 ms timeout. This way
            // the channel is never disconnected under the reader.
            m_ReadThread.Join();
            m_Conn.Disconnect();
            // The last tick drains messages that arrived after the final timer tick, so nothing
            // read before Stop is lost.
            timDisplay_Tick(this, EventArgs.Empty);
            timDisplay.Enabled = false;
            m_bHwConnected = false;
            bnStart.Enabled = true;
            bnStop.Enabled = false;
            cbSafeTrakType.Enabled = true;
        }

        /// <summary>
        /// Blocking reads (100 ms timeout) until Stop; every message goes into the ring buffer.
        /// </summary>
        private void ReadThreadFunc()
        {
            while (m_bListen)
            {
                byte[] lFrame = new byte[64];
                int lRead = (int)m_Conn.Read(ref lFrame, true);
                // Return values above 127 are RP1210 error codes, not byte counts, and end the
                // reader.
                if (lRead > 127)
                    break;
                // Bytes 0 to 9 are the header: time, PGN, source, destination. Shorter reads carry
                // no complete message and are dropped.
                if (lRead >= 10)
                {
                    lock (m_Messages)
                        m_Messages.Push(lFrame, lRead);
                }
            }
        }

        private void timDisplay_Tick(object sender, EventArgs e)
        {
            byte[] lFrame = new byte[64];
            int lSize = 0;
            // Drawing is suspended so a tick that adds hundreds of lines redraws the list once.
            lbMessages.BeginUpdate();
            while (true)
            {
                lock (m_Messages)
                {
                    // The lock is held only for the Pop, so the reader is never held up while the
                    // list updates.
                    if (!m_Messages.Pop(lFrame, ref lSize))
                        break;
                }
                // The time is big-endian in bytes 0 to 3. The PGN is little-endian in bytes 4 to
                // 6: for example, CA FE 00 gives PGN 0FECA.
                uint lTime = (uint)(lFrame[0] << 24 | lFrame[1] << 16 | lFrame[2] << 8 | lFrame[3]);
                int lPgn = lFrame[4] | (lFrame[5] << 8) | (lFrame[6] << 16);
                // Data starts at byte 10. A 10-byte frame prints an empty data column.
                string lData = BitConverter.ToString(lFrame, 10, lSize - 10).Replace('-', ' ');
                lbMessages.Items.Add(string.Format("{0,10}  PGN {1:X5}  SA {2:X2}  DA {3:X2}  {4}", lTime, lPgn, lFrame[8], lFrame[9], lData));
                m_iCount++;
                m_Count.Text = m_iCount.ToString() + " messages";
            }
            lbMessages.EndUpdate();
            // This keeps the newest message in view.
            if (lbMessages.Items.Count > 0)
                lbMessages.TopIndex = lbMessages.Items.Count - 1;
        }

        private void bnSaveFile_Click(object sender, EventArgs e)
        {
            if (lbMessages.Items.Count < 1)
            {
                ShowError("Nothing to save to file.");
                return;
            }
            // With no handler there is no way to ask for a name, so Save does nothing.
            if (FileNameRequest == null)
                return;
            FileNameRequestEventArgs lEventData = new FileNameRequestEventArgs(true, "Text Files (*.txt)|*.txt|All Files (*.*)|*.*", 1, AppGlobal.StartupPath(), "*.txt", "Save Bus Messages");
            lEventData.DefaultExtension = "TXT";
            FileNameRequest(this, lEventData);
            // An empty name skips the save. A nonzero result from MoveListToFile is reported as a
            // failure.
            if (lEventData.PathAndFileName != "" && AppGlobal.MoveListToFile(lbMessages, lEventData.PathAndFileName) != 0)
                ShowError("Unable to save to file.");
        }

        private void bnClear_Click(object sender, EventArgs e)
        {
            lbMessages.Items.Clear();
            m_iCount = 0;
            // Only the list and counter are cleared. Frames still waiting in the ring buffer
            // appear on the next tick.
            m_Count.Text = "";
        }
    }
}
