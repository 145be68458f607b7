/*
 * Checks SharpOSC's OSC encoding byte by byte: one test compares GetBytes of messages with a
 * float, an int and a string against hand-written packets, the other parses a packet holding a
 * blob and an int back into its address and arguments.
 */
using SharpOSC;
using Xunit;

namespace MA.Tests
{
    public class OscTests
    {
        [Fact]
        public void MessagesWithAFloatAnIntAndAStringGiveTheOscBytes()
        {
            // The 16-character address still gets four zero bytes, because its terminator opens a
            // new group of four; 0.75 is 0x3F400000 as a big-endian float.
            Assert.Equal(new byte[]
            {
                (byte)'/', (byte)'c', (byte)'h', (byte)'/', (byte)'0', (byte)'1', (byte)'/', (byte)'m', (byte)'i', (byte)'x', (byte)'/', (byte)'f', (byte)'a', (byte)'d', (byte)'e', (byte)'r', 0, 0, 0, 0,
                (byte)',', (byte)'f', 0, 0,
                0x3F, 0x40, 0x00, 0x00,
            }, new OscMessage("/ch/01/mix/fader", 0.75f).GetBytes());

            // 258 is 0x00000102 in big-endian bytes; the 11-character address needs one zero to
            // reach 12.
            Assert.Equal(new byte[]
            {
                (byte)'/', (byte)'-', (byte)'s', (byte)'n', (byte)'a', (byte)'p', (byte)'/', (byte)'l', (byte)'o', (byte)'a', (byte)'d', 0,
                (byte)',', (byte)'i', 0, 0,
                0x00, 0x00, 0x01, 0x02,
            }, new OscMessage("/-snap/load", 258).GetBytes());

            Assert.Equal(new byte[]
            {
                (byte)'/', (byte)'m', (byte)'e', (byte)'t', (byte)'e', (byte)'r', (byte)'s', 0,
                (byte)',', (byte)'s', 0, 0,
                (byte)'/', (byte)'m', (byte)'e', (byte)'t', (byte)'e', (byte)'r', (byte)'s', (byte)'/', (byte)'2', 0, 0, 0,
            }, new OscMessage("/meters", "/meters/2").GetBytes());
        }

        [Fact]
        public void APacketWithABlobIsReadBackIntoItsAddressAndArguments()
        {
            // The blob is a big-endian length of 5, its five bytes, then three zeros to reach 8;
            // 0xFFFFFFFE reads back as -2.
            byte[] packet =
            {
                (byte)'/', (byte)'m', (byte)'e', (byte)'t', (byte)'e', (byte)'r', (byte)'s', (byte)'/', (byte)'2', 0, 0, 0,
                (byte)',', (byte)'b', (byte)'i', 0,
                0x00, 0x00, 0x00, 0x05, 0x00, 0xB0, 0x10, 0xA0, 0xFF, 0, 0, 0,
                0xFF, 0xFF, 0xFF, 0xFE,
            };

            var message = (OscMessage)OscPacket.GetPacket(packet);

            Assert.Equal("/meters/2", message.Address);
            Assert.Equal(2, message.Arguments.Count);
            Assert.Equal(new byte[] { 0x00, 0xB0, 0x10, 0xA0, 0xFF }, (byte[])message.Arguments[0]);
            Assert.Equal(-2, message.Arguments[1]);
        }
    }
}
