/*
 * Hands out RP1210Channel objects: every CreateChannel overload passes this device as the
 * channel's owner, along with the device ID and protocol string, and forwards whatever buffer
 * sizes and packetizing flag it was given.
 */
using System.Collections.Concurrent;

namespace RP1210
{
    public class RP1210Device
    {
        public RP1210Device()
        {
        }

        ~RP1210Device()
        {
        }

        public RP1210Channel CreateChannel(short pDeviceID, string pProtocolString)
        {
            return new RP1210Channel(this, pDeviceID, pProtocolString);
        }

        /// <summary>
        /// Buffer sizes are passed through here without checks, so any limits on them are left to
        /// the RP1210Channel constructor.
        /// </summary>
        public RP1210Channel CreateChannel(short pDeviceID, string pProtocolString, 
                                           int pTxBufferSize, int pRxBufferSize)
        {
            return new RP1210Channel(this, pDeviceID, pProtocolString, pTxBufferSize, pRxBufferSize);
        }

        public RP1210Channel CreateChannel(short pDeviceID, string pProtocolString,
                                           int pTxBufferSize, int pRxBufferSize, bool pAppPacketizeIncomingMessages)
        {
            return new RP1210Channel(this, pDeviceID, pProtocolString, pTxBufferSize, 
                                     pRxBufferSize, pAppPacketizeIncomingMessages);
        }
    }
}
