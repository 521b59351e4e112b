// Stand-in for the network time server (NTP): answers each request on a UDP port of 127.0.0.1 with a server packet whose timestamps are this machine's clock.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Backend;

static class Ntp
{
    static readonly DateTime Era = new(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Serves until the process ends; a port already taken is reported and the rest of the backend goes on.</summary>
    internal static async Task Serve(int port)
    {
        UdpClient udp;
        try
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }
        catch (SocketException e)
        {
            Console.Error.WriteLine($"NTP: UDP port {port}: {e.Message}");
            return;
        }
        Console.WriteLine($"NTP: listening on udp://127.0.0.1:{port}");
        while (true)
        {
            var request = await udp.ReceiveAsync();
            if (request.Buffer.Length < 48)
            {
                continue;
            }
            var received = DateTime.UtcNow;
            var reply = new byte[48];
            reply[0] = (byte)((request.Buffer[0] & 0x38) | 4);    // no leap warning, the client's version, mode 4 (server)
            reply[1] = 1;                                        // stratum 1: its own clock is the reference
            reply[2] = request.Buffer[2];                        // the client's poll interval
            reply[3] = unchecked((byte)-20);                     // precision about a microsecond
            "LOCL"u8.CopyTo(reply.AsSpan(12));                   // reference id of a local clock
            Stamp(reply, 16, received);                          // reference time
            Array.Copy(request.Buffer, 40, reply, 24, 8);        // originate: the client's transmit time
            Stamp(reply, 32, received);                          // receive time
            Stamp(reply, 40, DateTime.UtcNow);                   // transmit time
            await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
        }
    }

    /// <summary>Writes a time as NTP's 64-bit timestamp: seconds since 1900 and the fraction of a second, big-endian.</summary>
    static void Stamp(byte[] packet, int at, DateTime time)
    {
        var ticks = (time - Era).Ticks;
        var seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
        var fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
        var value = seconds << 32 | fraction;
        for (var i = 0; i < 8; i++)
        {
            packet[at + i] = (byte)(value >> (56 - 8 * i));
        }
    }
}
