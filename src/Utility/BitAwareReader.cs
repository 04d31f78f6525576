/*
 * Reads single bytes, byte runs and little-endian bit fields from the array it was given. ReadBit
 * and ReadInt both go through ReadBytes, and bit positions count up from the least significant bit
 * of each byte.
 */
using System;

namespace NORSAVEX.Utility
{
    public class BitAwareReader
    {
        public BitAwareReader(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public bool ReadBit(int bytesOffset, int bitsOffset)
        {
            return ReadInt(bytesOffset, bitsOffset, 1) != 0;
        }

        public byte ReadByte(int bytesOffset)
        {
            return Data[bytesOffset];
        }

        public byte[] ReadBytes(int bytesOffset, int bytesCount)
        {
            byte[] result = new byte[bytesCount];
            Array.Copy(Data,
                bytesOffset,
                result,
                0,
                bytesCount);

            return result;
        }

        public ulong ReadInt(int bytesOffset, int bitsOffset, int bitCounts)
        {
            if (bitsOffset >= 8)
            {
                // Moves whole bytes out of the bit offset. For example, byte 0 with bit 10 becomes
                // byte 1 with bit 2.
                bytesOffset += bitsOffset / 8;
                bitsOffset %= 8;
            }

            // Copies only the bytes that hold the field, then zero-pads to eight so that every
            // index in the assembly below exists.
            byte[] dataSource = ReadBytes(bytesOffset, (int)Math.Ceiling((bitsOffset + bitCounts) / 8.0));
            Array.Resize(ref dataSource, 8);

            var low = (uint)(dataSource[0] | dataSource[1] << 8 | dataSource[2] << 16 | dataSource[3] << 24);
            var high = (uint)(dataSource[4] | dataSource[5] << 8 | dataSource[6] << 16 | dataSource[7] << 24);
            ulong value = (ulong)high << 32 | low;
            if (bitsOffset > 0) value >>= bitsOffset;
            bitCounts = 64 - bitCounts;
            // Shifting left and then right by 64 minus the width clears every bit above the field.
            value = value << bitCounts >> bitCounts;
            return value;
        }
    }
}
