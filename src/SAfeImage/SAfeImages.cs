using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using FensaRix.Classes;
using RP1210;

namespace SAfeImage
{
    /// <summary>
    /// Camera snapshots from the module through the module transfer protocol of Commands: the
    /// transfer type is the snapshot type (2 plain, 3 with overlay), the payload the quality and
    /// the throttle. Progress is kept in CurrentBytes / TotalBytes for other threads.
    /// </summary>
    public static class SAfeImages
    {
        public static int CurrentBytes = 0;
        public static int TotalBytes = 0;

        /// <summary>
        /// The snapshot's bytes (raw 752x480 greyscale or JPEG, as the module sends them), or
        /// null when the transfer fails or cancel turns true.
        /// </summary>
        public static byte[] Type2Or3_CAN(int type, int quality, int throttle, ref bool cancel)
        {
            RP1210Channel lConn = null;
            CurrentBytes = 0;
            TotalBytes = 0;
            try
            {
                lConn = new RP1210Device().CreateChannel((short)Commands.GetDeviceId(), Commands.GetBaudRate(), 1024, 1024, true);
                if (lConn.Connect() != RP1210ErrorCode.ERR_SUCCESS
                    || lConn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, null) != RP1210ErrorCode.ERR_SUCCESS)
                    return null;
                // start, one data frame (quality, throttle), end, then the request for the image
                if (!Exchange(lConn, new byte[] { 0x31, (byte)type, 0, 0, 0, 2, 0xFF, 0xFF }, ref cancel)
                    || !Exchange(lConn, new byte[] { 0x32, 0, (byte)quality, (byte)throttle, 0xFF, 0xFF, 0xFF, 0xFF }, ref cancel)
                    || !Exchange(lConn, new byte[] { 0x33, 1, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, ref cancel))
                    return null;
                byte[] lReply = Send(lConn, new byte[] { 0x34, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, ref cancel);
                if (lReply == null || lReply[11] != 0)
                    return null;
                int lCount = (lReply[12] << 24) | (lReply[13] << 16) | (lReply[14] << 8) | lReply[15];
                byte[] lImage = new byte[lCount];
                TotalBytes = lCount;
                int lSeq = 1;
                while (true)
                {
                    byte[] lFrame = Receive(lConn, ref cancel);
                    if (lFrame == null)
                        return null;
                    if (lFrame[11] == 0xFF)
                        break;
                    if (lFrame[11] != lSeq)
                        return null;
                    lSeq = (lSeq >= 254) ? 1 : lSeq + 1;
                    int lLen = Math.Min(6, lCount - CurrentBytes);
                    Array.Copy(lFrame, 12, lImage, CurrentBytes, lLen);
                    CurrentBytes += lLen;
                }
                return (CurrentBytes == lCount) ? lImage : null;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (lConn != null)
                    lConn.Disconnect();
            }
        }

        /// <summary>
        /// A JPEG snapshot; a raw greyscale answer is encoded to JPEG here.
        /// </summary>
        public static byte[] GetImageJPEGBytes(int quality)
        {
            bool lCancel = false;
            byte[] lImage = Type2Or3_CAN(2, quality, 100, ref lCancel);
            if (lImage == null || (lImage.Length > 1 && lImage[0] == 0xFF && lImage[1] == 0xD8))
                return lImage;
            Bitmap lBmp = new Bitmap(752, 480, PixelFormat.Format24bppRgb);
            BitmapData lData = lBmp.LockBits(new Rectangle(0, 0, 752, 480), ImageLockMode.WriteOnly, lBmp.PixelFormat);
            byte[] lPixels = new byte[lData.Stride * 480];
            for (int y = 0; y < 480; y++)
                for (int x = 0; x < 752 && y * 752 + x < lImage.Length; x++)
                {
                    byte lGrey = lImage[y * 752 + x];
                    lPixels[y * lData.Stride + x * 3] = lGrey;
                    lPixels[y * lData.Stride + x * 3 + 1] = lGrey;
                    lPixels[y * lData.Stride + x * 3 + 2] = lGrey;
                }
            Marshal.Copy(lPixels, 0, lData.Scan0, lPixels.Length);
            lBmp.UnlockBits(lData);
            MemoryStream lJpeg = new MemoryStream();
            lBmp.Save(lJpeg, ImageFormat.Jpeg);
            return lJpeg.ToArray();
        }

        /// <summary>
        /// Sends one frame and expects the module's acknowledgement 31 FF 00.
        /// </summary>
        private static bool Exchange(RP1210Channel pConn, byte[] pData, ref bool cancel)
        {
            byte[] lReply = Send(pConn, pData, ref cancel);
            return lReply != null && lReply[11] == 0xFF && lReply[12] == 0;
        }

        private static byte[] Send(RP1210Channel pConn, byte[] pData, ref bool cancel)
        {
            byte[] lFrame = new byte[14];
            lFrame[1] = Commands.gPduFormat;
            lFrame[3] = Commands.gPriority;
            lFrame[4] = Commands.gTester;
            lFrame[5] = Commands.gECU;
            Array.Copy(pData, 0, lFrame, 6, 8);
            if (pConn.Write(lFrame, false) != RP1210ErrorCode.ERR_SUCCESS)
                return null;
            return Receive(pConn, ref cancel);
        }

        /// <summary>
        /// The module's next transfer frame (31 ..) to the tool, as Commands.ReadData picks it,
        /// or null on a read error, after 2 s without one, or when cancel turns true.
        /// </summary>
        private static byte[] Receive(RP1210Channel pConn, ref bool cancel)
        {
            DateTime lEnd = DateTime.Now.AddSeconds(2);
            while (!cancel && DateTime.Now < lEnd)
            {
                byte[] lFrame = new byte[24];
                int lRead = (int)pConn.Read(ref lFrame, false);
                if (lRead > 127)
                    return null;
                if (lRead == 0)
                {
                    System.Threading.Thread.Sleep(1);
                    continue;
                }
                if (lFrame[4] == 0 && lFrame[5] == Commands.gPduFormat && lFrame[6] == 0
                    && lFrame[8] == Commands.gECU && lFrame[9] == Commands.gTester && lFrame[10] == 0x31)
                    return lFrame;
            }
            return null;
        }
    }
}
