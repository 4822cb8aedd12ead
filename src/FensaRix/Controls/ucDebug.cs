using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using RP1210;
using System.Collections;
using FensaRix.Classes;

namespace FensaRix.Controls
{
    /// <summary>
    /// Debug console panel. A background thread sends one command at a time over CAN, and the UI
    /// timer writes each result into the log. The two sides hand off through m_bUiFlag and
    /// m_bCompleted. Commands.bDebugExitFlag is set true when a run starts and false by Cancel.
    /// </summary>
    public class ucDebug : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Same face and size as txtCommand. Every insertion into txtLog sets it again, because
        /// SelectionFont applies only to the text inserted next.
        /// </summary>
        Font font = new Font("Arial", 14.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        public bool m_bHwConnected;

        /// <summary>
        /// Command history is kept in two stacks. Executed commands are pushed onto DownStack, and
        /// Up/Down move one entry at a time between the stacks, so no entry is lost while browsing.
        /// </summary>
        Stack<string> UpStack = new Stack<string>();
        Stack<string> DownStack = new Stack<string>();

        public string m_sCommandScript = "";

        public string m_sResponse = "";
        public string m_sCommand = "";
        public string m_sCmd = "";

        public bool m_bCompleted;
        public bool m_bUiFlag;
        public bool m_bFromFile;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bnClearLog;
        private System.Windows.Forms.Button bnSaveFile;
        private System.Windows.Forms.Button bnSaveClipboard;
        private System.Windows.Forms.TextBox txtCommand;
        private System.Windows.Forms.RichTextBox txtLog;
        private System.Windows.Forms.Timer timCmd;
        private System.Windows.Forms.Button bnCancel;
        private System.Windows.Forms.Button bnLoadScript;

        public RP1210.RP1210Channel m_tmpConn;

        /// <summary>
        /// The worker of the current run. One left from a cancelled run stops at its next command.
        /// </summary>
        private Thread m_thRun;

        #region User Code

        public ucDebug()
        {
            InitializeComponent();
            txtCommand.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shows the most recently pushed command first. Because the entry moves onto UpStack,
        /// pressing Down right after Up brings back the same command.
        /// </summary>
        private void MoveUp()
        {
            if (DownStack.Count > 0)
            {
                string sText = DownStack.Pop();

                txtCommand.Text = sText;
                txtCommand.SelectionStart = txtCommand.Text.Length;

                UpStack.Push(sText);
            }
        }

        private void MoveDown()
        {
            if (UpStack.Count > 0)
            {
                string sText = UpStack.Pop();

                txtCommand.Text = sText;
                txtCommand.SelectionStart = txtCommand.Text.Length;

                DownStack.Push(sText);
            }
        }

        private void ClearValues()
        {
            txtLog.Text = "";
        }

        /// <summary>
        /// Worker thread body. Runs every line of the typed text or loaded script in order, and
        /// before each send waits until the timer has written out the previous response.
        /// </summary>
        private void ProcessKeyThreadFunc()
        {
            try
            {
                //Process string[] as Each Line

                string sData = "";
                if (!m_bFromFile)
                {
                    // Every line break as CR LF, which the splitter below cuts off (a TextBox
                    // outside Windows breaks lines with LF alone).
                    sData = txtCommand.Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
                }
                else
                {
                    // The script is taken once and cleared, so a later run does not repeat it.
                    sData = m_sCommandScript;
                    m_sCommandScript = "";
                }


                int nStart = 0;
                ArrayList ar = new ArrayList();

                //SplitData Into String Format
                while (nStart < sData.Length)
                {
                    // Each line is expected to end in CR LF, and those two characters are cut off
                    // below. For "AB\r\nCD\r\n", nEnd 3 gives "AB", nEnd 7 gives "CD", and nStart
                    // 8 ends the loop. A last line with no line break makes Substring throw, which
                    // lands in the outer catch.
                    int nEnd = sData.IndexOf('\n', nStart);
                    string sTemp = sData.Substring(nStart, nEnd - nStart + 1);

                    sTemp = sTemp.Substring(0, sTemp.Length - 2);

                    // Blank lines reduce to "" here and are not sent.
                    if ((sTemp != "") && sTemp != "\r\n")
                    {
                        ar.Add(sTemp);
                    }

                    nStart = nEnd + 1;
                }

                m_sResponse = "";
                m_bUiFlag = false;

                foreach (string sCommand in ar)
                {
                    // Polls every millisecond while m_bUiFlag is still true, that is, until the
                    // timer has shown the previous response and cleared the flag.
                    while (true)
                    {
                        // A worker whose run was cancelled and replaced by a new one stops here.
                        if (m_thRun != Thread.CurrentThread) return;
                        if (!m_bUiFlag)
                        {
                            m_sResponse = "";
                            m_sCommand = "";
                            m_sCmd = "";

                            byte[] byReturned = new byte[0];

                            //If Success
                            try
                            {
                                m_sCommand = "=>" + sCommand + "\r\n";

                                Commands.UpdateLogpath();
                                Commands.WriteLog("===============================================================");
                                Commands.WriteLog("Command: " + sCommand);
                                Commands.WriteLog("===============================================================");

                                // The length check guards Substring(0, 6). Commands shorter than
                                // six characters always go to the bus.
                                if (sCommand.Length >= 6)
                                {
                                    // The prefix match ignores case, and the rest is a delay in
                                    // milliseconds. "@sleep 500" passes " 500", which int.TryParse
                                    // accepts with the leading space, so it sleeps half a second.
                                    // A value that does not parse skips the delay, but the step
                                    // still logs a response.
                                    if (sCommand.Substring(0, 6).ToLower() == "@sleep")
                                    {
                                        int nValue = 0;
                                        string sSleepValue = sCommand.Substring(6, sCommand.Length - 6);

                                        if (sSleepValue.Trim() != "" && int.TryParse(sSleepValue, out nValue))
                                        {
                                            Thread.Sleep(nValue);
                                        }
                                    }
                                    else
                                    {
                                        //For Normal CAN Communication
                                        Commands.SendCmdViaCAN(1, Encoding.ASCII.GetBytes(sCommand), ref byReturned, ref m_tmpConn);
                                    }
                                }
                                else
                                {
                                    //For Normal CAN Communication
                                    Commands.SendCmdViaCAN(1, Encoding.ASCII.GetBytes(sCommand), ref byReturned, ref m_tmpConn);
                                }
                            }
                            catch //If Error
                            {
                                // A failed send or sleep leaves this command with no logged
                                // response and ends the run.
                                if (Commands.bDebugExitFlag && m_thRun == Thread.CurrentThread)
                                {
                                    m_bCompleted = true;
                                }
                                return;
                            }

                            // Cancelled and replaced by a new run while this command was out.
                            if (m_thRun != Thread.CurrentThread) return;

                            // Control bytes other than CR, LF and tab, and bytes above 126, become
                            // '?' before decoding, so the log receives only printable ASCII.
                            ReplaceNonPrintableAsciiWithDesiredCharacter(ref byReturned);
                            string sResult = Encoding.ASCII.GetString(byReturned);

                            //Get Response
                            m_sCmd = sCommand;
                            if (sResult != "")
                            {
                                m_sResponse = sResult + "\r\n";
                            }
                            else
                            {
                                m_sResponse = "No Repsonse\r\n";
                            }

                            // Hands the response to the timer. The next command is not sent until
                            // the timer sets this back to false.
                            m_bUiFlag = true;
                            break;
                        }

                        Thread.Sleep(1);
                    }

                    // Cancellation is checked only between commands, so a command already on the
                    // bus, or a sleep, always finishes first.
                    if (!Commands.bDebugExitFlag)
                    {
                        m_sResponse = "Command Cancelled\r\n";
                        m_bCompleted = true;
                        break;
                    }
                }

                // Tells the timer to write any last pending response and restore the controls.
                // After a cancel the flag is false and this is skipped.
                if (Commands.bDebugExitFlag)
                {
                    m_bCompleted = true;
                }
            }
            catch
            {
                MessageBox.Show("Debug Command Entered Incorrectly!!",
                                            "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (Commands.bDebugExitFlag)
                {
                    m_bCompleted = true;
                }
            }
        }

        protected override bool ProcessKeyPreview(ref Message m)
        {
            if (m.Msg == 0x0101) /* WM_KEYUP */
            {
                Keys key = (Keys)(int)m.WParam;

                switch (key)
                {
                    case Keys.Right:
                        break;

                    // Starts a run only while txtCommand is enabled, so a Return during a run is
                    // swallowed and does nothing.
                    case Keys.Return:

                        if (txtCommand.Enabled)
                        {
                            m_bFromFile = false;
                            //Disable The Command TextBox
                            txtCommand.Enabled = false;
                            //Enable The Cancel Button
                            bnCancel.Enabled = true;
                            SetHwConnected(true);

                            //Move To End of Log
                            txtLog.Select(txtLog.Text.Length, 0);
                            txtLog.ScrollToCaret();
                            txtLog.SelectionFont = font;
                            txtLog.SelectionColor = Color.LawnGreen;
                            txtLog.SelectedText = txtCommand.Text + "\r\n";

                            // An empty insert at the caret, so the font and colour set next apply
                            // to the response text that follows.
                            txtLog.SelectedText = "";
                            txtLog.SelectionFont = font;
                            txtLog.SelectionColor = Color.WhiteSmoke;

                            //Show the Response On The Log
                            m_bCompleted = false;
                            // m_bCompleted is cleared before the timer starts, so a value left
                            // from the previous run cannot end this one on the first tick. The
                            // exit flag is set before the thread starts because the worker reads
                            // it after each command.
                            timCmd.Interval = 10;
                            timCmd.Enabled = true;
                            Commands.bDebugExitFlag = true;
                            m_sResponse = "";
                            bnLoadScript.Enabled = false;
                            Thread th = new Thread(ProcessKeyThreadFunc);
                            th.IsBackground = true;
                            m_thRun = th;
                            th.Start();
                        }
                        return true;

                    case Keys.Up:
                        MoveUp();
                        return true;

                    case Keys.Down:
                        MoveDown();
                        return true;

                    default:
                        break;
                }
            }        

            // Now you handle the key(s) that you are interested in and let all
            // the other ones be sent on to the framework in the normal way
            return base.ProcessKeyPreview(ref m);
        }

        private void bnSaveClipboard_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on an empty string, hence the check.
            if (txtLog.Text != "")
            {
                Clipboard.SetText(txtLog.Text);
            }
            else
            {
                MessageBox.Show("Nothing to save to Windows Clipboard");
            }

            txtCommand.Focus();
        }

        private void bnSaveFile_Click(object sender, EventArgs e)
        {
            // An empty log just returns focus, with no message.
            if (txtLog.Text != "" && txtLog.Text != string.Empty)
            {
                SaveFileDialog saveLogDlg = new SaveFileDialog();
                saveLogDlg.Filter = "Text|*.txt";
                if (saveLogDlg.ShowDialog() == DialogResult.OK)
                {
                    // PlainText drops the log's colours and writes only the text.
                    txtLog.SaveFile(saveLogDlg.FileName, RichTextBoxStreamType.PlainText);
                }
            }

            txtCommand.Focus();
        }

        private void bnClearLog_Click(object sender, EventArgs e)
        {
            ClearValues();
            txtCommand.Focus();
        }

        /// <summary>
        /// Runs on the UI thread every 10 ms during a run, and is the only place command responses
        /// are written to the log.
        /// </summary>
        private void timUpdate_Tick(object sender, EventArgs e)
        {
            // The worker may set m_bCompleted right after its last response, so this branch also
            // writes that response before restoring the controls.
            if (m_bCompleted)
            {
                timCmd.Enabled = false;
                m_bCompleted = false;
                Commands.bDebugExitFlag = true;

                if (m_sResponse != "" && m_bUiFlag)
                {
                    //To Avoid Repetitive Entries In The Stack
                    if(m_sResponse.Trim() != "Invalid command")
                    {
                        DownStack.Push(m_sCmd);
                    }

                    txtLog.SelectionFont = font;
                    txtLog.SelectionColor = Color.LawnGreen;

                    txtLog.SelectedText = m_sCommand;

                    txtLog.SelectionFont = font;
                    txtLog.SelectionColor = Color.WhiteSmoke;

                    txtLog.Select(txtLog.Text.Length, 0);
                    txtLog.ScrollToCaret();

                    txtLog.SelectedText = m_sResponse + "\r\n";

                    txtLog.Select(txtLog.Text.Length, 0);
                    txtLog.ScrollToCaret();

                    m_sResponse = "";
                    m_bUiFlag = false;
                }
                txtCommand.Text = "";

                //Enable The Command TextBox
                txtCommand.Enabled = true;

                //Disable The Cancel Button
                bnCancel.Enabled = false;

                txtCommand.Focus();
                bnLoadScript.Enabled = true;
                SetHwConnected(false);
            }
            else
            {
                if (m_sResponse != "" && m_bUiFlag)
                {
                    //To Avoid Repetitive Entries In The Stack
                    if (m_sResponse.Trim() != "Invalid command")
                    {
                        DownStack.Push(m_sCmd);
                    }

                    txtLog.SelectionFont = font;
                    txtLog.SelectionColor = Color.LawnGreen;

                    txtLog.SelectedText = m_sCommand;

                    txtLog.SelectionFont = font;
                    txtLog.SelectionColor = Color.WhiteSmoke;

                    txtLog.Select(txtLog.Text.Length, 0);
                    txtLog.ScrollToCaret();

                    txtLog.SelectedText = m_sResponse + "\r\n";

                    txtLog.Select(txtLog.Text.Length, 0);
                    txtLog.ScrollToCaret();

                    m_sResponse = "";
                    m_bUiFlag = false;
                }
            }
        }

        /// <summary>
        /// Only clears the flag, and the worker stops after its current command. The timer stops at
        /// once, so a response still pending is not written to the log.
        /// </summary>
        private void bnCancel_Click(object sender, EventArgs e)
        {
            Commands.bDebugExitFlag = false;
            timCmd.Enabled = false;

            txtLog.SelectionFont = font;
            txtLog.SelectionColor = Color.LawnGreen;

            //Show Command
            txtLog.SelectedText = m_sCommand;
            txtLog.Select(txtLog.Text.Length, 0);
            txtLog.ScrollToCaret();

            txtLog.SelectionColor = Color.WhiteSmoke;
            txtLog.SelectionFont = font;

            //Show Response
            txtLog.SelectedText = "Command Cancelled \r\n";

            txtLog.Select(txtLog.Text.Length, 0);
            txtLog.ScrollToCaret();

            //Clear The Command Text Box
            txtCommand.Text = "";

            //Enable The Command TextBox
            txtCommand.Enabled = true;

            //Disable The Cancel Button
            bnCancel.Enabled = false;

            MessageBox.Show("Problem with CAN input/output. Please wait (Or) Restart safetrack device..",
                           "FensaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);

            txtCommand.Focus();
            bnLoadScript.Enabled = true;

            SetHwConnected(false);
        }

        /// <summary>
        /// Load And Execute Debug Command Script
        /// </summary>
        private void bnLoadScript_Click(object sender, EventArgs e)
        {
            FileNameRequestEventArgs ev = new FileNameRequestEventArgs();

            ev.Filter = "FensaRix Debug Script Files (*.Spt)|*.Spt|All Files (*.*)|*.*";
            ev.DefaultExtension = "Spt";
            ev.InitialFileName = "*.Spt";
            ev.Title = "Select FensaRix Debug Script File";
            ev.InitialPath = AppGlobal.StartupPath();
            ev.FilterIndex = 1;
            ev.SaveFile = false;

            FileNameRequest(this, ev);

            // An empty path runs nothing.
            if (ev.PathAndFileName != "")
            {
                //Read The Script File
                string sData = "";
                using (StreamReader objStmReader = new StreamReader(ev.PathAndFileName))
                {
                    string sLine;

                    // Read Lines From The File Until The End 
                    // Of The File Is Reached.
                    while ((sLine = objStmReader.ReadLine()) != null)
                    {
                        // Empty lines are dropped and every kept line gets CR LF, the line ending
                        // the worker's splitter cuts off.
                        if (sLine != "")
                        {
                            sData += sLine + "\r\n";
                        }
                    }
                    objStmReader.Close();
                }

                m_sCommandScript = "";

                m_sCommandScript = sData;

                // During a run the script is stored but not started.
                if (txtCommand.Enabled)
                {
                    m_bFromFile = true;
                    //Disable The Command TextBox
                    txtCommand.Enabled = false;
                    //Enable The Cancel Button
                    bnCancel.Enabled = true;
                    SetHwConnected(true);

                    //Move To End of Log
                    txtLog.Select(txtLog.Text.Length, 0);
                    txtLog.ScrollToCaret();

                    txtLog.SelectedText = "";
                    txtLog.SelectionFont = font;
                    txtLog.SelectionColor = Color.LawnGreen;
                    txtLog.SelectedText = txtCommand.Text + "\r\n";

                    txtLog.SelectedText = "";
                    txtLog.SelectionFont = font;
                    txtLog.SelectionColor = Color.WhiteSmoke;

                    //Show the Response On The Log
                    m_bCompleted = false;
                    timCmd.Interval = 10;
                    timCmd.Enabled = true;
                    Commands.bDebugExitFlag = true;
                    m_sResponse = "";
                    bnLoadScript.Enabled = false;
                    Thread th = new Thread(ProcessKeyThreadFunc);
                    th.IsBackground = true;
                    m_thRun = th;
                    th.Start();
                }
            }
        }
        public void EnableLog()
        {
            Commands.EnableLog();
        }
        #endregion

        #region Private (Non-UserCode) Code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtLog = new System.Windows.Forms.RichTextBox();
            this.txtCommand = new System.Windows.Forms.TextBox();
            this.bnClearLog = new System.Windows.Forms.Button();
            this.bnSaveFile = new System.Windows.Forms.Button();
            this.bnSaveClipboard = new System.Windows.Forms.Button();
            this.timCmd = new System.Windows.Forms.Timer(this.components);
            this.bnCancel = new System.Windows.Forms.Button();
            this.bnLoadScript = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.BackColor = System.Drawing.Color.Black;
            this.txtLog.ForeColor = System.Drawing.Color.LawnGreen;
            this.txtLog.Location = new System.Drawing.Point(3, 0);
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.txtLog.Size = new System.Drawing.Size(793, 540);
            this.txtLog.TabIndex = 5;
            this.txtLog.Text = "";
            // 
            // txtCommand
            // 
            this.txtCommand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCommand.BackColor = System.Drawing.Color.Black;
            this.txtCommand.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.txtCommand.ForeColor = System.Drawing.Color.LawnGreen;
            this.txtCommand.Location = new System.Drawing.Point(3, 589);
            this.txtCommand.Multiline = true;
            this.txtCommand.Name = "txtCommand";
            this.txtCommand.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtCommand.Size = new System.Drawing.Size(797, 132);
            this.txtCommand.TabIndex = 1;
            // 
            // bnClearLog
            // 
            this.bnClearLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bnClearLog.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnClearLog.Location = new System.Drawing.Point(803, 67);
            this.bnClearLog.Name = "bnClearLog";
            this.bnClearLog.Size = new System.Drawing.Size(105, 24);
            this.bnClearLog.TabIndex = 4;
            this.bnClearLog.Text = "Clear";
            this.bnClearLog.UseVisualStyleBackColor = true;
            this.bnClearLog.Click += new System.EventHandler(this.bnClearLog_Click);
            // 
            // bnSaveFile
            // 
            this.bnSaveFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bnSaveFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnSaveFile.Location = new System.Drawing.Point(803, 35);
            this.bnSaveFile.Name = "bnSaveFile";
            this.bnSaveFile.Size = new System.Drawing.Size(105, 24);
            this.bnSaveFile.TabIndex = 3;
            this.bnSaveFile.Text = "Save To File";
            this.bnSaveFile.UseVisualStyleBackColor = true;
            this.bnSaveFile.Click += new System.EventHandler(this.bnSaveFile_Click);
            // 
            // bnSaveClipboard
            // 
            this.bnSaveClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bnSaveClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnSaveClipboard.Location = new System.Drawing.Point(803, 3);
            this.bnSaveClipboard.Name = "bnSaveClipboard";
            this.bnSaveClipboard.Size = new System.Drawing.Size(105, 24);
            this.bnSaveClipboard.TabIndex = 2;
            this.bnSaveClipboard.Text = "Save To Clipboard";
            this.bnSaveClipboard.UseVisualStyleBackColor = true;
            this.bnSaveClipboard.Click += new System.EventHandler(this.bnSaveClipboard_Click);
            // 
            // timCmd
            // 
            this.timCmd.Tick += new System.EventHandler(this.timUpdate_Tick);
            // 
            // bnCancel
            // 
            this.bnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bnCancel.Enabled = false;
            this.bnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnCancel.Location = new System.Drawing.Point(803, 637);
            this.bnCancel.Name = "bnCancel";
            this.bnCancel.Size = new System.Drawing.Size(105, 40);
            this.bnCancel.TabIndex = 6;
            this.bnCancel.Text = "Cancel";
            this.bnCancel.UseVisualStyleBackColor = true;
            this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
            // 
            // bnLoadScript
            // 
            this.bnLoadScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bnLoadScript.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bnLoadScript.Location = new System.Drawing.Point(803, 589);
            this.bnLoadScript.Name = "bnLoadScript";
            this.bnLoadScript.Size = new System.Drawing.Size(105, 40);
            this.bnLoadScript.TabIndex = 7;
            this.bnLoadScript.Text = "Load && Execute Script";
            this.bnLoadScript.UseVisualStyleBackColor = true;
            this.bnLoadScript.Click += new System.EventHandler(this.bnLoadScript_Click);
            // 
            // ucDebug
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bnLoadScript);
            this.Controls.Add(this.bnCancel);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.txtCommand);
            this.Controls.Add(this.bnSaveClipboard);
            this.Controls.Add(this.bnClearLog);
            this.Controls.Add(this.bnSaveFile);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.Name = "ucDebug";
            this.Size = new System.Drawing.Size(909, 726);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void SetHwConnected(bool bHwConnected)
        {
            m_bHwConnected = bHwConnected;
        }

        //Replace All Non Printable Ascii Character With Desired Character
        private void ReplaceNonPrintableAsciiWithDesiredCharacter(ref byte[] byReturned)
        {
            //Char To Replace
            char charDesired = '?';

            for (int idx = 0; idx < byReturned.Length; idx++)
            {
                char chTemp = (char)byReturned[idx];
                // Keeps 32 to 126 plus CR, LF and tab. For example, 0x07 or 0xC8 becomes '?'.
                if (chTemp < 32 || chTemp > 126)
                {
                    if (chTemp != '\n' && chTemp != '\t' && chTemp != '\r')
                    {
                        //Replace With Desired Char
                        byReturned[idx] = (byte)charDesired;
                    }
                }
            }
        }

        public event FileNameRequestDelegate FileNameRequest;
        #endregion
    }
}
