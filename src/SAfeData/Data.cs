using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FensaRix.Classes;
using RP1210;

namespace SAfeData
{
    /// <summary>
    /// The module's identification, option blocks and reset over J1939. One channel is kept open
    /// between EstablishConnection and Disconnect; the getters open it when it is not.
    /// </summary>
    public static class Data
    {
        private const byte gECU = 0xE8;
        private const byte gTester = 0xF9;
        private const byte gPriority = 0x18;

        private const int ciPgnRequest = 0xEA00;
        private const int ciPgnAck = 0xE800;
        private const int ciPgnTpCm = 0xEC00;
        private const int ciPgnTpDt = 0xEB00;
        private const int ciPgnAddressClaimed = 0xEE00;
        private const int ciPgnEcuId = 0xFDC5;
        private const int ciPgnSoftwareId = 0xFEDA;

        private const string csViopFile = "viop.bin";
        private const string csViopCustFile = "viop_cust.bin";

        private static RP1210Channel m_Conn = null;

        /// <summary>
        /// Set by the callers' 15 s timers to end CheckBootComplete.
        /// </summary>
        public static bool m_bResetTimeout = false;

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        #region Edition
        /// <summary>
        /// True when frmMain wrote the OnLane Video edition into config.ini.
        /// </summary>
        public static bool CheckLimitedVersion()
        {
            StringBuilder sbValue = new StringBuilder(64);
            GetPrivateProfileString("CONFIG", "LimitedVersion", "", sbValue, 64, Commands.m_sPath);
            return sbValue.ToString() == "ONLANE_VIDEO_VERSION";
        }
        #endregion

