using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SharpOSC
{
    /// <summary>
    /// An OSC 1.0 message: an address and int ('i'), float ('f') or string ('s') arguments; blobs ('b')
    /// are only read, by OscPacket.GetPacket.
    /// </summary>
    public class OscMessage : OscPacket
    {
        public string Address;
        public List<object> Arguments;

        public OscMessage(string address, params object[] args)
        {
            this.Address = address;
            // Arguments is a new list, so changing it later leaves args untouched.
            this.Arguments = new List<object>(args);
        }

        public override byte[] GetBytes()
        {
            // The type tag string is a comma and one letter per argument: (1, "a") gives ",is".
            var tags = new StringBuilder(",");
            var values = new MemoryStream();
            foreach (object argument in Arguments)
            {
                if (argument is int)
                {
                    tags.Append('i');
                    // BitConverter gives machine order; WriteBigEndian turns it into OSC's
                    // big-endian order.
                    WriteBigEndian(values, BitConverter.GetBytes((int)argument));
                }
                else if (argument is float)
                {
                    tags.Append('f');
                    WriteBigEndian(values, BitConverter.GetBytes((float)argument));
                }
                else if (argument is string)
                {
                    tags.Append('s');
                    WriteString(values, (string)argument);
                }
                else
                {
                    // Any other type, double included, stops the whole message.
                    throw new ArgumentException("OSC argument type " + argument.GetType().Name + " is not supported");
                }
            }

            // OSC lays out a message as the address, then the type tags, then the argument data.
            var packet = new MemoryStream();
            WriteString(packet, Address);
            WriteString(packet, tags.ToString());
            values.WriteTo(packet);
            return packet.ToArray();
        }

        private static void WriteString(MemoryStream stream, string value)
        {
            // Characters outside ASCII are written as '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            // At least one NUL follows the text, then padding to 4 bytes: "abc" takes 4 bytes,
            // "abcd" takes 8.
            int padding = Padded(bytes.Length + 1) - bytes.Length;
            stream.Write(new byte[padding], 0, padding);
        }

        private static void WriteBigEndian(MemoryStream stream, byte[] value)
        {
            stream.Write(SwapBigEndian(value), 0, value.Length);
        }
    }
}
