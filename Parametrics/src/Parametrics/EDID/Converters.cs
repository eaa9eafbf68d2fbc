/*
 * Turns hexadecimal strings into an integer with its byte order reversed, a 64-bit array or a byte
 * array, and turns five bits into a letter; each method stands alone and shares no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Parametrics.EDID {
    internal class Converters {
        internal static int StringToLittleEndianInt(string hex) {

            long parsedValueEndian = long.Parse(hex, NumberStyles.HexNumber);
            int parsedValue = Int32.Parse(hex, NumberStyles.HexNumber);

            var bytes = BitConverter.GetBytes(parsedValueEndian);
            // On a little-endian machine this keeps the low hex.Length/2 bytes, so after reversing
            // and padding, "1234" gives bytes 12 34 00... and reads back as 0x3412.
            Array.Resize(ref bytes, hex.Length / 2);
            Array.Reverse(bytes);
            Array.Resize(ref bytes, 8);
            return BitConverter.ToInt32(bytes, 0);
        }
        internal static BitArray StringToBitArray(string hex) {
            // The long always yields eight bytes, so the array has 64 bits with index 0 the lowest
            // bit of the value.
            long parsedValueEndian = long.Parse(hex, NumberStyles.HexNumber);             
            var bytes = BitConverter.GetBytes(parsedValueEndian);
            return new BitArray(bytes);
        }
        internal static byte[] StringToByteArray(string hex) {
            // Reads each two-digit pair in order; an odd-length string throws on its last digit.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        internal static char BitArrayToChar(bool b0, bool b1, bool b2, bool b3, bool b4) {
            BitArray binChar = new BitArray(5);
            binChar[0] = b0;
            binChar[1] = b1;
            binChar[2] = b2;
            binChar[3] = b3;
            binChar[4] = b4;
            int[] byteChar = new int[1];
            binChar.CopyTo(byteChar, 0);
            // b0 is the lowest bit, so 00001 gives 1 and 'A', and all false gives '@'.
            char resultChar = (char)(byteChar[0] + 0x40);
            return resultChar;
        }
    }
}
