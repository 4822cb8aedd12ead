/*
 * Serves a calpick.exe child process over a loopback TCP connection on port 44793. Start launches
 * a background server thread that reads calib.bin and five config parameters from the device
 * through CyclopsFlashProc, starts the listener and calpick, and accepts a single connection. The
 * thread then loops on 4-byte big-endian command codes: capture and send an image, send the stored
 * parameters, write new calibration values back to the device, or exit. Progress and errors go out
 * through OnStatusChange, and OnWakeup fires when calpick exits. Setting KeepRunning to false ends
 * the loop and tears down the threads, socket, listener and process.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SAfeImage;


namespace FensaRix.Classes
{
    class IP_Monitor
    {
        /// <summary>
        /// Carries a status message plus optional Current/Total progress and an Error flag. The
        /// one-argument constructor leaves Total at 1 and Current at 0.
        /// </summary>
        public class StatusChangeEventArgs : EventArgs
        {
            private String stat;
            private int current;
            private int total = 1;
            private bool error;

            public String Status
            {
                get { return stat; }
            }

            public int Total
            {
                get { return total; }
                set { total = value; }
            }

            public int Current
            {
                get { return current; }
                set { current = value; }
            }

            public bool Error
            {
                get { return error; }
                set { error = value; }
            }

            public StatusChangeEventArgs(String status, int ttl, int cur)
            {
                stat = status;
                total = ttl;
                current = cur;
            }
            public StatusChangeEventArgs(String status, int ttl, int cur, bool err)
            {
                stat = status;
                total = ttl;
                current = cur;
                error = err;
            }

            public StatusChangeEventArgs(String status)
            {
                stat = status;
            }
        }
        public delegate void MyStatus(object sender, StatusChangeEventArgs e);
        public delegate void MyWake(object sender, EventArgs e);
        public event MyStatus OnStatusChange;
        public event MyWake OnWakeup;

        /// <summary>
        /// Every call in this class comes from the server thread, so handlers run there and not on
        /// the thread that called Start.
        /// </summary>
        protected virtual void StatusChange(StatusChangeEventArgs e)
        {
            OnStatusChange(this, e);
        }

        protected virtual void MakeVisible(EventArgs e)
        {
            // Raised on a thread-pool thread when calpick exits; with no handler attached it does
            // nothing.
            if (OnWakeup != null) OnWakeup(this, e);
        }

        /// <summary>
        /// Acts as the loop flag of the server thread. Setting it to false also aborts the capture
        /// thread, disconnects the socket, aborts the server thread (unless the caller is that
        /// thread), stops the listener and kills calpick. Each step sits in its own try, so a null
        /// socket before a connection is accepted does not stop the remaining steps.
        /// </summary>
        public bool KeepRunning
        {
            get { return keepRunning; }
            set
            {
                keepRunning = value;
                if (!value)
                {
                    try
                    {
                        if (CaptureThread != null) CaptureThread.Abort();
                        socket.Disconnect(true);                        
                    }
                    catch { }
                    try
                    {                        
                        // The server thread itself (the exit command, a closed connection) is not
                        // aborted, so it goes on to its own cleanup after the loop.
                        if (serverThread != Thread.CurrentThread) serverThread.Abort();
                        server.Stop();
                    }
                    catch { }
                    try
                    {
                        // Kill throws if calpick never started or has already exited; the
                        // exception is ignored.
                        if (Proc != null) Proc.Kill();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Nothing in Start sets this back to true once a session has ended.
        /// </summary>
        public bool IsAlive
        {
            get { return KeepRunning; }
        }
        /// <summary>
        /// The ini file supplies the parameter names that are passed to CyclopsFlash for reading
        /// and writing.
        /// </summary>
        IniFile ini = new IniFile("config.ini");
        bool keepRunning = true;
        private TcpListener server;
        Thread serverThread;
        Socket socket;
        Thread CaptureThread;
        Process Proc;

        string CalibPath;
        /// <summary>
        /// Read once per session and kept as 4-byte big-endian arrays, ready to be sent unchanged
        /// in reply to 0x4D1.
        /// </summary>
        byte[] default_camera_offset_bytes;
        byte[] sedan_width_bytes;
        byte[] sedan_height_bytes;
        byte[] camera_horizontal_fov;
        byte[] camera_vertical_fov;
        public static bool IsCapturingImage;
        public static bool IsCalpick;
        ICyclopsFlash CyclopsFlash;

        public IP_Monitor()
        {
            IsCapturingImage = true;
            IsCalpick = true;
        }

        /// <summary>
        /// A new Process is created on every call, before the thread starts, because running reads
        /// Proc right away. The background thread does not keep the application alive.
        /// </summary>
        public void Start()
        {
            Proc = new Process();
            // Without it Exited is never raised.
            Proc.EnableRaisingEvents = true;
            Proc.Exited += Proc_Exited;
            try
            {
                // A previous server thread is aborted, and its listener stopped, before a new one
                // starts.
                if (serverThread != null && serverThread.IsAlive) serverThread.Abort();
            }
            catch { }
            // On the first call server is still null, and the resulting exception is ignored.
            try { server.Stop(); }
            catch { }
            server = new TcpListener(IPAddress.Loopback, 44793);
            serverThread = new Thread(new ThreadStart(running));
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        /// <summary>
        /// Unlike setting KeepRunning to false, this leaves the flag and the calpick process as
        /// they are.
        /// </summary>
        public void Stop()
        {
            if (CaptureThread != null && CaptureThread.IsAlive) CaptureThread.Abort();
            if (serverThread != null && serverThread.IsAlive) serverThread.Abort();
            try { server.Stop(); }
            catch { }
            try
            {
                if (socket.IsBound) socket.Disconnect(true);
            }
            catch { }            
        }

        private void running()
        {
            // calpick.exe is expected in the application's startup folder.
            Proc.StartInfo.FileName = Application.StartupPath + "\\calpick.exe";
            CyclopsFlash = new CyclopsFlashProc();
            try
            {
                CalibPath = CyclopsFlash.GetCalibDotBin();
                StatusChange(new StatusChangeEventArgs("Retrieved calib.bin"));

                int tval = CyclopsFlash.GetConfigParameter(ini.CameraOffset);
                default_camera_offset_bytes = Int32ToByteArray(tval);
                StatusChange(new StatusChangeEventArgs("Retrieved Camera Offset " + tval.ToString()));

                tval = CyclopsFlash.GetConfigParameter(ini.VehicleWidth);
                sedan_width_bytes = Int32ToByteArray(tval);
                StatusChange(new StatusChangeEventArgs("Retrieved Vehicle Width " + tval.ToString()));

                tval = CyclopsFlash.GetConfigParameter(ini.VehicleHeight);
                sedan_height_bytes = Int32ToByteArray(tval);
                StatusChange(new StatusChangeEventArgs("Retrieved Vehicle Height " + tval.ToString()));

                // Both fields of view are divided by 10 with integer division before they are
                // stored and reported, so 455 becomes 45.
                tval = CyclopsFlash.GetConfigParameter(ini.CameraHorizontal);
                tval /= 10;
                camera_horizontal_fov = Int32ToByteArray(tval);
                StatusChange(new StatusChangeEventArgs("Retrieved Camera Horizontal " + tval.ToString()));

                tval = CyclopsFlash.GetConfigParameter(ini.CameraVertical);
                tval /= 10;
                camera_vertical_fov = Int32ToByteArray(tval);
                StatusChange(new StatusChangeEventArgs("Retrieved Camera Vertical " + tval.ToString()));


            }
            catch (Exception)
            {
                // Any failure while reading from the device ends the session, reporting progress
                // 100/100 with Error set.
                StatusChange(new StatusChangeEventArgs("Check connections and make sure the Puma is installed and plugged in.",100,100,true));
                KeepRunning = false;
                return;
            }

            // The socket stays null unless a connection is accepted, which is why the cleanup
            // below checks it.
            socket = null;
            if (KeepRunning)
            {
                IsCapturingImage = true;
                // The listener is started before calpick runs, so the port is already open when
                // calpick connects.
                server.Start();
                try
                {
                    Proc.Start();
                }
                catch (Exception)
                {
                    // A missing or broken calpick.exe ends the session, which gives the edit
                    // button back.
                    StatusChange(new StatusChangeEventArgs("Unable to run calPick.exe.", 100, 100, true));
                    KeepRunning = false;
                    return;
                }
                // This blocks until calpick connects. Only this one connection is served for the
                // session.
                socket = server.AcceptSocket();
                // Non-blocking so the loop below keeps returning to check KeepRunning; while no
                // data waits, Receive throws WouldBlock and the catch passes over it.
                socket.Blocking = false;
            }
            while (KeepRunning)
            {
                try
                {
                    Byte[] header = new byte[4];
                    int ret_val = socket.Receive(header);
                    // A read of 0 bytes means calpick closed the connection. Otherwise the rest of
                    // a header split across reads is waited for, and the command is answered, on
                    // the blocking socket, so every byte of a reply goes out.
                    if (ret_val == 0)
                    {
                        KeepRunning = false;
                    }
                    else
                    {
                        socket.Blocking = true;
                        ReceiveAll(socket, header, ret_val);
                        ProcessCommand(header, socket);
                        socket.Blocking = false;
                    }
                }
                catch (SocketException e)
                {
                    // A reset or broken connection ends the session.
                    if (e.SocketErrorCode != SocketError.WouldBlock) KeepRunning = false;
                }
                catch { }
            }
            // Reached when the loop ends, either through the exit command or a closed connection,
            // or when the session is stopped before a connection is accepted.
            if (socket != null) socket.Close();
            server.Stop();
            // The session's calpick process was killed above; its handles go with it.
            Proc.Dispose();
        }
        /// <summary>
        /// Written by the capture thread and read by the server thread only after that thread has
        /// finished.
        /// </summary>
        byte[] TheImage;

        /// <summary>
        /// Runs on CaptureThread so the server thread can poll SAfeImages progress while the image
        /// is being fetched.
        /// </summary>
        private void CaptureImage()
        {
            TheImage = SAfeImages.GetImageJPEGBytes(100);
        }

        /// <summary>
        /// Takes the first byte as the highest, so {0x00, 0x00, 0x04, 0xD3} gives 0x4D3. An unknown
        /// code matches no case and gets no reply.
        /// </summary>
        private void ProcessCommand(byte[] b, Socket s)
        {
            // Convert Big Endian to Int32
            int command = b[3] + (b[2] << 8) + (b[1] << 16) + (b[0] << 24);
            switch (command)
            {
                // Progress is reported every 250 ms until the capture ends, then once more. The
                // reply is four integers (0, 752, 480, 8) followed by the raw JPEG bytes, with no
                // length prefix.
                case 0x4D3:
                    CaptureThread = new Thread(new ThreadStart(CaptureImage));
                    CaptureThread.IsBackground = true;
                    CaptureThread.Start();
                    while (CaptureThread.IsAlive)
                    {
                        StatusChange(new StatusChangeEventArgs("Capturing Image Bytes " + SAfeImages.CurrentBytes.ToString() + "/" + SAfeImages.TotalBytes.ToString(), SAfeImages.TotalBytes, SAfeImages.CurrentBytes));
                        Thread.Sleep(250);
                    }
                    StatusChange(new StatusChangeEventArgs("Capturing Image Bytes " + SAfeImages.CurrentBytes.ToString() + "/" + SAfeImages.TotalBytes.ToString(), SAfeImages.TotalBytes, SAfeImages.CurrentBytes));

                    s.Send(Int32ToByteArray(0));
                    s.Send(Int32ToByteArray(752));
                    s.Send(Int32ToByteArray(480));
                    s.Send(Int32ToByteArray(8));
                    s.Send(TheImage);
                    break;
                // The reply is status 0, the calib path as a string, and then height, camera
                // offset, width, horizontal and vertical field of view. This is not the order in
                // which they were read.
                case 0x4D1: //Get Config Params
                    s.Send(Int32ToByteArray(0));
                    SendString(CalibPath, s);
                    s.Send(sedan_height_bytes);
                    s.Send(default_camera_offset_bytes);
                    s.Send(sedan_width_bytes );
                    s.Send(camera_horizontal_fov);
                    s.Send(camera_vertical_fov);
                    StatusChange(new StatusChangeEventArgs("Sent Calibrations to calPick"));

                    break;
                case 0x4D2:

                    // The folder sits under the roaming application data folder. It is created
                    // hidden the first time it is needed.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Lanbera\\SafeTrak\\FensaRix\\Calib\\";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                        DirectoryInfo info = new System.IO.DirectoryInfo(path);
                        info.Attributes = System.IO.FileAttributes.Hidden;
                    }
                                        
                 s.Send(Int32ToByteArray(0));
                 SendString(path, s);

                 // The socket is made blocking so that GetInt32 waits for calpick's answer instead
                 // of throwing WouldBlock.
                 s.Blocking = true;

                 // A nonzero first integer skips writing to the device and the final reply. Only
                 // the socket mode is restored.
                 if (GetInt32(s) == 0)
                 {
                     // Thirteen integers are read in this fixed order, so calpick must send them
                     // in the same sequence.
                     int vHeight = GetInt32(s);
                     int vCamOffset = GetInt32(s);
                     int vWidth = GetInt32(s);
                     int vBlr = GetInt32(s);
                     int vBlc = GetInt32(s);
                     int vBrr = GetInt32(s);
                     int vBrc = GetInt32(s);
                     int vBtr = GetInt32(s);
                     int vTlr = GetInt32(s);
                     int vTlc = GetInt32(s);
                     int vTrr = GetInt32(s);
                     int vTrc = GetInt32(s);
                    int vTtr = GetInt32(s);


                    Thread.Sleep(1000);

                    
                    // The first three names come from the ini file; the rest are literal keys.
                    CyclopsFlash.SetConfigParameter(ini.CameraOffset, vCamOffset.ToString());
                    CyclopsFlash.SetConfigParameter(ini.VehicleHeight, vHeight.ToString());
                    CyclopsFlash.SetConfigParameter(ini.VehicleWidth, vWidth.ToString());
                    CyclopsFlash.SetConfigParameter("dcblr", vBlr.ToString());
                    CyclopsFlash.SetConfigParameter("dcblc", vBlc.ToString());
                    CyclopsFlash.SetConfigParameter("dcbrr", vBrr.ToString());
                    CyclopsFlash.SetConfigParameter("dcbrc", vBrc.ToString());
                    CyclopsFlash.SetConfigParameter("dcdtbr", vBtr.ToString());
                    CyclopsFlash.SetConfigParameter("dctlr", vTlr.ToString());
                    CyclopsFlash.SetConfigParameter("dctlc", vTlc.ToString());
                    CyclopsFlash.SetConfigParameter("dctrr", vTrr.ToString());
                    CyclopsFlash.SetConfigParameter("dctrc", vTrc.ToString());
                    CyclopsFlash.SetConfigParameter("dcdttr", vTtr.ToString());
                    // Calib.bin file ALREADY saved via calPick
                    // Set New calib.bin file into the eeprom
                    CyclopsFlash.SetCalibDotBin(path + "calib.bin");

                    // The final 0 is sent only after the device has been written and
                    // ResetSafeTrak.Now has returned.
                    ResetSafeTrak.Now();
                    s.Blocking = false;
                    s.Send(Int32ToByteArray(0));
                }
                 s.Blocking = false;
                    break;
                case 0x4D4: // Exit
                    // This is set from the server thread itself, so that thread is not aborted and
                    // runs the cleanup after the loop.
                    KeepRunning = false;
                    break;
            }
        }

        private void Proc_Exited(object sender, EventArgs e)
        {
            MakeVisible(new EventArgs());
        }

        /// <summary>
        /// 0x4D3 gives {0x00, 0x00, 0x04, 0xD3}. A negative value keeps its two's-complement bytes,
        /// so -1 gives four 0xFF bytes.
        /// </summary>
        private byte[] Int32ToByteArray(int i)
        {
            // Convert Int32 to Big Endian byte array
            byte[] ret = new byte[4];
            ret[0] = (byte)((i) >> 24);
            ret[1] = (byte)((i) >> 16);
            ret[2] = (byte)((i) >> 8);
            ret[3] = (byte)((i));
            return ret;
        }


        /// <summary>
        /// Sends a single byte of value 1, a 4-byte big-endian length, then the ASCII bytes. "ab"
        /// goes out as 01 00 00 00 02 61 62, and characters outside ASCII are encoded as '?'.
        /// </summary>
        private void SendString(string outString, Socket s)
        {
            // Send a string preceded by it's length as a Int32
            byte[] msg = Encoding.ASCII.GetBytes(outString);
            s.Send(new byte[] { 1 });
            s.Send(Int32ToByteArray(msg.Length));
            s.Send(msg);

        }
        /// <summary>
        /// The caller must set the socket to blocking first. A closed connection surfaces as a
        /// SocketException from ReceiveAll.
        /// </summary>
        private int GetInt32(Socket s)
        {
            // Get an int32 from the socket
            Byte[] bGet = new byte[4];

            ReceiveAll(s, bGet, 0);

            // The bytes are combined high byte first, matching Int32ToByteArray, so 0x80 in
            // bGet[0] yields a negative result.
            return bGet[3] + (bGet[2] << 8) + (bGet[1] << 16) + (bGet[0] << 24);
        }

        /// <summary>
        /// Fills the buffer from the blocking socket, after the count bytes already in it; a
        /// closed connection throws.
        /// </summary>
        private void ReceiveAll(Socket s, byte[] b, int count)
        {
            while (count < b.Length)
            {
                int got = s.Receive(b, count, b.Length - count, SocketFlags.None);
                // A zero-byte read means the peer closed the connection. Throwing ConnectionReset
                // makes the main loop's SocketException handler end the session.
                if (got == 0) throw new SocketException((int)SocketError.ConnectionReset);
                count += got;
            }
        }

    }
}
