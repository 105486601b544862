using System.Text;

namespace IRwin.Tools
{
    /// <summary>
    /// Table is shared static state. Crc16_init must run before GetCrc16, and the last mode set
    /// applies to every caller.
    /// </summary>
    public static class Crc
    {
        private static readonly ushort[] Table = new ushort[256];

        /// <summary>
        /// Both values are bit-reflected polynomials for the LSB-first table below.
        /// </summary>
        public enum Crc16Mode : ushort
        {
            /// <summary> Standard CRC 16 </summary>
            Standard = 0xA001,    
            /// <summary> Kermit and CCITT CRC 16 </summary>
            CcittKermit = 0x8408,  
        };

        /// <summary>
        /// Initialize the internal buffer of the CRC generator.
        /// </summary>
        /// <param name="mode">Mode to calculate the CRC with.</param>
        public static void Crc16_init(Crc16Mode mode)
        {
            ushort polynomial = (ushort)mode;
            for (ushort i = 0; i < Table.Length; ++i)
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    // Reflected generation: the low bit is tested and the register shifts right,
                    // which matches the reflected polynomials in Crc16Mode.
                    if (((value ^ temp) & 0x0001) != 0)
                        value = (ushort)((value >> 1) ^ polynomial);
                    else
                        value >>= 1;

                    temp >>= 1;
                }
                Table[i] = value;
            }
        }

        /// <summary>
        /// Calculates the CRC16 over the buffer with given length.
        /// </summary>
        /// <param name="buffer">The buffer of data over which we calculate the CRC16.</param>
        /// <param name="index">The starting index for the calculation</param>
        /// <param name="length">The number of bytes from the index that has to be incorporated into the CRC calculations.</param>
        /// <returns>The calculated CRC16.</returns>
        public static ushort GetCrc16(byte[] buffer, int index, int length)
        {
            // The start value is 0 and no final XOR is applied.
            ushort crc = 0x0000;

            for (int i = 0; i < length; ++i)
            {
                // The low byte of the register combined with the data byte selects the table
                // entry. buffer must hold index + length bytes.
                byte c = (byte)(crc ^ buffer[i + index]);
                crc = (ushort)((crc >> 8) ^ Crc.Table[c]);
            }
            return crc;
        }

        public static ushort GetCrc16(string msg)
        {
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            var bytes = Encoding.ASCII.GetBytes(msg);
            return GetCrc16(bytes, 0, bytes.Length); 
        }
    }
}
