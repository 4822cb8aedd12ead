using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace RP1210
{
    /// <summary>
    /// Represents an RP1210 Channel.
    /// </summary>
    public class RP1210Channel
    {
        /* RP1210 Channel Definitions */
        private short prvDeviceID;
        /// <summary>
        /// Zero unless set by a constructor or property. Passed to ClientConnect as stored.
        /// </summary>
        private int prvRxBufferSize;
        private int prvTxBufferSize;
        private short prvAppPacketizingIncomingMessages;
        /* Other Definitions */
        private bool prvIsConnected;

        /* Internal Data */
        RP1210Device prvDev;
        private string prvProtocolString = "";
        private int prvID;

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            System.Text.StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        /// <summary>
        /// Resolved once per instance from the working directory at construction time, not from the
        /// executable's folder.
        /// </summary>
        public string m_sPath = Directory.GetCurrentDirectory() + "\\config.ini";
        public string m_sExistingModuleName = "";
        
        /// <summary>
        /// Constructor with device ID and Protocol String.
        /// </summary>
        /// <param name="pDeviceID">
        /// Device ID representing the hardware device.
        /// </param>
        /// <param name="pProtocolString">
        /// Protocol string specifies the J1939 parameters to connect with.
        /// </param>
        public RP1210Channel(RP1210Device pDev, short pDeviceID, string pProtocolString)
        {
            // With this constructor the buffer sizes and the packetizing flag stay 0.
            prvDev = pDev;
            prvProtocolString = pProtocolString;
            prvDeviceID = pDeviceID;
        }

        /// <summary>
        /// Constructor with device ID, Protocol String, TxBufferSize, and RxBufferSize.
        /// </summary>
        /// <param name="pDeviceID">
        /// Device ID representing the hardware device.
        /// </param>
        /// <param name="pProtocolString">
        /// Protocol string specifies the J1939 parameters to connect with.
        /// </param>
        /// <param name="pTxBufferSize">
        /// The number of CAN messages that can be buffered waiting to be sent.
        /// </param>
        /// <param name="pRxBufferSize">
        /// The number of CAN messages that can be buffered waiting to be read.
        /// </param>
        public RP1210Channel(RP1210Device pDev, short pDeviceID, string pProtocolString, int pTxBufferSize, int pRxBufferSize)
        {
            prvDev = pDev;
            prvDeviceID = pDeviceID;
            prvProtocolString= pProtocolString;
            prvTxBufferSize = pTxBufferSize;
            prvRxBufferSize = pRxBufferSize;
        }

        /// <summary>
        /// Constructor with device ID, Protocol String, TxBufferSize, RxBufferSize, and AppPacketizingIncommingMessages.
        /// </summary>
        /// <param name="pDeviceID">
        /// Device ID representing the hardware device.
        /// </param>
        /// <param name="pProtocolString">
        /// Protocol string specifies the J1939 parameters to connect with.
        /// </param>
        /// <param name="pTxBufferSize">
        /// The number of CAN messages that can be buffered waiting to be sent.
        /// </param>
        /// <param name="pRxBufferSize">
        /// The number of CAN messages that can be buffered waiting to be read.
        /// </param>
        /// <param name="pAppPacketizingIncomingMessages">
        /// Setting this to true indicates that the driver must send message complete messages.
        /// </param>
        public RP1210Channel(RP1210Device pDev, short pDeviceID, string pProtocolString, int pTxBufferSize, int pRxBufferSize, bool pAppPacketizingIncomingMessages)
        {
            prvDev = pDev;
            prvDeviceID = pDeviceID;
            prvProtocolString= pProtocolString;
            prvTxBufferSize = pTxBufferSize;
            prvRxBufferSize = pRxBufferSize;
            if (pAppPacketizingIncomingMessages)
                prvAppPacketizingIncomingMessages = 1;
            else
                prvAppPacketizingIncomingMessages = 0;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~RP1210Channel()
        {
            // Runs on the finalizer thread and calls into the driver only if the channel is still
            // connected. Otherwise Disconnect returns at once.
            Disconnect();
        }

        /// <summary>
        /// Gets/Sets the device ID
        /// </summary>
        public short DeviceID
        {
            get { return prvDeviceID; }
            set { prvDeviceID = value; }
        }

        /// <summary>
        /// Gets/Sets the protocol string
        /// </summary>
        public string ProtocolString
        {
            get {return prvProtocolString;}
            set {
                // The constructors store the string as given, without this null check or trim.
                if (value == null) prvProtocolString = "";
                else prvProtocolString = value.Trim();
            }
        }

        /// <summary>
        /// Gets/Sets the size of the Tx Buffer
        /// </summary>
        public int TxBufferSize
        {
            get {return prvTxBufferSize;}
            set
            {
                // Negative sizes are clamped to 0.
                if (value < 0) prvTxBufferSize = 0;
                else prvTxBufferSize = value;
            }
        }

        /// <summary>
        /// Gets/Sets the size of the Rx Buffer
        /// </summary>
        public int RxBufferSize
        {
            get {return prvRxBufferSize;}
            set
            {
                if (value < 0) prvRxBufferSize = 0;
                else prvRxBufferSize = value;
            }
        }

        /// <summary>
        /// Gets/Sets the AppPacketizingIncomingMessages field.
        /// </summary>
        public bool AppPacketizingIncomingMessages
        {
            get
            {
                if (prvAppPacketizingIncomingMessages != 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    prvAppPacketizingIncomingMessages = 1;
                else
                    prvAppPacketizingIncomingMessages = 0;
            }
        }

        /// <summary>
        /// Gets the client ID
        /// </summary>
        public short ID
        {
            // Connect only stores values 0 to 127, so this cast never truncates.
            get { return (short)prvID; }
        }

        /// <summary>
        /// Gets whether RP1210Channel is connnected
        /// </summary>
        public bool IsConnected
        {
            get { return prvIsConnected; }
        }

        ///<summary>
        /// Connect to an RP1210 device channel.
        ///</summary>
        /// <returns>
        /// Returns the error or success returned by the DLL.
        /// </returns>
        public RP1210ErrorCode Connect()
        {
            // Runs before the connected check, so the module name used by later Disconnect, Read,
            // Write and Command calls is re-read from the ini even on an early return.
            m_sExistingModuleName = GetModuleDll();
            // Returned as the error code when the library or its ClientConnect export can't be
            // found.
            short result = (short)RP1210ErrorCode.ERR_CLIENT_DISCONNECTED;

            if (prvIsConnected)//already connected so don't worry about it
                return RP1210ErrorCode.ERR_SUCCESS;

            //create dl
            IntPtr ptrDLL = NativeMethods.LoadLibrary(m_sExistingModuleName);

            //create proc to main dll function
            if (ptrDLL != IntPtr.Zero)
            {
                // A successful connect keeps its reference, so the driver stays loaded. The
                // LoadLibrary/FreeLibrary pairs in the other methods only raise and lower the
                // count around it. Freeing it could drop the count to zero and unload the driver
                // between calls; only a failed connect gives its reference back.
                IntPtr method = NativeMethods.GetProcAddress(ptrDLL, "RP1210_ClientConnect");
                if (method != IntPtr.Zero)
                {
                    //connect to the dll
                    RP1210_ClientConnect connectToDLL = (RP1210_ClientConnect)Marshal.GetDelegateForFunctionPointer(method, typeof(RP1210_ClientConnect));
                    // hWnd is passed as 0. A result of 0 to 127 is the client ID. Anything else is
                    // cast to an error code, and the channel stays disconnected.
                    result = connectToDLL(0, prvDeviceID, prvProtocolString, prvTxBufferSize, prvRxBufferSize, prvAppPacketizingIncomingMessages);
                    //update the id number
                    if ((result >= 0) && (result < 128))
                    {
                        //success
                        prvID = result;
                        prvIsConnected = true;
                        return RP1210ErrorCode.ERR_SUCCESS;
                    }
                }
                // A failed connect keeps no client, so its reference is given back.
                NativeMethods.FreeLibrary(ptrDLL);
            }
            return (RP1210ErrorCode)result;
        }

        /// <summary>
        /// Disconnect from an RP1210 device channel.
        /// </summary>
        public void Disconnect()
        {
            // A second call, including the one from the finalizer, does nothing.
            if (!prvIsConnected) return; // Already disconnected
            
            //create dl
            IntPtr ptrDLL = NativeMethods.LoadLibrary(m_sExistingModuleName);

            //create proc to main dll function
            if (ptrDLL != IntPtr.Zero)
            {
                IntPtr method = NativeMethods.GetProcAddress(ptrDLL, "RP1210_ClientDisconnect");
                if (method != IntPtr.Zero)
                {
                    //connect to the dll
                    RP1210_ClientDisconnect disconnectFromDLL = (RP1210_ClientDisconnect)Marshal.GetDelegateForFunctionPointer(method, typeof(RP1210_ClientDisconnect));
                    disconnectFromDLL((short)prvID);
                    //free library when done
                    NativeMethods.FreeLibrary(ptrDLL);
                }
            }
            //update channel variables
            prvID = 0;
            // Cleared even when the library or export was missing and the driver call never ran.
            prvIsConnected = false;
        }

        /// <summary>
        /// Update contents of the data buffer, and return RP1210ERR_Success
        /// </summary>
        /// <param name="pMessage">
        /// Byte array that contains the CAN message and timestamp.
        /// </param>
        /// <param name="pBlockRead">
        /// Determines if the read should be a blocking call.
        /// </param>
        /// <returns>
        /// Returns the error or success returned by the DLL.
        /// </returns>
        public RP1210ErrorCode Read(ref byte[] pMessage, bool pBlockRead)
        {
            // Stays ERR_SUCCESS when the library or the export can't be found, so this result
            // alone does not show that a message was read.
            RP1210ErrorCode status = RP1210ErrorCode.ERR_SUCCESS;

            // Returns without touching the buffer when disconnected.
            if (!prvIsConnected) return RP1210ErrorCode.ERR_CLIENT_DISCONNECTED;

                //create dl
                IntPtr ptrDLL = NativeMethods.LoadLibrary(m_sExistingModuleName);

                //create proc to main dll function
            if (ptrDLL != IntPtr.Zero)
            {
                IntPtr method = NativeMethods.GetProcAddress(ptrDLL, "RP1210_ReadMessage");
                if (method != IntPtr.Zero)
                {
                    //connect to the dll
                    RP1210_ReadMessage readFromDLL = (RP1210_ReadMessage)Marshal.GetDelegateForFunctionPointer(method, typeof(RP1210_ReadMessage));
                    // The buffer length is passed as a short, so the buffer must not exceed 32767
                    // bytes. The last argument is the block-on-read flag.
                    if (pBlockRead)
                        status = (RP1210ErrorCode)readFromDLL((short)prvID, pMessage, (short)pMessage.Length, 1);
                    else
                        status = (RP1210ErrorCode)readFromDLL((short)prvID, pMessage, (short)pMessage.Length, 0);
                    //free library when done
                    NativeMethods.FreeLibrary(ptrDLL);
                }
            }

            return status;
        }
        
        /// <summary>
        /// Update contents of the data buffer in a blocking fashion, and return RP1210ERR_Success
        /// </summary>
        /// <param name="pMessage">
        /// Byte array that contains the CAN message and timestamp.
        /// </param>
        /// <returns></returns>
        public RP1210ErrorCode Read(ref byte[] pMessage)
        {
            return Read(ref pMessage, true);
        }

        /// <summary>
        /// Send a Message
        /// </summary>
        /// <param name="pMessage">
        /// Byte array that contains the CAN message and timestamp.
        /// </param>
        /// <param name="pBlockWrite">
        /// Determines if the write should be a blocking call.
        /// </param>
        /// <returns>
        /// Returns the error or success returned by the DLL.
        /// </returns>
        public RP1210ErrorCode Write(byte[] pMessage, bool pBlockWrite)
        {
            RP1210ErrorCode status = RP1210ErrorCode.ERR_SUCCESS;

            if (!prvIsConnected) return RP1210ErrorCode.ERR_CLIENT_DISCONNECTED;

            //create dl
            IntPtr ptrDLL = NativeMethods.LoadLibrary(m_sExistingModuleName);

            //create proc to main dll function
            if (ptrDLL != IntPtr.Zero)
            {
                IntPtr method = NativeMethods.GetProcAddress(ptrDLL, "RP1210_SendMessage");
                if (method != IntPtr.Zero)
                {
                    //connect to the dll
                    RP1210_SendMessage writeToDLL = (RP1210_SendMessage)Marshal.GetDelegateForFunctionPointer(method, typeof(RP1210_SendMessage));
                    // The fourth argument, notify status on transmit, is always 0 here. The fifth
                    // is the blocking flag. The length is cast to short, as in Read.
                    if (pBlockWrite)
                        status = (RP1210ErrorCode)writeToDLL((short)prvID, pMessage, (short)pMessage.Length, 0, 1);
                    else
                        status = (RP1210ErrorCode)writeToDLL((short)prvID, pMessage, (short)pMessage.Length, 0, 0);
                    //free library when done
                    NativeMethods.FreeLibrary(ptrDLL);
                }
            }

            return status;
        }

        /// <summary>
        /// Send a blocking message
        /// </summary>
        /// <param name="pMessage">
        /// Byte array that contains the CAN message and timestamp.
        /// </param>
        /// <returns>
        /// Returns the error or success returned by the DLL.
        /// </returns>
        public RP1210ErrorCode Write(byte[] pMessage)
        {
            return Write(pMessage, true);
        }

        /// <summary>
        /// Issues an RP1210 command to the DLL. After the message is processed by the DLL, 
        /// the result is read from a notification message queue.
        /// </summary>
        /// <param name="pCommand">
        /// RP1210 Command string code.
        /// </param>
        /// <param name="pCommandData">
        /// Data bytes passed with the command.
        /// </param>
        /// <returns>
        /// Returns the error or success returned by the DLL.
        /// </returns>
        public RP1210ErrorCode Command(RP1210CommandCodes pCommand, byte[] pCommandData)
        {
            RP1210ErrorCode status = RP1210ErrorCode.ERR_SUCCESS;

            if (!prvIsConnected) return RP1210ErrorCode.ERR_CLIENT_DISCONNECTED;

            //create dl
            IntPtr ptrDLL = NativeMethods.LoadLibrary(m_sExistingModuleName);

            //create proc to main dll function
            if (ptrDLL != IntPtr.Zero)
            {
                IntPtr method = NativeMethods.GetProcAddress(ptrDLL, "RP1210_SendCommand");
                if (method != IntPtr.Zero)
                {
                    //connect to the dll
                    RP1210_SendCommand commandAtDLL = (RP1210_SendCommand)Marshal.GetDelegateForFunctionPointer(method, typeof(RP1210_SendCommand));
                    // A null data array is passed with a size of 0.
                    if (pCommandData == null)
                        status = (RP1210ErrorCode)commandAtDLL((short)pCommand, (short)prvID, pCommandData, 0);
                    else
                        status = (RP1210ErrorCode)commandAtDLL((short)pCommand, (short)prvID, pCommandData, (short)pCommandData.Length);
                    //free library when done
                    NativeMethods.FreeLibrary(ptrDLL);
                }
            }

            return status;
        }

        /// <summary>
        /// Reads CAN_DriverDll from the CONFIG section of the ini, up to 511 characters.
        /// </summary>
        public string GetModuleDll()
        {
            StringBuilder sbAnswer = new StringBuilder(512);

            // A missing file or key yields "0", which Connect then passes to LoadLibrary as the
            // module name.
            GetPrivateProfileString("CONFIG", "CAN_DriverDll", "0", sbAnswer,
                512, m_sPath);

            return sbAnswer.ToString();
        }

        /// <summary>
        /// Use this to create a default filter.
        /// <br></br><br></br> 
        /// If the channel was not successfully connected, this method will return a null value.
        /// <br></br><br></br> 
        /// </summary>
        public RP1210Filter CreateFilter()
        {
            if (!prvIsConnected)
                return null;

            // A filter whose Start fails is discarded, so null means either not connected or a
            // failed start. The same holds for every CreateFilter overload and for
            // CreatePeriodicMessage.
            RP1210Filter pFilter = new RP1210Filter(this);
            if (pFilter.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pFilter;
        }

        /// <summary>
        /// Use this to create the filter in the proper way.
        /// <br></br><br></br> 
        /// If the channel was not successfully connected, this method will return a null value.
        /// <br></br><br></br> 
        /// </summary>
        public RP1210Filter CreateFilter(RP1210_FilterType pFilterType, RP1210_CANFilterAddress pCANType, byte[] pMask, byte[] pHeader)
        {
            if (!prvIsConnected)
                return null;

            RP1210Filter pFilter = new RP1210Filter(this, pFilterType, pCANType, pMask, pHeader);
            if (pFilter.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pFilter;
        }

        /// <summary>
        /// Use this to create the filter in the proper way.
        /// <br></br><br></br> 
        /// If the channel was not successfully connected, this method will return a null value.
        /// <br></br><br></br> 
        /// </summary>
        public RP1210Filter CreateFilter(RP1210_FilterType pFilterType, RP1210_ISO15765FilterAddress pCANType, byte[] pMask, byte[] pHeader, byte[] pFlowControl)
        {
            if (!prvIsConnected)
                return null;

            RP1210Filter pFilter = new RP1210Filter(this, pFilterType, pCANType, pMask, pHeader, pFlowControl);
            if (pFilter.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pFilter;
        }

        /// <summary>
        /// Use this to create the filter in the proper way.
        /// <br></br><br></br> 
        /// If the channel was not successfully connected, this method will return a null value.
        /// <br></br><br></br> 
        /// </summary>
        public RP1210Filter CreateFilter(RP1210_FilterType pFilterType, byte[] pIDList)
        {
            if (!prvIsConnected)
                return null;

            RP1210Filter pFilter = new RP1210Filter(this, pFilterType, pIDList);
            if (pFilter.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pFilter;
        }

        /// <summary>
        /// Use this to create the filter in the proper way.
        /// <br></br><br></br> 
        /// If the channel was not successfully connected, this method will return a null value.
        /// <br></br><br></br> 
        /// </summary>
        public RP1210Filter CreateFilter(RP1210_FilterType pFilterType, RP1210_J1939FilterType pType,
            byte[] pPGN, byte pPriority, byte pSourceAddress, byte pDestinationAddress)
        {
            if (!prvIsConnected)
                return null;

            RP1210Filter pFilter = new RP1210Filter(this, pFilterType, pType, pPGN, pPriority, pSourceAddress, pDestinationAddress);
            if (pFilter.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pFilter;
        }

        /// <summary>
        /// Use this to create the filter in the proper way.
        /// <br></br><br></br> 
        /// If the channel was not successfully connected, this method will return a null value.
        /// <br></br><br></br> 
        /// </summary>
        public RP1210Filter CreateFilter(RP1210_FilterType pFilterType, byte pSourceAddress, byte pSourceHeader)
        {
            if (!prvIsConnected)
                return null;

            RP1210Filter pFilter = new RP1210Filter(this, pFilterType, pSourceAddress, pSourceHeader);
            if (pFilter.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pFilter;
        }

        public RP1210PeriodicMessage CreatePeriodicMessage(byte[] pMessage, int pInterval)
        {
            if (!prvIsConnected)
                return null;

            RP1210PeriodicMessage pPeriodicMsg = new RP1210PeriodicMessage(this, pMessage, pInterval);
            if (pPeriodicMsg.Start() != RP1210ErrorCode.ERR_SUCCESS)
            {
                return null;
            }
            return pPeriodicMsg;
        }
        /// <summary>
        /// Sends the timeout as two bytes, a quotient and a divisor, after clamping it to 1..32767.
        /// </summary>
        public RP1210ErrorCode SetBlockingTimeout(int timeout)
        {
            int arg;
            int X = 0, ind = 0;
            byte[] byTimeout = new byte[2] {0x00, 0x00};
            RP1210ErrorCode res = RP1210ErrorCode.ERR_SUCCESS;

            /* this needs to be validated since I don't trust the DLL */
            /* timeout max value converted to short int since it comes in as signed as well */
            arg = timeout;
            if (arg < 1)
            {    arg = 1;}

            //>32k factor causes a e3
            if (arg > 32767)
            {    arg = 32767;}

            /* All devices should support one millisecond resolution but */
            /* some drivers will not respond to granularity in milliseconds */
            /* Visual values (10ms, 50ms) cause Vector to disconnect */
            for(ind = 255; ind > 0; ind--)
            {
                // Divisors are tried from 255 down; of the pairs with a quotient of 1..255 the one
                // whose product comes nearest the clamped value, never above it, wins, and an
                // exact product ends the search. 1000 gives {4, 250}, 100 gives {1, 100}, and
                // 32767 gives {151, 217}. A match always exists, so the bytes are never both zero.
                X = arg / (ind);
                if(X < 256)
                {
                    if(X > 0 && X * ind > byTimeout[0] * byTimeout[1])
                    {
                        byTimeout[0] = (byte)X;
                        byTimeout[1] = (byte)ind;
                        if (X * ind == arg) break;
                    }
                }
            }
            // The driver's result is returned as is. The rounded value actually sent is not
            // reported back to the caller.
            res = Command(RP1210CommandCodes.RP1210_CMD_SET_BLOCKING_TIMEOUT, byTimeout);

            return res;
        }
        
        /// <summary>
        /// The driver exports are called as StdCall, and each short maps to a 16-bit argument, so
        /// these signatures must match the driver's exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_ClientConnect(uint hWnd, short nDeviceID, string fpchProtocol, int lTxBufferSize, int lRcvBufferSize, short nIsAppPacketizingIncomingMsgs);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_ClientDisconnect(short nClientID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_ReadMessage(short nClientID, byte[] bClientMessage, short nBufferSize, short nBlockOnRead);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_SendCommand(short nCommandNumber, short nClientID, byte[] bClientCommand, short nMessageSize);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_SendMessage(short nClientID, byte[] bClientMessage, short nMessageSize, short nNotifyStatusOnTx, short nBlockOnSend);
    }
}
