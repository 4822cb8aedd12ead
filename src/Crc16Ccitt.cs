/// <summary>
/// Computes a 16-bit CRC over a byte array, most significant bit first, with polynomial 0x1021,
/// using a 256-entry lookup table. The constructor fills that table from the polynomial and stores
/// the chosen InitialCrcValue as the starting register. ComputeChecksum feeds each byte through one
/// table lookup, and ComputeChecksumBytes returns the result as two bytes, high byte first.
/// </summary>
public enum InitialCrcValue { Zeros, NonZero1 = 0xffff, NonZero2 = 0x1D0F }

public class Crc16Ccitt 
{
    const ushort poly = 0x1021;
    ushort[] table = new ushort[256];
    ushort initialValue;

    public ushort ComputeChecksum(byte[] bytes)
    {
        // An empty array skips the loop, so the result is the initial value unchanged.
        ushort crc = this.initialValue;

        for (int i = 0; i < bytes.Length; ++i)
        {
            // One table lookup per input byte, indexed by the high byte of crc xor the data byte,
            // as the MSB-first table is built.
            crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ bytes[i]) & 0xff]);
        }

        return crc;
    }

    public byte[] ComputeChecksumBytes(byte[] bytes)
    {
       ushort crc = ComputeChecksum(bytes);

        // High byte first, so 0x1234 becomes {0x12, 0x34}.
        byte[] result = { (byte)((crc >> 8) & 0xff), (byte)(crc & 0xff) };

        return result;
    }

    public Crc16Ccitt(InitialCrcValue initialValue)
    {
        this.initialValue = (ushort)initialValue;
        ushort temp, a;

        // Each entry is the CRC of the single byte i against a zero register, so ComputeChecksum
        // needs only one lookup per byte.
        for (int i = 0; i < table.Length; ++i)
        {         
            temp = 0;
            a = (ushort)(i << 8);

            // The index byte is shifted through the polynomial eight times. For i = 1 the 0x8000
            // bit is reached only on the last step, so table[1] = 0x1021; table[0] stays 0.
            for (int j = 0; j < 8; ++j)
            {
                if (((temp ^ a) & 0x8000) != 0)
                {
                    temp = (ushort)((temp << 1) ^ poly);
                }
                else
                {
                    temp <<= 1;
                }
                a <<= 1;
            }

            table[i] = temp;
        }
    }
}
