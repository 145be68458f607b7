/*
 * Declares HandleOscPacket, a void delegate type receiving one OscPacket instance.
 */
namespace SharpOSC
{
    public delegate void HandleOscPacket(OscPacket packet);
}
