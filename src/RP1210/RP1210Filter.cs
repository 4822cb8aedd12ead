/*
 * Configures a receive filter for one protocol on an adapter channel and sends it to the adapter
 * when Start is called. The constructor that builds the object picks the protocol. Each
 * constructor stores the channel, the inclusive or exclusive filter type, and copies of that
 * protocol's bytes in fixed-size arrays; nothing reaches the channel before Start. Start sends the
 * filter type first and then the message filter, and returns the first failing code. Stop, which
 * the finalizer also runs, sends a discard-all command to the connected channel of an active
 * filter and clears the flag.
 */
using System;

namespace RP1210
{
	public class RP1210Filter
	{
		/// <summary>
		/// Chooses which branch of Start builds the adapter commands; it is set once, by the
		/// constructor used.
		/// </summary>
		private enum FilterType
		{
			PassAll = 0,
			J1939 = 1,
			CAN = 2,
			J1708 = 3,
			ISO9141 = 4,
			ISO15765 = 5,
		}

		private FilterType prvType;

		/// <summary>
		/// Inclusive or exclusive mode, sent as a byte in every branch of Start except the pass-all
		/// one.
		/// </summary>
		private RP1210_FilterType prvFilterType;

		// J1939 Filter
		private RP1210_J1939FilterType prvJ1939Flag = RP1210_J1939FilterType.FILTER_PGN;

		/// <summary>
		/// PGN bytes copied from the J1939 constructor; a shorter or null argument leaves the
		/// remaining bytes zero.
		/// </summary>
		private byte[] prvJ1939PGN = new byte[3];

		private byte prvJ1939Priority;

		private byte prvJ1939SourceAddress;

		private byte prvJ1939DestinationAddress;

		// CAN Filter
		private RP1210_CANFilterAddress prvCANAddressType;

		/// <summary>
		/// Four bytes by default; the ISO15765 constructor replaces this and the header with four-
		/// or five-byte arrays.
		/// </summary>
		private byte[] prvCANMask = new byte[4];

		private byte[] prvCANHeader = new byte[4];

		private RP1210_ISO15765FilterAddress prvISO15765AddressType;

		/// <summary>
		/// Used only by ISO15765 filters, in the flow-control command.
		/// </summary>
		private byte[] prvCANFlowControl = new byte[4];

		//J1708
		private byte[] prvJ1708IDList;

		// ISO9141 Filter
		private byte prvSourceAddress;

		private byte prvSourceHeader;

		private RP1210Channel prvChannel;
		/// <summary>
		/// Set only after Start gets through all its checks; it stops Start from resending and Stop
		/// from discarding on an idle filter.
		/// </summary>
		private bool prvIsActive;

		/// <summary>
		/// Builds a pass-all filter, for which Start sends only the pass-all command, with no data.
		/// </summary>
		public RP1210Filter(RP1210Channel pChannel)
		{
			prvChannel = pChannel;
			prvType = FilterType.PassAll;
			prvFilterType = RP1210_FilterType.FILTER_INCLUSIVE;
		}

		/// <summary>
		/// Copies at most four bytes each of mask and header. For example, a two-byte mask {0xFF,
		/// 0xFF} becomes {0xFF, 0xFF, 0x00, 0x00}, and a null argument leaves all four bytes zero.
		/// </summary>
		public RP1210Filter(RP1210Channel pChannel, RP1210_FilterType pFilterType, RP1210_CANFilterAddress pCANType, byte[] pMask, byte[] pHeader)
		{
			prvChannel = pChannel;
			prvType = FilterType.CAN;
			prvFilterType = pFilterType;
			prvCANAddressType = pCANType;
			if (pMask != null)
			{
				if (pMask.Length > 4)
				{
					Array.Copy(pMask, prvCANMask, 4);
				}
				else
				{
					Array.Copy(pMask, prvCANMask, pMask.Length);
				}
			}
			if (pHeader != null)
			{
				if (pHeader.Length > 4)
				{
					Array.Copy(pHeader, prvCANHeader, 4);
				}
				else
				{
					Array.Copy(pHeader, prvCANHeader, pHeader.Length);
				}
			}
		}

