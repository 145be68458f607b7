using System;
using System.Collections.Generic;
using System.Text;

namespace SharpOSC
{
    /// <summary>
    /// An OSC 1.0 packet. Only messages are read; a bundle ("#bundle") is not.
    /// </summary>
    public abstract class OscPacket
    {
        public abstract byte[] GetBytes();

        public static OscPacket GetPacket(byte[] data)
        {
            int index = 0;
            string address = ReadString(data, ref index);
            string tags = ReadString(data, ref index);
            // A message without a type tag string is rejected rather than read as having no
            // arguments.
            if (!tags.StartsWith(","))
            {
                throw new FormatException("OSC type tag string missing");
            }

            var arguments = new List<object>();
            foreach (char tag in tags.Substring(1))
            {
                switch (tag)
                {
                    case 'i':
                        // Ints and floats are 4 bytes each; data ending early makes Array.Copy
                        // throw.
                        arguments.Add(BitConverter.ToInt32(ReadBigEndian(data, ref index), 0));
                        break;
                    case 'f':
                        arguments.Add(BitConverter.ToSingle(ReadBigEndian(data, ref index), 0));
                        break;
                    case 's':
                        arguments.Add(ReadString(data, ref index));
                        break;
                    case 'b':
                        // A blob is a 4-byte length, then the bytes, then padding: length 5 moves
                        // the index by 8.
                        int length = BitConverter.ToInt32(ReadBigEndian(data, ref index), 0);
                        byte[] blob = new byte[length];
                        Array.Copy(data, index, blob, 0, length);
                        index += Padded(length);
                        arguments.Add(blob);
                        break;
                    default:
                        throw new FormatException("OSC type tag '" + tag + "' is not supported");
                }
            }
            return new OscMessage(address, arguments.ToArray());
        }

        /// <summary>
        /// A NUL-terminated ASCII string, padded with NULs to a multiple of 4 bytes.
        /// </summary>
        private static string ReadString(byte[] data, ref int index)
        {
            // The search starts at index; a string with no NUL before the end of data is rejected.
            int end = Array.IndexOf(data, (byte)0, index);
            if (end < 0)
            {
                throw new FormatException("OSC string not terminated");
            }
            string result = Encoding.ASCII.GetString(data, index, end - index);
            // The index skips the NUL and the padding: "abc" moves it by 4, "abcd" by 8.
            index += Padded(end - index + 1);
            return result;
        }

        private static byte[] ReadBigEndian(byte[] data, ref int index)
        {
            // A fresh copy, so swapping it leaves data untouched.
            byte[] value = new byte[4];
            Array.Copy(data, index, value, 0, 4);
            index += 4;
            return SwapBigEndian(value);
        }

        /// <summary>
        /// OSC numbers are big-endian: swaps the bytes in place where this machine is not.
        /// </summary>
        protected static byte[] SwapBigEndian(byte[] value)
        {
            if (BitConverter.IsLittleEndian)
            {
                // The caller's array is changed and returned, not copied.
                Array.Reverse(value);
            }
            return value;
        }

        protected static int Padded(int length)
        {
            // Rounds up to a multiple of 4: 5 gives 8, 8 gives 8, 0 gives 0.
            return (length + 3) / 4 * 4;
        }
    }
}
