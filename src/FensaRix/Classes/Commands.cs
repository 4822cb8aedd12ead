/*
 * Runs a framed request and reply exchange with a module over a J1939 channel opened through an
 * RP1210 adapter, along with file logging and lookups in an INI configuration file. Send turns a
 * string into ASCII and passes it to SendViaCAN. SendCmdViaCAN runs the same exchange but logs to
 * a file and hands the opened channel back to the caller. Both open the channel with GetDeviceId
 * and GetBaudRate, then send a start frame carrying the total length, stream the payload six bytes
 * per frame, send an end frame, and request and reassemble the reply; every write waits on
 * ReadData for an answer. Clearing bDebugExitFlag stops the transfer loops and ReadData, and
 * WriteLog only writes after EnableLog has been called.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using RP1210;
using System.IO;

namespace FensaRix.Classes
{
	public static class Commands
	{
   
        /// <summary>
        /// These header bytes are shared by outgoing frames and ReadData's filter. gPduFormat goes
        /// in byte 1 of each frame, gTester in byte 4 and gECU in byte 5. ReadData accepts only
        /// records whose byte 5 is gPduFormat, byte 8 is gECU and byte 9 is gTester. gPriority is
        /// used only by SendViaCAN, for byte 3.
        /// </summary>
        public static byte     gPriority = 0x18;
        public static byte     gPduFormat = 0xEF;
        public static byte     gECU = 0xE8;
        public static byte     gTester = 0xF9;

        /// <summary>
        /// When this is false, the send loops, the receive loops and ReadData disconnect the
        /// channel and return without touching the caller's response.
        /// </summary>
        public static bool bDebugExitFlag = true;

        public static int m_iDataLength_CAN;
        /// <summary>
        /// Read by GetDeviceId and GetBaudRate. It is fixed when the class is first used, as
        /// config.ini in the working directory of that moment.
        /// </summary>
        public static string m_sPath = Directory.GetCurrentDirectory() + "\\" + "config.ini";

        /// <summary>
        /// Values count up from zero, so MAX_ITEM equals the number of entries before it (4).
        /// </summary>
        public enum CAN_DEVICES
        {
            DEVICE_PUMA = 0,
            DEVICE_CAN,
            DEVICE_FUTURE_1,
            DEVICE_FUTURE_2,
            MAX_ITEM
        }

        /// <summary>
        /// Win32 INI reader. It copies the value of a key in a section into the buffer, at most
        /// nSize characters, or copies the default when the key or the file is absent.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        #region Send/Receive methods
        //-----------------------------------------------------------------------------
        /// <summary>Send command and accumulate response (if any)</summary>
        /// <param name='type'>Type of message to send</param>
        /// <param name="command">Command string to format and send</param>
        /// <param name="response">The accumulated response data</param>
        public static void Send(int type, string command, ref byte[] response)
		{
			// Characters outside ASCII are encoded as '?'. The response is replaced only if the
			// whole exchange in SendViaCAN succeeds.
			SendViaCAN(type, Encoding.ASCII.GetBytes(command), ref response);
		}

		/// <summary>
		/// Sends command as a framed transfer tagged with type and collects the module's reply into
		/// response. Failures are written to the file log instead of throwing; only failing to
		/// create the device or the channel throws. Unlike SendViaCAN, byte 3 of every frame is
		/// fixed at 0x0C and the opened channel is returned through tmpConn. The reply may also
		/// come in several blocks: after each 64000 collected bytes the module may send an end
		/// marker and then a header with the next block's length. On any failure, response keeps
		/// its previous value.
		/// </summary>
		public static void SendCmdViaCAN(int type, byte[] command, ref byte[] response, ref RP1210Channel tmpConn)
		{
			RP1210Device tmpDevice = null;
			RP1210ErrorCode ldRetCode = RP1210ErrorCode.ERR_SUCCESS;
			byte[] tmpData = null;
			byte[] tmpCommand = null;
			byte[] rxData = null;
			byte[] tmpResponse = null;
			int count = 0;
			int length = 0;
			byte lCommandBlockCode;
			byte[] lCodeImage = null;
			int stuffed = 0;
			int lLen = 0;
			int lSeqNum = 0;
			int lTotSeqNum = 0;
			bool packet_lost = false;
			// Reply block size. Once the collected byte count is a nonzero multiple of this, the
			// next frame is read as a block header and not as data.
			int packetWithOffsetEvery = 64000;

			lCommandBlockCode = (byte)type;
			lCodeImage = command;
			length = lCodeImage.Length;

            try
            {
                tmpDevice = new RP1210Device();
            }
            catch
            {
                throw new Exception("Could not setup device");
            }
			// GetDeviceId and GetBaudRate throw when the INI value is empty or not a number. A bad
			// configuration therefore surfaces here as an exception, not as a logged failure.
			tmpConn = tmpDevice.CreateChannel((short)Commands.GetDeviceId(), Commands.GetBaudRate(), 1024, 1024, true);
			if (tmpConn == null) {
                throw new Exception("Could not setup channel");
			}
			ldRetCode = tmpConn.Connect();
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				WriteLog("Unable to connect to J1939 bus");
				return;
			}
			tmpData = null;
			// Lets every frame on the bus reach Read. ReadData then filters by header bytes
			// itself.
			ldRetCode = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, tmpData);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				tmpConn.Disconnect();
				WriteLog("Unable to configure filtering for J1939");
				return;
			}
			//RP1210 timeout to specific time
			tmpData = new byte[2];
			tmpData[0] = 200;
			tmpData[1] = 10;
			// A failure here disconnects and returns, leaving response unchanged.
			ldRetCode = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_BLOCKING_TIMEOUT, tmpData);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				tmpConn.Disconnect();
				WriteLog("Unable to configure blocking timeout for RP1210 device");
				return;
			}

            //---Start the communication by sending START message
			tmpCommand = new byte[14];
			tmpResponse = new byte[64];
			lLen = length;

			tmpCommand[0] = 0;
			tmpCommand[1] = Commands.gPduFormat;
			tmpCommand[2] = 0;
			tmpCommand[3] = 0x0C;  //Command and Data code
			tmpCommand[4] = Commands.gTester;
			tmpCommand[5] = Commands.gECU;
			tmpCommand[6] = 0x31;     //DATA PG
			tmpCommand[7] = lCommandBlockCode;
			// The start frame carries type in byte 7 and the payload length big-endian in bytes 8
			// to 11. A 300-byte command gives 00 00 01 2C.
			tmpCommand[8] = (byte)((lLen & 0xFF000000) >> 24);    //Total Length
			tmpCommand[9] = (byte)((lLen & 0xFF0000) >> 16);
			tmpCommand[10] = (byte)((lLen & 0xFF00) >> 8);
			tmpCommand[11] = (byte)(lLen & 0xFF);
			tmpCommand[12] = 0xFF;
			tmpCommand[13] = 0xFF;

			//remove pending data from the channel
			byte[] tmpByteArray = new byte[0];
			// Four reads discard frames already queued on the channel, so the first ReadData sees
			// the answer to this start frame. Their return codes are ignored.
			for (int i = 0; i < 4; ++i)
			{
				ldRetCode = tmpConn.Read(ref tmpByteArray, false);
			}

			ldRetCode = tmpConn.Write(tmpCommand, false);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				tmpConn.Disconnect();
				WriteLog("Unable to transmit start packet to module");
				return;
			}
			//------------

			tmpResponse = Commands.ReadData(tmpConn);

			if (tmpResponse == null) {
                tmpConn.Disconnect();
				WriteLog("Invalid response from module (start transfer)");
				return;
			}
			// An acknowledgement must have 0x31 in byte 10 and 0xFF in byte 11 of the returned
			// record, and a zero status in byte 12. Anything else disconnects and aborts.
			if (tmpResponse[10] != 0x31 | tmpResponse[11] != 0xFF) {
				tmpConn.Disconnect();
				WriteLog("Invalid response data from module (start transfer)");
				return;
			}
			if (tmpResponse[12] != 00) {
				tmpConn.Disconnect();
				WriteLog("Module rejected start packet");
				return;
			}
			// The payload goes out in bytes 8 to 13 of each frame, six bytes at a time, and each
			// frame waits for its own acknowledgement. A 14-byte payload takes frames of 6, 6 and
			// 2 bytes. The unused tail of the last frame stays 0xFF because the whole frame is
			// refilled on each pass. An empty command sends no data frames.
			lSeqNum = 0;
			lTotSeqNum = 0;
			//---send program data in new image----
			while (stuffed < length) {
				//force exit program when close
				if (Commands.bDebugExitFlag == false) {
					tmpConn.Disconnect();
					return;
				}
				tmpCommand[0] = 0;
				tmpCommand[1] = Commands.gPduFormat;
				tmpCommand[2] = 0;
				tmpCommand[3] = 12; //Command and Data code
				tmpCommand[4] = Commands.gTester;
				tmpCommand[5] = Commands.gECU;
				tmpCommand[6] = 0x32;     //DATA PG
				tmpCommand[7] = (byte)lSeqNum;
				tmpCommand[8] = 0xFF;
				tmpCommand[9] = 0xFF;
				tmpCommand[10] = 0xFF;
				tmpCommand[11] = 0xFF;
				tmpCommand[12] = 0xFF;
				tmpCommand[13] = 0xFF;
				lLen = (length - stuffed);
				if (lLen > 6) {
					lLen = 6;
				}
				if (lLen < 1) {
					break;
				}
                System.Array.Copy(lCodeImage, stuffed, tmpCommand, 8, lLen);
				stuffed += lLen;
				ldRetCode = tmpConn.Write(tmpCommand, false);
				if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
					tmpConn.Disconnect();
					WriteLog("Unable to transmit data packet to module");
					return;
				}
				//read response from server here..
				tmpResponse = Commands.ReadData(tmpConn);

				if (tmpResponse == null) {
                    tmpConn.Disconnect();
					WriteLog("Invalid response from module (transfer data)");
					return;
				}
				if (tmpResponse[10] != 0x31 | tmpResponse[11] != 0xFF) {
					tmpConn.Disconnect();
					WriteLog("Invalid response data from module (transfer data)");
					return;
				}
				if (tmpResponse[12] != 00) {
					tmpConn.Disconnect();
					WriteLog("Module rejected transfer data packet");
					return;
				}
				// Data frames are numbered 0, 1 and so on up to 254, then wrap to 1, so 0 appears
				// only on the first frame. lTotSeqNum counts every frame acknowledged.
				lSeqNum++;
				//2 seq num exceed max seq num, wrap-around
				if (lSeqNum > 254) {
					lSeqNum = 1;
				}
				lTotSeqNum++;
			}
			//terminal code image transfer 
			tmpCommand[0] = 0;
			tmpCommand[1] = Commands.gPduFormat;
			tmpCommand[2] = 0;
			tmpCommand[3] = 12; //Command and Data code
			tmpCommand[4] = Commands.gTester;
			tmpCommand[5] = Commands.gECU;
			tmpCommand[6] = 0x33;     //DATA PG
			// The end frame carries the sequence number the next data frame would have used.
			tmpCommand[7] = (byte)lSeqNum;
			tmpCommand[8] = 0xFF;
			tmpCommand[9] = 0xFF;
			tmpCommand[10] = 0xFF;
			tmpCommand[11] = 0xFF;
			tmpCommand[12] = 0xFF;
			tmpCommand[13] = 0xFF;
			ldRetCode = tmpConn.Write(tmpCommand, false);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
                tmpConn.Disconnect();
				WriteLog("Unable to transmit termination packet to module");
				return;
			}                                             
			tmpResponse = Commands.ReadData(tmpConn);
			if (tmpResponse == null) {
                tmpConn.Disconnect();
				WriteLog("Invalid response from module (end transfer)");
				return;
			}
			if (tmpResponse[10] != 0x31 | tmpResponse[11] != 0xFF) {
				tmpConn.Disconnect();
				WriteLog("Invalid response data from module (end transfer)");
				return;
			}
			if (tmpResponse[12] != 00) {
				tmpConn.Disconnect();
				WriteLog("Module rejected termination packet");
				return;
			}
			//Request the response from module..
			tmpCommand[0] = 0;
			tmpCommand[1] = Commands.gPduFormat;
			tmpCommand[2] = 0;
			tmpCommand[3] = 12; //Command and Data code
			tmpCommand[4] = Commands.gTester;
			tmpCommand[5] = Commands.gECU;
			tmpCommand[6] = 0x34;     //DATA PG
			tmpCommand[7] = 0xFF;
			tmpCommand[8] = 0xFF;
			tmpCommand[9] = 0xFF;
			tmpCommand[10] = 0xFF;
			tmpCommand[11] = 0xFF;
			tmpCommand[12] = 0xFF;
			tmpCommand[13] = 0xFF;      
            
            ldRetCode = tmpConn.Write(tmpCommand, false);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
                tmpConn.Disconnect();
				WriteLog("Unable to request response from module");
				return;
			}
			tmpResponse = Commands.ReadData(tmpConn);
			//ensure there's a response to proceed
			if (tmpResponse == null) {
                tmpConn.Disconnect();
				WriteLog("Invalid response from module (get response)");
				return;
			}
			if (tmpResponse[10] != 0x31) {
                tmpConn.Disconnect();
				WriteLog("Invalid response data from module (get response)");
				return;
			}
			// A nonzero byte 11 means the module has no reply data. The call ends with response
			// unchanged.
			if (tmpResponse[11] != 0) {
				tmpConn.Disconnect();
				WriteLog("No response data sent from module");
				return;
			}
            //count tells length of response from module
			count = tmpResponse[12] << 24;
			count += tmpResponse[13] << 16;
			count += tmpResponse[14] << 8;
			count += tmpResponse[15];
            if (count < 0)
            {
                WriteLog("Invalid response length from ST4 Device");
                tmpConn.Disconnect();
                return;
            }
            WriteLog("Response Length from ST4 Device: " + count.ToString());
			// Sized for the first block only. It is regrown whenever a block header arrives.
			tmpData = new byte[count];

			stuffed = 0;
            lSeqNum = 1;

            // Set for the single pass that consumed a block header, so that frame's bytes are not
            // copied as data. The next pass clears it.
            bool lBlockHeader = false;

            while (true)
            {
                //force exit program when close
                if (Commands.bDebugExitFlag == false)
                {
                    tmpConn.Disconnect();
                    return;
                }

                rxData = Commands.ReadData(tmpConn);
                if (rxData == null)
                {
                    WriteLog("No data received");
                    tmpConn.Disconnect();
                    return;
                }
                if (rxData[10] != 0x31)
                {
                    WriteLog("CAN Data - First byte is non 0x31");
                    tmpConn.Disconnect();
                    return;
                }
                if (rxData[11] == 0xFF)
                {
                    //last packet
                    // A reply of no bytes ends here too; only a full block is followed by another.
                    if (stuffed != 0 && (stuffed % packetWithOffsetEvery) == 0)
                    {
                        lLen = 0;
                        lSeqNum = 0;
                        continue;
                    }
                    WriteLog("Last message received");
                    break;
                }
                //packet missed here..#10
                if (rxData[11] != lSeqNum)
                {
                    // A gap in sequence numbers only sets the flag, and collection goes on. The
                    // flag fails the call after the final end marker. The expected number is reset
                    // from each received frame and follows the sender's wrap from 254 to 1.
                    packet_lost = true;
                }
                lSeqNum = rxData[11] + 1;   //check next packet expecting
                if (lSeqNum > 254)
                {
                    lSeqNum = 1;
                }
                if (!lBlockHeader)
                {
                    // At a block boundary this frame is a header. Bytes 12 to 15 give the next
                    // block's length, and tmpData is regrown to hold the bytes so far plus that
                    // length, with the collected prefix copied across. For example, after 64000
                    // bytes, a header of 00 00 27 10 makes count 74000. A negative length, or one
                    // that would push the total past int.MaxValue, aborts the call.
                    if ((stuffed != 0) && ((stuffed % packetWithOffsetEvery) == 0))
                    {
                        byte[] bclTemp = new byte[stuffed];
                        System.Array.Copy(tmpData, 0, bclTemp, 0, stuffed);
                        //length of next program message to receive
                        count = rxData[12] << 24;
                        count += rxData[13] << 16;
                        count += rxData[14] << 8;
                        count += rxData[15];
                        if (count < 0 || count > int.MaxValue - stuffed)
                        {
                            WriteLog("Invalid block length received");
                            tmpConn.Disconnect();
                            return;
                        }
                        count = stuffed + count;
                        tmpData = new byte[count];
                        System.Array.Copy(bclTemp, 0, tmpData, 0, stuffed);
                        lBlockHeader = true;
                    }
                }
                else
                {
                    lBlockHeader = false;
                }

                if (!lBlockHeader)
                {
                    // Each data frame adds up to six bytes, taken from bytes 12 to 17 of the
                    // record. The last frame adds only what is left of count: with count 20,
                    // frames add 6, 6, 6, then 2. Once stuffed reaches count, further frames add
                    // nothing.
                    if ((stuffed + 6) >= count)
                    {
                        lLen = (count - stuffed);
                    }
                    else
                        lLen = 6;

                    if (lLen != 0)
                    {
                        System.Array.Copy(rxData, 12, tmpData, stuffed, lLen);
                    }
                    stuffed += lLen;
            }
            }
            //we did not receive all the messages
			if (packet_lost) {
				tmpConn.Disconnect();			
				WriteLog("One or more response packets were lost");
				return;
			}
            //close RP1210 channel
            tmpConn.Disconnect();

            WriteLog("Recevied data length from ST4 Device: " + stuffed.ToString());

            // A reply of several blocks is copied out at its collected length without comparing
            // against count. A single-block reply must match count exactly, or response is left
            // unchanged.
            if (stuffed > packetWithOffsetEvery)
            {
                response = new byte[stuffed];
                System.Array.Copy(tmpData, 0, response, 0, stuffed);
            }
            else
            {
                if (count != stuffed)
                {
                    WriteLog("Response length is not equal to Recevied data length");
                    return;
                }
                response = tmpData;
            }
        }

		/// <summary>
		/// Runs the same start, data, end and request-reply exchange as SendCmdViaCAN, with some
		/// differences. It reports progress and errors on the console, puts gPriority in byte 3 of
		/// each frame and keeps the channel local. It expects the reply as one block: every frame
		/// before the 0xFF end marker is treated as data. response is replaced only when every step
		/// succeeds and the collected length equals the announced length.
		/// </summary>
		public static void SendViaCAN(int type, byte[] command, ref byte[] response)
		{
			RP1210Device tmpDevice = null;
			RP1210Channel tmpConn = null;
			byte[] tmpData = null;
			byte[] tmpCommand = null;
			byte[] tmpResponse = null;
			RP1210ErrorCode ldRetCode = RP1210ErrorCode.ERR_SUCCESS;
			int count = 0;
			int length = 0;
			byte lCommandBlockCode;
			byte[] lCodeImage = null;
			int stuffed = 0;
			int lLen = 0;
			int lSeqNum = 0;
			int lTotSeqNum = 0;
			bool packet_lost = false;

			System.Console.WriteLine("CyclopsFlash - Cyclops code image transfer utility.");
			System.Console.WriteLine("Copyright February, 2009, Dradevel Inc.");
			System.Console.WriteLine("Springfield, XX  USA.");
			lCommandBlockCode = (byte)type;
			lCodeImage = command;
			length = lCodeImage.Length;
			System.Console.WriteLine("Opening Puma.");
			try
            {
                tmpDevice = new RP1210Device();
            }
            catch
            {
                throw new Exception("Could not setup device");
            }
			tmpConn = tmpDevice.CreateChannel((short)GetDeviceId(), GetBaudRate(), 1024, 1024, true);
            if (tmpConn == null)
            {
                throw new Exception("Could not setup channel");
            }
			ldRetCode = tmpConn.Connect();
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				System.Console.WriteLine("ERROR: Unable to connect to J1939 bus.");
				return;
			}
			tmpData = null;
			ldRetCode = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, tmpData);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				System.Console.WriteLine("ERROR: Unable to configure filtering for J1939.");
				tmpConn.Disconnect();
				return;
			}
			tmpData = new byte[2];
			tmpData[0] = 200;
			tmpData[1] = 10;
			ldRetCode = tmpConn.Command(RP1210CommandCodes.RP1210_CMD_SET_BLOCKING_TIMEOUT, tmpData);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				System.Console.WriteLine("ERROR: Unable to configure blicking timeout for RP1210 device.");
				tmpConn.Disconnect();
				return;
			}
			tmpCommand = new byte[14];
			tmpResponse = new byte[64];
			System.Console.WriteLine("Transferring file.");
			lLen = length;
			tmpCommand[0] = 0;
			tmpCommand[1] = Commands.gPduFormat;
			tmpCommand[2] = 0;
            tmpCommand[3] = Commands.gPriority;
			tmpCommand[4] = Commands.gTester;
			tmpCommand[5] = Commands.gECU;
			tmpCommand[6] = 0x31;     //DATA PG
			tmpCommand[7] = lCommandBlockCode;
			tmpCommand[8] = (byte)((lLen & 0xFF000000) >> 24);    //Total Length
			tmpCommand[9] = (byte)((lLen & 0xFF0000) >> 16);
			tmpCommand[10] = (byte)((lLen & 0xFF00) >> 8);
			tmpCommand[11] = (byte)(lLen & 0xFF);
			tmpCommand[12] = 0xFF;
			tmpCommand[13] = 0xFF;
			// Four reads discard queued frames before the start frame goes out. Their return codes
			// are ignored.
			byte[] tmpByteArray = new byte[0];
			for (int i = 0; i < 4; ++i) {
				ldRetCode = tmpConn.Read(ref tmpByteArray, false);
			}
			ldRetCode = tmpConn.Write(tmpCommand, false);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				System.Console.WriteLine("ERROR: Unable to transmit start packet to module.");
				tmpConn.Disconnect();
				return;
			}
			tmpResponse = Commands.ReadData(tmpConn);
			if (tmpResponse == null) {
				System.Console.WriteLine("ERROR: Invalid response from module (request image).");
				tmpConn.Disconnect();
				return;
			}
			if (tmpResponse[10] != 0x31 | tmpResponse[11] != 0xFF) {
				System.Console.WriteLine("ERROR: Invalid response data from module (start transfer).");
				tmpConn.Disconnect();
				return;
			}
			if (tmpResponse[12] != 00) {
				System.Console.WriteLine("ERROR: Module rejected start packet.");
				tmpConn.Disconnect();
				return;
			}
			lSeqNum = 0;
			lTotSeqNum = 0;
			while (stuffed < length) {
				//force exit program when close
				if (Commands.bDebugExitFlag == false) {
					tmpConn.Disconnect();
					return;
				}
				tmpCommand[0] = 0;
				tmpCommand[1] = Commands.gPduFormat;
				tmpCommand[2] = 0;
                tmpCommand[3] = Commands.gPriority;
				tmpCommand[4] = Commands.gTester;
				tmpCommand[5] = Commands.gECU;
				tmpCommand[6] = 0x32;     //DATA PG
				tmpCommand[7] = (byte)lSeqNum;
				tmpCommand[8] = 0xFF;
				tmpCommand[9] = 0xFF;
				tmpCommand[10] = 0xFF;
				tmpCommand[11] = 0xFF;
				tmpCommand[12] = 0xFF;
				tmpCommand[13] = 0xFF;
				lLen = (length - stuffed);
				if (lLen > 6) {
					lLen = 6;
				}
				if (lLen < 1) {
					break;
				}
        System.Array.Copy(lCodeImage, stuffed, tmpCommand, 8, lLen);
				stuffed += lLen;
				ldRetCode = tmpConn.Write(tmpCommand, false);
				if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
					System.Console.WriteLine("");
					// lTotSeqNum counts frames already acknowledged, so the number shown is the
					// zero-based index of the failing frame.
					System.Console.WriteLine("ERROR: Unable to transmit code image data (packet #" + lTotSeqNum + ").");
					tmpConn.Disconnect();
					return;
				}
				tmpResponse = Commands.ReadData(tmpConn);
				if (tmpResponse == null) {
					System.Console.WriteLine("");
					System.Console.WriteLine("ERROR: Invalid response from module (transfer data).");
					tmpConn.Disconnect();
					return;
				}
				if (tmpResponse[10] != 0x31 | tmpResponse[11] != 0xFF) {
					System.Console.WriteLine("");
					System.Console.WriteLine("ERROR: Invalid response data from module (transfer data).");
					tmpConn.Disconnect();
					return;
				}
				if (tmpResponse[12] != 00) {
					System.Console.WriteLine("");
					System.Console.WriteLine("ERROR: Module rejected transfer data packet.");
					tmpConn.Disconnect();
					return;
				}
				lSeqNum++;
				//2 seq num exceed max seq num, wrap-around
				if (lSeqNum > 254) {
					lSeqNum = 1;
				}
				lTotSeqNum++;
			}
			tmpCommand[0] = 0;
			tmpCommand[1] = Commands.gPduFormat;
			tmpCommand[2] = 0;
            tmpCommand[3] = Commands.gPriority;
			tmpCommand[4] = Commands.gTester;
			tmpCommand[5] = Commands.gECU;
			tmpCommand[6] = 0x33;     //DATA PG
			tmpCommand[7] = (byte)lSeqNum;
			tmpCommand[8] = 0xFF;
			tmpCommand[9] = 0xFF;
			tmpCommand[10] = 0xFF;
			tmpCommand[11] = 0xFF;
			tmpCommand[12] = 0xFF;
			tmpCommand[13] = 0xFF;
			ldRetCode = tmpConn.Write(tmpCommand, false);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				System.Console.WriteLine("");
				System.Console.WriteLine("ERROR: Unable to transmit code transfer termination packet.");
				tmpConn.Disconnect();
				return;
			}
			tmpResponse = Commands.ReadData(tmpConn);
			if (tmpResponse == null) {
				System.Console.WriteLine("");
				System.Console.WriteLine("ERROR: Invalid response from module (transfer data).");
				tmpConn.Disconnect();
				return;
			}
			if (tmpResponse[10] != 0x31 | tmpResponse[11] != 0xFF) {
				System.Console.WriteLine("");
				System.Console.WriteLine("ERROR: Invalid response data from module (transfer data).");
				tmpConn.Disconnect();
				return;
			}
			if (tmpResponse[12] != 00) {
				System.Console.WriteLine("");
				System.Console.WriteLine("ERROR: Module rejected transfer data packet.");
				tmpConn.Disconnect();
				return;
			}
			System.Console.WriteLine("\rTransferring data...DONE");
			System.Console.WriteLine("Requesting response.");
			tmpCommand[0] = 0;
			tmpCommand[1] = Commands.gPduFormat;
			tmpCommand[2] = 0;
            tmpCommand[3] = Commands.gPriority;
			tmpCommand[4] = Commands.gTester;
			tmpCommand[5] = Commands.gECU;
			tmpCommand[6] = 0x34;     //DATA PG
			tmpCommand[7] = 0xFF;
			tmpCommand[8] = 0xFF;
			tmpCommand[9] = 0xFF;
			tmpCommand[10] = 0xFF;
			tmpCommand[11] = 0xFF;
			tmpCommand[12] = 0xFF;
			tmpCommand[13] = 0xFF;
			ldRetCode = tmpConn.Write(tmpCommand, false);
			if (ldRetCode != RP1210ErrorCode.ERR_SUCCESS) {
				System.Console.WriteLine("ERROR: Unable to request response from module.");
				tmpConn.Disconnect();
				return;
			}
			tmpResponse = Commands.ReadData(tmpConn);
			if (tmpResponse == null) {
				System.Console.WriteLine("ERROR: Invalid response from module (get response).");
				tmpConn.Disconnect();
				return;
			}
			if (tmpResponse[10] != 0x31) {
				System.Console.WriteLine("ERROR: Invalid response data from module (get response).");
				tmpConn.Disconnect();
				return;
			}
			// Here the transfer itself succeeded and only reply data is absent, so this is
			// reported as a notice and response stays unchanged.
			if (tmpResponse[11] != 0) {
				System.Console.WriteLine("ATTN: Transfer Complete - no response data send from module.");
				tmpConn.Disconnect();
				return;
			}
			count = tmpResponse[12] << 24;
			count += tmpResponse[13] << 16;
			count += tmpResponse[14] << 8;
			count += tmpResponse[15];
			if (count < 0) {
				System.Console.WriteLine("ERROR: Invalid response length from module (get response).");
				tmpConn.Disconnect();
				return;
			}
			tmpData = new byte[count];
			stuffed = 0;
			lSeqNum = 1;
			// There is no block-header handling in this loop. Frames past count add nothing, and
			// the first end marker always finishes the reply.
			while (true) {
				//force exit program when close
				if (Commands.bDebugExitFlag == false) {
					tmpConn.Disconnect();
					return;
				}
				tmpResponse = Commands.ReadData(tmpConn);
				if (tmpResponse == null) {
					System.Console.WriteLine("ERROR: Invalid response from module (get response).");
					tmpConn.Disconnect();
					return;
				}
				if (tmpResponse[10] != 0x31) {
					System.Console.WriteLine("ERROR: Invalid response data from module (get response).");
					tmpConn.Disconnect();
					return;
				}
				if (tmpResponse[11] == 0xFF) {
					break;
				}
				//packet missed here..#10
				if (tmpResponse[11] != lSeqNum) {
					packet_lost = true;
				}
				lTotSeqNum++;
				lSeqNum = tmpResponse[11] + 1;   //check next packet expecting
				if (lSeqNum > 254) {
					lSeqNum = 1;
				}
				if (stuffed + 6 >= count) {
					lLen = (count - stuffed);
				} else {
					lLen = 6;
				}
        if (lLen != 0) {
          System.Array.Copy(tmpResponse, 12, tmpData, stuffed, lLen);
				}
				stuffed += lLen;
			}
            System.Console.WriteLine("\rRetrieving data...DONE");
            //we did not receive all the messages
			if (packet_lost) {
                System.Console.WriteLine("WARNING: One or more response packets were lost during transfer.");
				tmpConn.Disconnect();
				return;
			}
			tmpConn.Disconnect();
			// A short reply, such as an end marker after 18 of 20 bytes, fails here and response
			// keeps its old value.
			if (stuffed != count) {
				System.Console.WriteLine("ERROR: Response size mismatch.");
				return;
			}
			response = tmpData;
		}

		/// <summary>
		/// Reads records from the channel until one matches the module's reply header, then returns
		/// that 24-byte buffer. Records are skipped when byte 4 is nonzero, byte 5 is not
		/// gPduFormat, byte 6 is nonzero, byte 8 is not gECU or byte 9 is not gTester. A return
		/// code above 127 is treated as an error and ends the wait with null. A cleared
		/// bDebugExitFlag also returns null, after disconnecting the channel.
		/// </summary>
		public static byte[] ReadData(RP1210Channel pConn)
		{
            byte[] rxData = new byte[24];
			RP1210ErrorCode ldRetCode = RP1210ErrorCode.ERR_SUCCESS;

			do {
				//force exit program when close
				if (Commands.bDebugExitFlag == false) {
					pConn.Disconnect();
					pConn = null;
					return null;
				}
				ldRetCode = pConn.Read(ref rxData, false);
				if ((int)ldRetCode > 127) {
					return null;
				}
				if (rxData[4] == 0)
				{
					if (rxData[5] != gPduFormat)
					{
						continue;
					}
					if (rxData[6] != 0)
					{
						continue;
					}
					if (rxData[8] != gECU)
					{
						continue;
					}
					if (rxData[9] != gTester)
					{
						continue;
					}
					break;
				}
			} while (true);
			return rxData;
		}

        #endregion Send/Receive methods

        #region Log APIs
		/// <summary>
		/// Empty until UpdateLogpath runs. Until then, the log file is created relative to the
		/// working directory.
		/// </summary>
		private static string m_sLogPath = "";
        private static bool m_bLogEnabled = false;

        public static void UpdateLogpath()
        {
            // The log directory is Fensarix_Log at the root of the drive named by windir; for
            // example, C:\Windows gives C:\Fensarix_Log\. If windir is unset, GetPathRoot returns
            // null and the directory becomes relative to the working directory.
            string ldWindowDir = System.Environment.GetEnvironmentVariable("windir");
            string ldLogRootDir = System.IO.Path.GetPathRoot(ldWindowDir);

            //Log destination - Fensarix_Log on the Windows drive root
            string ldLogDir = ldLogRootDir + "Fensarix_Log";

            if (!System.IO.Directory.Exists(ldLogDir))
            {
                System.IO.Directory.CreateDirectory(ldLogDir);
            }
            m_sLogPath = ldLogDir + "\\";
        }

        /// <summary>
        /// Appends one line per call, opening and closing the file each time. The stamp is
        /// day/month/year hour:minute:second:millisecond with no zero padding, followed by "=&gt;"
        /// and the message.
        /// </summary>
        public static void WriteLog(string sLogInfo)
        {
            if (Commands.IsLogEnabled())
            {
                //don't log any data until ENABLE LOG is invoked
                string sFileName = m_sLogPath + "Debug_Tab_Log.txt";

                System.IO.StreamWriter sw = new System.IO.StreamWriter(sFileName, true);

                 DateTime now = DateTime.Now;

                                            string time = "{0}/{1}/{2} {3}:{4}:{5}:{6} =>";

                                                string timestamp = String.Format(time, now.Day, now.Month, now.Year, now.Hour, now.Minute, now.Second, now.Millisecond);

                                                    sw.WriteLine(timestamp + sLogInfo);
                sw.Close();
            }
        }
        #endregion Log APIs

        #region Get Init config

        /// <summary>
        /// Reads CAN_DeviceId from the CONFIG section of config.ini, with "0" as the default when
        /// the key or the file is missing. Only an empty value throws here; a non-numeric value
        /// throws from Convert.ToInt32.
        /// </summary>
        public static int GetDeviceId()
            {

                string Section; // section (header) name with out [ ]. 
                string Key; // key name

                Section = "CONFIG";
                Key = "CAN_DeviceId";

                System.Text.StringBuilder returnString = new System.Text.StringBuilder();
                GetPrivateProfileString(Section, Key, "0", returnString, 32, m_sPath);

                if (returnString.ToString() != "")
                    return Convert.ToInt32(returnString.ToString(), 10);
                else
                    throw new Exception("Invalid Device Id from configuration file");            
            }

        /// <summary>
        /// Reads CAN_BaudRate from the same section and builds the J1939 protocol string used by
        /// CreateChannel. A value of 250 becomes J1939:Baud=250, and a missing key yields
        /// J1939:Baud=0.
        /// </summary>
        public static string GetBaudRate()
        {
            string Section; // section (header) name with out [ ]. 
            string Key; // key name

            Section = "CONFIG";
            Key = "CAN_BaudRate";

            System.Text.StringBuilder returnString = new System.Text.StringBuilder();
            GetPrivateProfileString(Section, Key, "0", returnString, 32, m_sPath);

            if (returnString.ToString() != "")
                return "J1939:Baud=" + returnString.ToString();
            else
                throw new Exception("Invalid Baud Rate from configuration file");
        }

        #endregion Get Init config

        #region Perform Enable Logs

        /// <summary>
        /// Once set, logging stays on; nothing in this class turns it off.
        /// </summary>
        public static void EnableLog()
        {
            m_bLogEnabled = true;
        }

        public static bool IsLogEnabled()
        {
            return m_bLogEnabled;
        }

        #endregion Perform Enable Logs
	}
}