		public RP1210Filter(RP1210Channel pChannel, RP1210_FilterType pFilterType, RP1210_ISO15765FilterAddress pCANType, byte[] pMask, byte[] pHeader, byte[] pFlowControl)
		{
			prvChannel = pChannel;
			prvType = FilterType.ISO15765;
			prvFilterType = pFilterType;
			prvISO15765AddressType = pCANType;
			// Both extended ISO15765 addressing variants get five-byte mask, header and
			// flow-control arrays, and the others get four. Start copies whole arrays, so this
			// length decides how many bytes reach the adapter.
			if ((pCANType == RP1210_ISO15765FilterAddress.EXTENDED_CAN_ISO15765_EXTENDED) || (pCANType == RP1210_ISO15765FilterAddress.STANDARD_CAN_ISO15765_EXTENDED))
			{
				prvCANMask = new byte[5];
				prvCANHeader = new byte[5];
				prvCANFlowControl = new byte[5];
			}
			else
			{
				prvCANMask = new byte[4];
				prvCANHeader = new byte[4];
				prvCANFlowControl = new byte[4];
			}
			// Input longer than the array is cut to the array length, and shorter input leaves
			// trailing zeros.
			if (pMask != null)
			{
				if (pMask.Length > prvCANMask.Length)
				{
					Array.Copy(pMask, prvCANMask, prvCANMask.Length);
				}
				else
				{
					Array.Copy(pMask, prvCANMask, pMask.Length);
				}
			}
			if (pHeader != null)
			{
				if (pHeader.Length > prvCANHeader.Length)
				{
					Array.Copy(pHeader, prvCANHeader, prvCANHeader.Length);
				}
				else
				{
					Array.Copy(pHeader, prvCANHeader, pHeader.Length);
				}
			}
			if (pFlowControl != null)
			{
				if (pFlowControl.Length > prvCANFlowControl.Length)
				{
					Array.Copy(pFlowControl, prvCANFlowControl, prvCANFlowControl.Length);
				}
				else
				{
					Array.Copy(pFlowControl, prvCANFlowControl, pFlowControl.Length);
				}
			}
		}

		public RP1210Filter(RP1210Channel pChannel, RP1210_FilterType pFilterType, byte[] pIDList)
		{
			prvChannel = pChannel;
			prvType = FilterType.J1708;
			prvFilterType = pFilterType;
			// A null list leaves prvJ1708IDList null, and Start then passes null as the filter
			// data.
			if (pIDList == null)
			{
				return;
			}
			// Copied so that later changes to the caller's array do not alter the filter.
			prvJ1708IDList = (byte[])pIDList.Clone();
		}

		public RP1210Filter(RP1210Channel pChannel, RP1210_FilterType pFilterType, RP1210_J1939FilterType pType, byte[] pPGN, byte pPriority, byte pSourceAddress, byte pDestinationAddress)
		{
			prvChannel = pChannel;
			prvType = FilterType.J1939;
			prvFilterType = pFilterType;
			prvJ1939DestinationAddress = pDestinationAddress;
			prvJ1939Flag = pType;
			prvJ1939Priority = pPriority;
			prvJ1939SourceAddress = pSourceAddress;
			if (pPGN != null)
			{
				if (pPGN.Length > 3)
				{
					Array.Copy(pPGN, prvJ1939PGN, 3);
				}
				else
				{
					Array.Copy(pPGN, prvJ1939PGN, pPGN.Length);
				}
			}
		}


		/// <summary>
		/// Stores only the source address and header; Start sends them through generic driver
		/// commands.
		/// </summary>
		public RP1210Filter(RP1210Channel pChannel, RP1210_FilterType pFilterType, byte pSourceAddress, byte pSourceHeader)
		{
			prvChannel = pChannel;
			prvType = FilterType.ISO9141;
			prvFilterType = pFilterType;
			prvSourceAddress = pSourceAddress;
			prvSourceHeader = pSourceHeader;
		}

