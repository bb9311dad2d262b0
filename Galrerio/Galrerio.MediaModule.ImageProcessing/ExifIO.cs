/*
 * Decodes fixed-size numbers from a byte array at a given offset, in the byte order the caller
 * names. Each reader calls sameOrder first. When the data already matches the machine's order, the
 * bytes go straight to BitConverter. Otherwise the reader copies them into a new array in reverse
 * order and converts that copy instead.
 */
using System;

namespace Galrerio.MediaModule.ImageProcessing
{
    public static class ExifIO
    {
        //True when the data has the same byte order as the machine.
        private static bool sameOrder(bool littleEndian)
        {
            return littleEndian == BitConverter.IsLittleEndian;
        }

        /// <summary>
        /// Data must hold at least offset+2 bytes; shorter input throws, either from BitConverter
        /// or from the array index.
        /// </summary>
        public static short readShort(byte[] Data, int offset, bool littleEndian)
        {
            if (sameOrder(littleEndian))
                return BitConverter.ToInt16(Data, offset);

            // Reversing the pair turns big-endian 0x01 0x02 into 0x02 0x01, which a little-endian
            // machine reads as 258.
            var swapped = new byte[] { Data[offset + 1], Data[offset] };
            return BitConverter.ToInt16(swapped, 0);
        }

        public static ushort readUShort(byte[] Data, int offset, bool littleEndian)
        {
            if (sameOrder(littleEndian))
                return BitConverter.ToUInt16(Data, offset);

            var swapped = new byte[] { Data[offset + 1], Data[offset] };
            return BitConverter.ToUInt16(swapped, 0);
        }

        public static int readInt(byte[] Data, int offset, bool littleEndian)
        {
            if (sameOrder(littleEndian))
                return BitConverter.ToInt32(Data, offset);

            // All four bytes are reversed as one block, so the result equals reading Data[offset]
            // to Data[offset+3] in the other byte order.
            var swapped = new byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return BitConverter.ToInt32(swapped, 0);
        }

        public static uint readUInt(byte[] Data, int offset, bool littleEndian)
        {
            if (sameOrder(littleEndian))
                return BitConverter.ToUInt32(Data, offset);

            var swapped = new byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return BitConverter.ToUInt32(swapped, 0);
        }

        public static float readSingle(byte[] Data, int offset, bool littleEndian)
        {
            if (sameOrder(littleEndian))
                return BitConverter.ToSingle(Data, offset);

            var swapped = new byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return BitConverter.ToSingle(swapped, 0);
        }

        public static double readDouble(byte[] Data, int offset, bool littleEndian)
        {
            if (sameOrder(littleEndian))
                return BitConverter.ToDouble(Data, offset);

            // The same reversal over eight bytes, so Data needs at least offset+8 bytes.
            var swapped = new byte[]
            {
                Data[offset + 7], Data[offset + 6], Data[offset + 5], Data[offset + 4],
                Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset]
            };
            return BitConverter.ToDouble(swapped, 0);
        }
    }
}
