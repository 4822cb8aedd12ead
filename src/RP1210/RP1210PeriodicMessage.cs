/*
 * Registers one message with the adapter, to be broadcast repeatedly at a fixed interval, and
 * removes it again. Start picks the broadcast command from the channel's protocol name. It then
 * sends an add request holding the interval, the length and the message, and keeps the entry ID
 * the adapter returns. Stop, which the finalizer also runs, sends a remove request for that ID.
 * prvCommand also serves as state: the generic driver command marks an entry that was never added
 * or has been removed.
 */
using System;

namespace RP1210
{
	public class RP1210PeriodicMessage
	{
		/// <summary>
		/// Sub-operation codes sent as the first data byte of a broadcast command; only adding and
		/// removing an entry are used here.
		/// </summary>
		private const byte ADD_LIST = 1;
		private const byte VIEW_LIST = 2;
		private const byte DESTROY_LIST = 3;
		private const byte REMOVE_ENTRY = 4;

		private byte[] prvMessage;

		private int prvInterval;

		private RP1210CommandCodes prvCommand = RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND;

		private RP1210Channel prvChannel;

		private int prvID;

		private bool prvIsActive;

		public RP1210PeriodicMessage(RP1210Channel pChannel, byte[] pMessage, int pInterval)
		{
			prvChannel = pChannel;
			// pMessage must not be null, since Clone is called on it; the copy keeps later changes
			// by the caller out of the broadcast.
			prvMessage = (byte[])pMessage.Clone();
			prvInterval = pInterval;
		}

		~RP1210PeriodicMessage()
		{
			Stop();
		}

		public byte[] Message
		{
			get
			{
				return prvMessage;
			}
		}

		public int Interval
		{
			get
			{
				return prvInterval;
			}
		}

		public bool IsActive
		{
			get
			{
				return prvIsActive;
			}
		}

		public RP1210ErrorCode Start()
		{
			RP1210ErrorCode vRetVal = RP1210ErrorCode.ERR_SUCCESS;
			byte[] vData = null;

			if (prvIsActive)
			{
				return RP1210ErrorCode.ERR_SUCCESS;
			}
			if (prvChannel == null)
			{
				return RP1210ErrorCode.ERR_INVALID_CLIENT_ID;
			}
			if (!prvChannel.IsConnected)
			{
				return RP1210ErrorCode.ERR_INVALID_CLIENT_ID;
			}
			if (prvMessage == null)
			{
				return RP1210ErrorCode.ERR_MESSAGE_NOT_SENT;
			}
			if (prvMessage.Length < 1)
			{
				return RP1210ErrorCode.ERR_MESSAGE_NOT_SENT;
			}

			// The protocol match ignores case. Any protocol other than CAN, ISO15765, J1939 or
			// J1708 leaves the generic command in place, and Start returns ERR_MESSAGE_NOT_SENT.
			prvCommand = RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND;
			if (prvChannel.ProtocolString.ToUpper() == "CAN")
			{
				prvCommand = RP1210CommandCodes.RP1210_CMD_SET_BROADCAST_FOR_CAN;
			}
			if (prvChannel.ProtocolString.ToUpper() == "ISO15765")
			{
				prvCommand = RP1210CommandCodes.RP1210_CMD_SET_BROADCAST_FOR_ISO15765;
			}
			if (prvChannel.ProtocolString.ToUpper() == "J1939")
			{
				prvCommand = RP1210CommandCodes.RP1210_CMD_SET_BROADCAST_FOR_J1939;
			}
			if (prvChannel.ProtocolString.ToUpper() == "J1708")
			{
				prvCommand = RP1210CommandCodes.RP1210_CMD_SET_BROADCAST_FOR_J1708;
			}
			if (prvCommand == RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND)
			{
				return RP1210ErrorCode.ERR_MESSAGE_NOT_SENT;
			}

			// Interval and length follow the sub-operation as two little-endian bytes each. For
			// example, interval 100 and an 8-byte message give {1, 0x64, 0x00, 0x08, 0x00,
			// message…}. Values above 0xFFFF keep only their low 16 bits.
			vData = new byte[prvMessage.Length + 5];
			vData[0] = ADD_LIST;
			vData[1] = (byte)(prvInterval & 0xFF);
			vData[2] = (byte)((prvInterval & 0xFF00) >> 8);
			vData[3] = (byte)(prvMessage.Length & 0xFF);
			vData[4] = (byte)((prvMessage.Length & 0xFF00) >> 8);
			Array.Copy(prvMessage, 0, vData, 5, prvMessage.Length);

			vRetVal = prvChannel.Command(prvCommand, vData);
			// Codes above 0x7F mean failure; any lower code counts as added.
			if ((int)vRetVal > 0x7F)
			{
				prvIsActive = false;
				return vRetVal;
			}
			// The adapter writes the new entry's index over the first data byte; Stop removes the
			// entry by this ID.
			prvID = vData[0];

			prvIsActive = true;
			return RP1210ErrorCode.ERR_SUCCESS;
		}

		public void Stop()
		{
			byte[] vData = null;

			if (!prvIsActive)
			{
				return;
			}
			if (prvChannel == null)
			{
				return;
			}
			if (!prvChannel.IsConnected)
			{
				return;
			}
			if (prvCommand == RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND)
			{
				return;
			}
			vData = new byte[2];

			vData[0] = REMOVE_ENTRY;
			vData[1] = (byte)prvID;
			prvChannel.Command(prvCommand, vData);
			// The removal's return code is ignored; the state is reset so the object reads as
			// never started.
			prvCommand = RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND;
			prvID = 0;
			prvIsActive = false;
		}
	}
}
