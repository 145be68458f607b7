/*
 * Declares HandleBytePacket, a void delegate type receiving one byte array packet.
 */
namespace SharpOSC
{
    public delegate void HandleBytePacket(byte[] packet);
}
