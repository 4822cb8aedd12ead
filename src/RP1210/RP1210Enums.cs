namespace RP1210
{
    /// <summary>
    /// The RP1210 return codes the code checks. Everything above 127 is an error.
    /// </summary>
    public enum RP1210ErrorCode : short
    {
        /// <summary>
        /// The values are shorts to match the driver's return type. Read treats anything above 127
        /// as one of these errors rather than a byte count.
        /// </summary>
        ERR_SUCCESS = 0,
        ERR_DLL_NOT_INITIALIZED = 128,
        ERR_INVALID_CLIENT_ID = 129,
        ERR_CLIENT_ALREADY_CONNECTED = 130,
        ERR_CLIENT_AREA_FULL = 131,
        ERR_INVALID_DEVICE = 134,
        ERR_INVALID_PROTOCOL = 136,
        ERR_MESSAGE_TOO_LONG = 141,
        ERR_HARDWARE_NOT_RESPONDING = 142,
        ERR_COMMAND_NOT_SUPPORTED = 143,
        ERR_INVALID_COMMAND = 144,
        ERR_CLIENT_DISCONNECTED = 148,
        ERR_BLOCK_NOT_ALLOWED = 155,
        ERR_MESSAGE_NOT_SENT = 159,
        ERR_MAX_FILTERS_EXCEEDED = 161
    }

    /// <summary>
    /// RP1210_SendCommand numbers, passed to the driver as they are.
    /// </summary>
    public enum RP1210CommandCodes : short
    {
        /// <summary>
        /// These numbers go to the driver unchanged, so each must stay equal to the RP1210 command
        /// number.
        /// </summary>
        RP1210_CMD_SET_ALL_FILTER_STATES_TO_PASS = 3,
        RP1210_CMD_SET_MESSAGE_FILTERING_FOR_J1939 = 4,
        RP1210_CMD_SET_MESSAGE_FILTERING_FOR_CAN = 5,
        RP1210_CMD_SET_MESSAGE_FILTERING_FOR_J1708 = 7,
        RP1210_CMD_SET_MESSAGE_FILTERING_FOR_ISO15765 = 9,
        RP1210_CMD_GENERIC_DRIVER_COMMAND = 14,
        RP1210_CMD_SET_ALL_FILTER_STATES_TO_DISCARD = 17,
        RP1210_CMD_SET_BROADCAST_FOR_J1708 = 20,
        RP1210_CMD_SET_BROADCAST_FOR_CAN = 21,
        RP1210_CMD_SET_BROADCAST_FOR_J1939 = 22,
        RP1210_CMD_SET_J1708_FILTER_TYPE = 24,
        RP1210_CMD_SET_J1939_FILTER_TYPE = 25,
        RP1210_CMD_SET_CAN_FILTER_TYPE = 26,
        RP1210_CMD_SET_ISO15765_FILTER_TYPE = 32,
        RP1210_CMD_SET_BROADCAST_FOR_ISO15765 = 33,
        RP1210_CMD_SET_ISO15765_FLOW_CONTROL = 34,
        RP1210_CMD_SET_BLOCKING_TIMEOUT = 215
    }

    /// <summary>
    /// Byte-sized so a filter record can hold the value directly.
    /// </summary>
    public enum RP1210_FilterType : byte
    {
        FILTER_INCLUSIVE = 0,
        FILTER_EXCLUSIVE = 1
    }

    /// <summary>
    /// Flags saying which fields of a J1939 filter are compared.
    /// </summary>
    public enum RP1210_J1939FilterType : byte
    {
        /// <summary>
        /// Flags combine by OR. For example, comparing PGN and source gives 0x05.
        /// </summary>
        FILTER_PGN = 0x01,
        FILTER_PRIORITY = 0x02,
        FILTER_SOURCE = 0x04,
        FILTER_DESTINATION = 0x08
    }

    public enum RP1210_CANFilterAddress : byte
    {
        STANDARD_CAN = 0,
        EXTENDED_CAN = 1
    }

    public enum RP1210_ISO15765FilterAddress : byte
    {
        STANDARD_CAN = 0,
        EXTENDED_CAN = 1,
        STANDARD_CAN_ISO15765_EXTENDED = 2,
        EXTENDED_CAN_ISO15765_EXTENDED = 3
    }
}
