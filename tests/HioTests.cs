/*
 * Exercises Hio and HioSharedMemory over the loopback TCP and file channels of Module1. On the
 * serial side, a TcpClient plays the unit; on the shared side, a file the test writes plays the
 * memory the unit offers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using hio_pc;
using Xunit;

// The tests set the stand-in's settings in the environment, which the whole process shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HioTests
{
    [Fact]
    public unsafe void SerialChannelCarriesDataBothWaysOnceTheUnitConnects()
    {
        // Port 0 lets the system pick a free port. The port is freed at once, and CTR_HIO_PORT is
        // set 3 below it, so that channel 3, at base plus 3, lands on it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("CTR_HIO_PORT", (port - 3).ToString());
        byte[] sent = Encoding.ASCII.GetBytes("ping");
        // Larger than the 1024-byte read buffer, whose end must not be copied past.
        byte[] received = new byte[1100];
        using (var hio = new Hio())
        using (var other = new Hio())
        {
            fixed (byte* s = sent, r = received)
            {
                // Before Connect there is no channel, so writing and reading are expected to fail.
                Assert.False(hio.Write(s, 4, 0));
                Assert.False(hio.Read(r, 4, 0));
                Assert.True(hio.Connect(3, 3));
                // A second Hio on the same channel is expected to fail while the first holds its
                // port.
                Assert.False(other.Connect(3, 3));
                hio.Update();
                // No client has dialed in yet, so Update leaves the channel unconnected.
                Assert.False(hio.IsConnect());
                using (var unit = new TcpClient("127.0.0.1", port))
                {
                    // The client's connection is picked up asynchronously, so Update and IsConnect
                    // repeat until it shows.
                    while (!hio.IsConnect())
                    {
                        hio.Update();
                    }
                    Assert.True(hio.Write(s, 4, 0));
                    byte[] arrived = new byte[4];
                    Assert.Equal(4, unit.GetStream().Read(arrived, 0, 4));
                    Assert.Equal("ping", Encoding.ASCII.GetString(arrived));

                    // Nothing is waiting yet, so a read fails, and fails again on a second try.
                    Assert.False(hio.Read(r, 1100, 0));
                    Assert.False(hio.Read(r, 1100, 0));
                    unit.GetStream().Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
                    // The unit's bytes reach the host asynchronously, so the read is retried until
                    // data arrives.
                    while (!hio.Read(r, 1100, 0))
                    {
                        Thread.Sleep(10);
                    }
                    Assert.Equal("pong", Encoding.ASCII.GetString(received, 0, 4));
                    // Bytes 1024 through 1099 (76 = 1100 - 1024) stay zero.
                    Assert.Equal(new byte[76], new ArraySegment<byte>(received, 1024, 76));
                }
            }
        }
    }

    [Fact]
    public unsafe void SharedMemoryChannelIsTheFileTheUnitOffers()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Environment.SetEnvironmentVariable("CTR_HIO_DIR", dir);
        byte[] sent = { 1, 2, 3 };
        byte[] received = new byte[3];
        using (var smem = new HioSharedMemory())
        {
            fixed (byte* s = sent, r = received)
            {
                // With no smem2 file offered, both connecting and writing fail.
                Assert.False(smem.Connect(2));
                Assert.False(smem.Write(s, 3, 10));
                // The unit offers 64 bytes, which GetSmemSize then reports.
                File.WriteAllBytes(Path.Combine(dir, "smem2"), new byte[64]);
                Assert.True(smem.Connect(2));
                Assert.Equal(64, smem.GetSmemSize());
                Assert.True(smem.Write(s, 3, 10));
                Assert.True(smem.Read(r, 3, 10));
            }
        }
        Assert.Equal(sent, received);
        // Offset 10 got the three bytes, and the slice from 9 shows the bytes on either side still
        // at zero.
        Assert.Equal(new byte[] { 0, 1, 2, 3, 0 }, new ArraySegment<byte>(File.ReadAllBytes(Path.Combine(dir, "smem2")), 9, 5));
    }
}