		/// <summary>
		/// Stop sends the discard command only if the filter is still active on a connected
		/// channel.
		/// </summary>
		~RP1210Filter()
		{
			Stop();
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

			// An active filter returns success without sending anything again.
			if (prvIsActive)
			{
				return RP1210ErrorCode.ERR_SUCCESS;
			}
			// A missing or disconnected channel returns ERR_INVALID_CLIENT_ID and leaves the
			// filter inactive.
			if (prvChannel == null)
			{
				return RP1210ErrorCode.ERR_INVALID_CLIENT_ID;
			}
			if (!prvChannel.IsConnected)
			{
				return RP1210ErrorCode.ERR_INVALID_CLIENT_ID;
			}
			switch (prvType)
			{
				case FilterType.CAN:
					vData = new byte[1];
					vData[0] = (byte)prvFilterType;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_CAN_FILTER_TYPE, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					// Nine bytes: the address type, then four mask bytes, then four header bytes.
					vData = new byte[9];
					vData[0] = (byte)prvCANAddressType;
					Array.Copy(prvCANMask, 0, vData, 1, 4);
					Array.Copy(prvCANHeader, 0, vData, 5, 4);
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_MESSAGE_FILTERING_FOR_CAN, vData);
					// The filter-type command must return exactly ERR_SUCCESS, but this command
					// fails only with a code above 0x7F, so lower nonzero codes still mark the
					// filter active.
					if ((int)vRetVal > 0x7F)
					{
						prvIsActive = false;
						return vRetVal;
					}
					break;
				case FilterType.ISO15765:
					vData = new byte[1];
					vData[0] = (byte)prvFilterType;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_ISO15765_FILTER_TYPE, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					// Thirteen bytes: the address type at 0, the header at 1–5, flow control at
					// 6–10, and bytes 11–12 zero. With four-byte arrays, bytes 5 and 10 hold the
					// zero padding.
					vData = new byte[13];
					vData[0] = (byte)prvISO15765AddressType;
					Array.Copy(prvCANHeader, 0, vData, 1, prvCANHeader.Length);
					if (prvCANHeader.Length < 5)
					{
						vData[5] = 0;
					}
					Array.Copy(prvCANFlowControl, 0, vData, 6, prvCANFlowControl.Length);
					if (prvCANFlowControl.Length < 5)
					{
						vData[10] = 0;
					}
					vData[11] = 0;
					vData[12] = 0;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_ISO15765_FLOW_CONTROL, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					// Eleven bytes: the address type, the mask at 1–5 and the header at 6–10,
					// padded the same way as the flow-control data.
					vData = new byte[11];
					vData[0] = (byte)prvISO15765AddressType;
					Array.Copy(prvCANMask, 0, vData, 1, prvCANMask.Length);
					if (prvCANMask.Length < 5)
					{
						vData[5] = 0;
					}
					Array.Copy(prvCANHeader, 0, vData, 6, prvCANHeader.Length);
					if (prvCANHeader.Length < 5)
					{
						vData[10] = 0;
					}
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_MESSAGE_FILTERING_FOR_ISO15765, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					break;
				case FilterType.J1708:
					vData = new byte[1];
					vData[0] = (byte)prvFilterType;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_J1708_FILTER_TYPE, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_MESSAGE_FILTERING_FOR_J1708, prvJ1708IDList);
					if ((int)vRetVal > 0x7F)
					{
						prvIsActive = false;
						return vRetVal;
					}
					break;
				case FilterType.J1939:
					vData = new byte[1];
					vData[0] = (byte)prvFilterType;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_J1939_FILTER_TYPE, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					// Seven bytes: the J1939 filter flag, three PGN bytes, then priority, source
					// address and destination address.
					vData = new byte[7];
					vData[0] = (byte)prvJ1939Flag;
					Array.Copy(prvJ1939PGN, 0, vData, 1, 3);
					vData[4] = prvJ1939Priority;
					vData[5] = prvJ1939SourceAddress;
					vData[6] = prvJ1939DestinationAddress;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_MESSAGE_FILTERING_FOR_J1939, vData);
					if ((int)vRetVal > 0x7F)
					{
						prvIsActive = false;
						return vRetVal;
					}
					break;
				case FilterType.ISO9141:
					// Both ISO9141 steps go through generic driver commands. The first sends the
					// filter type after a leading 3, and the second sends the source address and
					// header after a leading 6.
					vData = new byte[2];
					vData[0] = 3;
					vData[1] = (byte)prvFilterType;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND, vData);
					if (vRetVal != RP1210ErrorCode.ERR_SUCCESS)
					{
						prvIsActive = false;
						return vRetVal;
					}
					vData = new byte[3];
					vData[0] = 6;
					vData[1] = prvSourceAddress;
					vData[2] = prvSourceHeader;
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_GENERIC_DRIVER_COMMAND, vData);
					if ((int)vRetVal > 0x7F)
					{
						prvIsActive = false;
						return vRetVal;
					}
					break;
				default:
					vRetVal = prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS, null);
					if ((int)vRetVal > 0x7F)
					{
						prvIsActive = false;
						return vRetVal;
					}
					break;
			}
			prvIsActive = true;
			return RP1210ErrorCode.ERR_SUCCESS;
		}

		public void Stop()
		{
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
			// Discards all traffic whatever protocol the filter was for; the return code is
			// ignored and the flag is cleared anyway.
			prvChannel.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_DISCARD, null);
			prvIsActive = false;
		}
	}
}
