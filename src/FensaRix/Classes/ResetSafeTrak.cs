using SAfeData;
using System.Threading;

namespace FensaRix.Classes
{
    /// <summary>
    /// Sends one reset message over its own connection and then disconnects. If no connection can
    /// be made, nothing is sent and no error is reported.
    /// </summary>
    public static class ResetSafeTrak
    {
        private static byte gPriority = 12;
        private static byte gPduFormat = 0xEF;
        private static byte gECU = 0xE8;
        private static byte gTester = 0xF9;

        /***************************************************************************
         * Resets the SafeTrak device
         ***************************************************************************/
       public static void Now()
        {
            // Resets the SafeTrak device
            if (Data.EstablishConnection())
            {
                byte[] lData = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                // The length argument 6 must match the number of bytes in lData.
                Data.SendMessage(gPduFormat, gPriority, gTester, gECU, 0xB, 0xFF, lData, 6);
                // Blocks the calling thread for one second before the connection is closed.
                Thread.Sleep(1000);
                Data.Disconnect();
            }
        }
    }
}
