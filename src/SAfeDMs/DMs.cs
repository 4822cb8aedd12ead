using System;
using System.Collections.Generic;
using SAfeData;

namespace SAfeDMs
{
    /// <summary>
    /// J1939-73 diagnostic messages to the module: faults (DM1, DM2), clearing them (DM11, DM3)
    /// and tests (DM7 answered by DM8), over the channel SAfeData.Data opens.
    /// </summary>
    public static class DMs
    {
        private const int ciPgnDM1 = 0xFECA;
        private const int ciPgnDM2 = 0xFECB;
        private const int ciPgnDM3 = 0xFECC;
        private const int ciPgnDM11 = 0xFED3;
        private const int ciPgnDM7 = 0xE300;
        private const int ciPgnDM8 = 0xFED0;
        private const int ciPgnAck = 0xE800;
        private const int ciTimeout = 3000;

        public static string[] GetDM1()
        {
            return ReadFaults(ciPgnDM1, "No active faults.");
        }

        public static string[] GetDM2()
        {
            return ReadFaults(ciPgnDM2, "No previously active faults.");
        }

        public static void SetDM11()
        {
            ClearFaults(ciPgnDM11);
        }

        public static void SetDM3()
        {
            ClearFaults(ciPgnDM3);
        }

        /// <summary>
        /// Runs a test with DM7 and returns the module's DM8 result as one line.
        /// </summary>
        public static string GetDM7(ushort testId)
        {
            try
            {
                if (!Data.EstablishConnection())
                    throw new Exception("Unable to connect to the CAN device.");
                Data.SendPGN(ciPgnDM7, new byte[] { (byte)testId, 0xFF, 0xFF, 0xFF, 0x1F, 0xFF, 0xFF, 0xFF });
                byte[] lResult = Data.ReadPGN(ciPgnDM8, ciTimeout);
                if (lResult.Length < 10 || lResult[0] != (byte)testId)
                    throw new Exception("Invalid DM8 result for test " + testId.ToString() + ".");
                int lValue = lResult[4] | (lResult[5] << 8);
                int lMax = lResult[6] | (lResult[7] << 8);
                int lMin = lResult[8] | (lResult[9] << 8);
                string lVerdict = (lValue >= lMin && lValue <= lMax) ? "Passed" : "Failed";
                return string.Format("Test {0}: {1} - SPN {2} FMI {3} Value {4} (Min {5}, Max {6})",
                    testId, lVerdict, Spn(lResult, 1), lResult[3] & 0x1F, lValue, lMin, lMax);
            }
            finally
            {
                Data.Disconnect();
            }
        }

        /// <summary>
        /// One line per DTC of a DM1/DM2 answer: two lamp bytes, then four bytes a DTC.
        /// </summary>
        private static string[] ReadFaults(int pgn, string noneText)
        {
            List<string> lLines = new List<string>();
            try
            {
                byte[] lData = Data.Request(pgn, pgn, ciTimeout);
                for (int i = 2; i + 3 < lData.Length; i += 4)
                {
                    int lSpn = Spn(lData, i);
                    if (lSpn == 0 || (lSpn == 0x7FFFF && lData[i + 2] == 0xFF))
                        continue;
                    lLines.Add(string.Format("SPN {0}  FMI {1}  Count {2}", lSpn, lData[i + 2] & 0x1F, lData[i + 3] & 0x7F));
                }
            }
            finally
            {
                Data.Disconnect();
            }
            if (lLines.Count == 0)
                lLines.Add(noneText);
            return lLines.ToArray();
        }

        /// <summary>
        /// Requests DM11 or DM3; the module acknowledges the clear.
        /// </summary>
        private static void ClearFaults(int pgn)
        {
            try
            {
                byte[] lAck = Data.Request(pgn, ciPgnAck, ciTimeout);
                if (lAck[0] != 0)
                    throw new Exception("SafeTrak refused to clear the faults.");
            }
            finally
            {
                Data.Disconnect();
            }
        }

        /// <summary>
        /// The 19-bit SPN of a DTC starting at offset.
        /// </summary>
        private static int Spn(byte[] data, int offset)
        {
            return data[offset] | (data[offset + 1] << 8) | ((data[offset + 2] & 0xE0) << 11);
        }
    }
}
