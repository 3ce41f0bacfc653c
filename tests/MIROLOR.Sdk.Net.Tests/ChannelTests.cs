/*
 * Checks the encrypted channel from both ends. A UdpChannel sends a heartbeat to a bare UDP
 * socket, and a plain Channel set up as the server, with the two keys swapped, opens that datagram
 * and seals the answers sent back. The other tests pin a heartbeat's exact bytes, read an audio
 * DTO from fixed positional MessagePack, and step a sequence window through repeats, reordering
 * and a jump.
 */
using System.Net;
using System.Net.Sockets;

using MIROLOR.Sdk.Net.Core.Networking;
using MIROLOR.Sdk.Net.Core.Networking.Crypto;
using MIROLOR.Sdk.Net.Core.Networking.Protocol;
using MIROLOR.Sdk.Net.Core.Voice.Protocol;

using Nerdbank.MessagePack;

namespace MIROLOR.Sdk.Net.Tests;

public class ChannelTests
{
    private static readonly byte[] KeyA = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
    private static readonly byte[] KeyB = Enumerable.Range(100, 32).Select(i => (byte)i).ToArray();

    /// <summary>
    /// The server side seals with the key the client opens with, and the reverse, so each end can
    /// open what the other sealed.
    /// </summary>
    private static Channel ServerSide(string tag) => Configure(new Channel(), tag, transmit: KeyB, receive: KeyA);

    private static T Configure<T>(T channel, string tag, byte[] transmit, byte[] receive) where T : Channel
    {
        channel.SetChannelConfig(new ChannelConfig { ChannelTag = tag, AeadTransmitKey = transmit, AeadReceiveKey = receive });
        return channel;
    }

    [Fact]
    public async Task DatagramIsDecryptedBackAndReplayedOrForeignTagIsRefused()
    {
        using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)server.Client.LocalEndPoint!).Port;
        using var client = Configure(new UdpChannel(), "TAG", transmit: KeyA, receive: KeyB);
        var received = new List<string>();
        // Each heartbeat the client accepts adds its callsign here, so the final list holds one
        // entry per accepted datagram.
        client.RegisterDtoHandler("H", data => received.Add(new MessagePackSerializer().Deserialize<Heartbeat>(data)!.Callsign));
        client.SetAddress($"127.0.0.1:{port}");
        Assert.True(client.Open());

        client.SendDto(new Heartbeat { Callsign = "AB12" });
        // The wait is bounded so that a datagram that never arrives fails the test instead of
        // hanging it.
        var datagram = await server.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5));
        using var serverChannel = ServerSide("TAG");
        Assert.True(serverChannel.Decapsulate(datagram.Buffer, datagram.Buffer.Length, out var tag, out _, out var mode, out var name, out var dto));
        Assert.Equal(("TAG", CryptoDtoMode.ChaCha20Poly1305, "H"), (tag, mode, name));
        Assert.Equal("AB12", new MessagePackSerializer().Deserialize<Heartbeat>(dto)!.Callsign);

        // The server answers with the same DTO: once, again (a replay), and under a foreign tag.
        var buffer = new byte[512];
        // The answer is sealed with sequence 1. The foreign one below uses sequence 2 under
        // another tag but the same keys, so the keys alone would still open it.
        var length = serverChannel.Encapsulate(buffer, buffer.Length, 1, CryptoDtoMode.ChaCha20Poly1305, new Heartbeat { Callsign = "SRV1" });
        using var foreign = ServerSide("OTHER");
        var foreignBuffer = new byte[512];
        var foreignLength = foreign.Encapsulate(foreignBuffer, foreignBuffer.Length, 2, CryptoDtoMode.ChaCha20Poly1305, new Heartbeat { Callsign = "BAD1" });
        await server.SendAsync(buffer.AsMemory(0, length), datagram.RemoteEndPoint);
        await server.SendAsync(buffer.AsMemory(0, length), datagram.RemoteEndPoint);
        await server.SendAsync(foreignBuffer.AsMemory(0, foreignLength), datagram.RemoteEndPoint);

        // The fixed pause gives the client's receive loop time to handle all three datagrams
        // before the list is read.
        await Task.Delay(500);
        Assert.Equal(["SRV1"], received);
    }

    [Fact]
    public void HeartbeatDatagramHasTheWireLayout()
    {
        // [u16 LE header length][header: MessagePack [tag, seq, mode]][ChaCha20-Poly1305 body + tag]
        using var channel = Configure(new Channel(), "TAG", transmit: KeyA, receive: KeyB);
        var buffer = new byte[256];
        var length = channel.Encapsulate(buffer, buffer.Length, 1, CryptoDtoMode.ChaCha20Poly1305, new Heartbeat { Callsign = "AB12" });
        // The whole datagram is pinned, so any change to the header encoding, the nonce, the key
        // in use or the DTO encoding breaks this assertion.
        Assert.Equal("070093A354414701029E57BB59B5BB0B596B879C3A487375AD818F87CE2B844E7752274C", Convert.ToHexString(buffer, 0, length));
    }

    [Fact]
    public void AudioRxDtoReadsThePositionalLayout()
    {
        var bytes = Convert.FromHexString("95A458593334" + "09" + "C403010203" + "C3" + "9193" + "00" + "CE0751C780" + "CB3FE8000000000000");
        // Fields are read by position, so the values asserted below depend on their order in the
        // array, not on any names.
        var dto = new MessagePackSerializer().Deserialize<AudioRxDto>(bytes)!;
        Assert.Equal(("XY34", 9u, true), (dto.Callsign, dto.SequenceCounter, dto.LastPacket));
        Assert.Equal([1, 2, 3], dto.Audio);
        Assert.Equal((0u, 122_800_000u, 0.75), (dto.Transceivers[0].Id, dto.Transceivers[0].Frequency, dto.Transceivers[0].DistanceRatio));
    }

    [Fact]
    public void SequenceWindowRefusesRepeatsAndOldSequences()
    {
        var test = new SequenceTest(0, 10);
        Assert.Equal(ReceiveOutcome.OK, test.Received(0));
        Assert.Equal(ReceiveOutcome.Before, test.Received(0));
        Assert.Equal(ReceiveOutcome.OK, test.Received(5));
        Assert.Equal(ReceiveOutcome.Before, test.Received(5));
        // 3 is below the highest sequence seen so far, 5, but was never received, so it is still
        // accepted.
        Assert.Equal(ReceiveOutcome.OK, test.Received(3));
        // Far ahead: the window jumps, and everything behind it is old.
        Assert.Equal(ReceiveOutcome.Overflow, test.Received(100));
        // 4 was never received either, but it now lies behind the window that jumped to 100.
        Assert.Equal(ReceiveOutcome.Before, test.Received(4));
        Assert.Equal(ReceiveOutcome.OK, test.Received(101));

        // The first sequence comes last, after the whole window: the window moves past all of
        // them, so the last one again is still a repeat.
        var late = new SequenceTest(0, 10);
        for (ulong sequence = 1; sequence <= 10; sequence++)
            Assert.Equal(ReceiveOutcome.OK, late.Received(sequence));
        Assert.Equal(ReceiveOutcome.OK, late.Received(0));
        Assert.Equal(ReceiveOutcome.Before, late.Received(10));
    }
}