        #region Connection
        /// <summary>
        /// Opens the channel as Commands does; false when it can't be opened.
        /// </summary>
        public static bool EstablishConnection()
        {
            if (m_Conn != null && m_Conn.IsConnected)
                return true;
            try
            {
                RP1210Device tmpDevice = new RP1210Device();
                m_Conn = tmpDevice.CreateChannel((short)Commands.GetDeviceId(), Commands.GetBaudRate(), 1024, 1024, true);
                if (m_Conn.Connect() == RP1210ErrorCode.ERR_SUCCESS
                    && m_Conn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, null) == RP1210ErrorCode.ERR_SUCCESS
                    && m_Conn.SetBlockingTimeout(100) == RP1210ErrorCode.ERR_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {
            }
            Disconnect();
            return false;
        }

        public static void Disconnect()
        {
            if (m_Conn != null)
                m_Conn.Disconnect();
            m_Conn = null;
        }

        /// <summary>
        /// Writes one J1939 frame: PGN (0, pf, 0), priority, source, destination, then b0, b1 and
        /// the first length bytes of data.
        /// </summary>
        public static void SendMessage(byte pf, byte priority, byte source, byte destination, byte b0, byte b1, byte[] data, int length)
        {
            byte[] lFrame = new byte[8 + length];
            lFrame[1] = pf;
            lFrame[3] = priority;
            lFrame[4] = source;
            lFrame[5] = destination;
            lFrame[6] = b0;
            lFrame[7] = b1;
            Array.Copy(data, 0, lFrame, 8, length);
            if (m_Conn == null || m_Conn.Write(lFrame) != RP1210ErrorCode.ERR_SUCCESS)
                throw new Exception("Unable to send message to SafeTrak.");
        }

        /// <summary>
        /// Sends data under a PGN from the tool to the module.
        /// </summary>
        internal static void SendPGN(int pgn, byte[] data)
        {
            byte[] lFrame = new byte[6 + data.Length];
            lFrame[0] = (byte)pgn;
            lFrame[1] = (byte)(pgn >> 8);
            lFrame[2] = (byte)(pgn >> 16);
            lFrame[3] = gPriority;
            lFrame[4] = gTester;
            lFrame[5] = gECU;
            Array.Copy(data, 0, lFrame, 6, data.Length);
            if (m_Conn == null || m_Conn.Write(lFrame) != RP1210ErrorCode.ERR_SUCCESS)
                throw new Exception("Unable to send message to SafeTrak.");
        }

        /// <summary>
        /// Asks the module for a PGN (Request PGN 0xEA00) and returns the data of its answer,
        /// sent under replyPgn.
        /// </summary>
        internal static byte[] Request(int pgn, int replyPgn, int timeout)
        {
            if (!EstablishConnection())
                throw new Exception("Unable to connect to the CAN device.");
            Flush();
            SendPGN(ciPgnRequest, PgnBytes(pgn));
            return ReadPGN(replyPgn, timeout);
        }

        /// <summary>
        /// Reads until the module sends the PGN to the tool or to everyone, reassembling a
        /// transport protocol (RTS/CTS) transfer; a negative acknowledgement of the PGN or the
        /// timeout throws.
        /// </summary>
        internal static byte[] ReadPGN(int pgn, int timeout)
        {
            DateTime lEnd = DateTime.Now.AddMilliseconds(timeout);
            byte[] lBuffer = null;
            int lSize = 0;
            int lPackets = 0;

            while (DateTime.Now < lEnd)
            {
                byte[] lFrame = ReadFrame();
                if (lFrame == null)
                {
                    Thread.Sleep(1);
                    continue;
                }
                int lPgn = lFrame[4] | (lFrame[5] << 8) | (lFrame[6] << 16);
                byte[] lData = new byte[lFrame.Length - 10];
                Array.Copy(lFrame, 10, lData, 0, lData.Length);
                if (lFrame[8] != gECU || (lFrame[9] != gTester && lFrame[9] != 0xFF))
                    continue;
                if (lPgn == pgn)
                    return lData;
                if (lFrame[9] != gTester || lData.Length < 8)
                    continue;
                int lDataPgn = lData[5] | (lData[6] << 8) | (lData[7] << 16);
                if (lPgn == ciPgnTpCm && lData[0] == 0x10 && lDataPgn == pgn)
                {
                    // Request to send: clear to send every packet, starting at 1.
                    lSize = lData[1] | (lData[2] << 8);
                    lPackets = lData[3];
                    lBuffer = new byte[lPackets * 7];
                    SendPGN(ciPgnTpCm, new byte[] { 0x11, (byte)lPackets, 1, 0xFF, 0xFF, lData[5], lData[6], lData[7] });
                }
                else if (lPgn == ciPgnTpDt && lBuffer != null && lData[0] >= 1 && lData[0] <= lPackets)
                {
                    Array.Copy(lData, 1, lBuffer, (lData[0] - 1) * 7, 7);
                    if (lData[0] == lPackets)
                    {
                        byte[] lPgnBytes = PgnBytes(pgn);
                        SendPGN(ciPgnTpCm, new byte[] { 0x13, (byte)lSize, (byte)(lSize >> 8), (byte)lPackets, 0xFF, lPgnBytes[0], lPgnBytes[1], lPgnBytes[2] });
                        Array.Resize(ref lBuffer, lSize);
                        return lBuffer;
                    }
                }
                else if (lPgn == ciPgnAck && lData[0] != 0 && lDataPgn == pgn)
                {
                    throw new Exception("SafeTrak does not support PGN " + pgn.ToString("X4") + ".");
                }
            }
            throw new Exception("No response from SafeTrak.");
        }

        /// <summary>
        /// One received frame, or null when none is waiting.
        /// </summary>
        private static byte[] ReadFrame()
        {
            byte[] lFrame = new byte[64];
            int lRead = (int)m_Conn.Read(ref lFrame, false);
            if (lRead > 127)
                throw new Exception("Unable to read from the CAN device.");
            if (lRead < 10)
                return null;
            Array.Resize(ref lFrame, lRead);
            return lFrame;
        }

        private static void Flush()
        {
            while (ReadFrame() != null)
            {
            }
        }

        private static byte[] PgnBytes(int pgn)
        {
            return new byte[] { (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16) };
        }
        #endregion

        #region Identification
        /// <summary>
        /// Field index of a '*'-separated identification PGN. Software identification starts with
        /// its field count.
        /// </summary>
        private static string GetIdField(int pgn, int index)
        {
            byte[] lData = Request(pgn, pgn, 2000);
            Disconnect();
            int lStart = (pgn == ciPgnSoftwareId) ? 1 : 0;
            string[] lFields = Encoding.ASCII.GetString(lData, lStart, lData.Length - lStart).Split('*');
            if (index >= lFields.Length)
                throw new Exception("SafeTrak sent no such identification field.");
            return lFields[index];
        }

        public static string Get_ECU_Part_Number()
        {
            return GetIdField(ciPgnEcuId, 0);
        }

        public static string Get_DSP_Part_Number()
        {
            return GetIdField(ciPgnSoftwareId, 0);
        }

        public static string Get_VIOP_Part_Number()
        {
            return GetIdField(ciPgnSoftwareId, 1);
        }

        public static string Get_CAL_Part_Number()
        {
            return GetIdField(ciPgnSoftwareId, 2);
        }

        public static string Get_ECU_Serial_Number()
        {
            try
            {
                return GetIdField(ciPgnEcuId, 1);
            }
            catch
            {
                Disconnect();
                throw;
            }
        }
        #endregion

        #region Reset
        /// <summary>
        /// Asks for Address Claimed every half second until the module answers, letting the UI
        /// thread's timers run; ends without an answer when m_bResetTimeout is set.
        /// </summary>
        public static void CheckBootComplete()
        {
            if (!EstablishConnection())
                throw new Exception("Unable to connect to the CAN device.");
            try
            {
                DateTime lNextRequest = DateTime.MinValue;
                while (!m_bResetTimeout)
                {
                    if (DateTime.Now >= lNextRequest)
                    {
                        SendPGN(ciPgnRequest, PgnBytes(ciPgnAddressClaimed));
                        lNextRequest = DateTime.Now.AddMilliseconds(500);
                    }
                    byte[] lFrame = ReadFrame();
                    if (lFrame != null && lFrame[8] == gECU && lFrame[4] == 0x00 && lFrame[5] == 0xEE)
                        return;
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                throw new Exception("SafeTrak did not report that it booted.");
            }
            finally
            {
                Disconnect();
            }
        }
        #endregion

        #region VIOP blocks
        /// <summary>
        /// Reads one of the module's files through Commands (transfer type 4).
        /// </summary>
        private static byte[] ReadModuleFile(string name)
        {
            byte[] lResponse = null;
            Commands.Send(4, name, ref lResponse);
            if (lResponse == null)
                throw new Exception("No response from SafeTrak.");
            return lResponse;
        }

        /// <summary>
        /// Stores a file in the module in the type-0 container CyclopsFlashProc sends.
        /// </summary>
        private static void WriteModuleFile(string name, byte[] contents)
        {
            byte[] lName = Encoding.ASCII.GetBytes(name + "\0");
            int lLength = lName.Length + contents.Length;
            List<byte> lData = new List<byte>();
            lData.Add(6);
            lData.AddRange(new byte[] { (byte)(lLength >> 24), (byte)(lLength >> 16), (byte)(lLength >> 8), (byte)lLength });
            lData.AddRange(lName);
            lData.AddRange(contents);
            ushort lCrc = new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksum(lData.ToArray());
            lData.AddRange(new byte[] { (byte)(lCrc >> 8), (byte)lCrc });
            lData.Insert(0, 1);
            byte[] lResponse = null;
            Commands.SendViaCAN(0, lData.ToArray(), ref lResponse);
            if (lResponse == null)
                throw new Exception("SafeTrak did not accept " + name + ".");
        }

        public static byte[] Get_VIOP_PARAMS()
        {
            byte[] lParams = ReadModuleFile(csViopFile);
            if (lParams.Length != 29)
                throw new Exception("Invalid VIOP parameters from SafeTrak.");
            return lParams;
        }

        public static void Set_VIOP_PARAMS(byte[] pParams)
        {
            WriteModuleFile(csViopFile, pParams);
        }

        /// <summary>
        /// Null when the module has no customer block.
        /// </summary>
        public static byte[] Get_VIOP_CUSTOMER_PARAMS()
        {
            byte[] lParams = ReadModuleFile(csViopCustFile);
            if (lParams.Length == 0)
                return null;
            if (lParams.Length != 16)
                throw new Exception("Invalid customer parameters from SafeTrak.");
            return lParams;
        }

        public static void Set_VIOP_CUST_PARAMS(byte[] pParams)
        {
            WriteModuleFile(csViopCustFile, pParams);
        }
        #endregion
    }
}
