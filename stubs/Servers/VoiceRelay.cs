// Stand-in for the UDP voice server. Each datagram is [u16 LE header length][header][body], the
// header a MessagePack array [channel tag, sequence, mode] and the body, in mode 2, the
// ChaCha20-Poly1305 ciphertext of [u16 name length][name][u16 DTO length][DTO] followed by its tag.
// It answers "H" with "HA" and relays each "AT" frame as "AR" to every other client that has a
// transceiver on a frequency the sender transmits on.
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

using MessagePack;

namespace Servers;

public sealed class VoiceRelay : BackgroundService
{
    public sealed record Transceiver(uint Id, uint Frequency, double LatDeg, double LonDeg, double HeightMslM);

    public sealed class Session(string callsign)
    {
        public string Callsign { get; } = callsign;
        public string ChannelTag { get; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        public byte[] ClientTransmitKey { get; } = RandomNumberGenerator.GetBytes(32);
        public byte[] ClientReceiveKey { get; } = RandomNumberGenerator.GetBytes(32);
        public Transceiver[] Transceivers { get; set; } = [];
        public string CrossCoupleGroups { get; set; } = "[]";
        public IPEndPoint? EndPoint { get; set; }
        public long SendSequence;
    }

    private readonly UdpClient _socket;
    private readonly ConcurrentDictionary<string, Session> _sessions = new();

    /// <summary>
    /// When false, heartbeats go unanswered, as from a voice server that stopped.
    /// </summary>
    public bool AnswerHeartbeats { get; set; } = true;

    public int Port => ((IPEndPoint)_socket.Client.LocalEndPoint!).Port;

    public VoiceRelay(int port)
    {
        _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
    }

    public Session Register(string callsign)
    {
        Remove(callsign);
        var session = new Session(callsign);
        _sessions[session.ChannelTag] = session;
        return session;
    }

    public void Remove(string callsign)
    {
        foreach (var session in _sessions.Values.Where(s => s.Callsign == callsign))
            _sessions.TryRemove(session.ChannelTag, out _);
    }

    public bool SetTransceivers(string callsign, Transceiver[] transceivers) => Update(callsign, s => s.Transceivers = transceivers);

    public bool SetCrossCoupleGroups(string callsign, string groups) => Update(callsign, s => s.CrossCoupleGroups = groups);

    private bool Update(string callsign, Action<Session> update)
    {
        var session = _sessions.Values.FirstOrDefault(s => s.Callsign == callsign);
        if (session is not null) update(session);
        return session is not null;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            UdpReceiveResult datagram;
            try
            {
                datagram = await _socket.ReceiveAsync(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (SocketException)
            {
                continue;
            }

            try
            {
                Handle(datagram.Buffer, datagram.RemoteEndPoint);
            }
            catch (Exception ex) when (ex is MessagePackSerializationException or CryptographicException or ArgumentException or EndOfStreamException)
            {
                // A malformed or forged datagram is dropped.
            }
        }
    }

    private void Handle(byte[] data, IPEndPoint from)
    {
        var headerLength = BinaryPrimitives.ReadUInt16LittleEndian(data);
        var reader = new MessagePackReader(data.AsMemory(2, headerLength));
        reader.ReadArrayHeader();
        var tag = reader.ReadString() ?? string.Empty;
        var sequence = reader.ReadUInt64();
        if (reader.ReadInt32() != 2 || !_sessions.TryGetValue(tag, out var session)) return;

        var body = data.AsSpan(2 + headerLength);
        var plain = new byte[body.Length - 16];
        using (var aead = new ChaCha20Poly1305(session.ClientTransmitKey))
            aead.Decrypt(Nonce(sequence), body[..^16], body[^16..], plain, data.AsSpan(0, 2 + headerLength));

        session.EndPoint = from;
        var nameLength = BinaryPrimitives.ReadUInt16LittleEndian(plain);
        var name = Encoding.UTF8.GetString(plain, 2, nameLength);
        var dto = plain.AsMemory(4 + nameLength, BinaryPrimitives.ReadUInt16LittleEndian(plain.AsSpan(2 + nameLength)));
        if (name == "H" && AnswerHeartbeats) Send(session, "HA", dto.Span);
        if (name == "AT") Relay(session, dto);
    }

    /// <summary>
    /// AT is [callsign, sequence, opus, last packet, [[transceiver id]...]]; AR adds the frequency
    /// and the distance ratio to each transceiver.
    /// </summary>
    private void Relay(Session sender, ReadOnlyMemory<byte> dto)
    {
        var reader = new MessagePackReader(dto);
        reader.ReadArrayHeader();
        var callsign = reader.ReadString();
        var sequence = reader.ReadInt64();
        var audio = reader.ReadBytes()?.ToArray() ?? [];
        var lastPacket = reader.ReadBoolean();
        var txIds = new HashSet<uint>();
        for (var count = reader.ReadArrayHeader(); count > 0; count--)
        {
            reader.ReadArrayHeader();
            txIds.Add(reader.ReadUInt32());
        }
        var transmitting = sender.Transceivers.Where(t => txIds.Contains(t.Id)).ToArray();

        foreach (var receiver in _sessions.Values.Where(s => s != sender && s.EndPoint is not null))
        {
            var heard = transmitting
                .Select(tx => (tx, rx: receiver.Transceivers.FirstOrDefault(rx => rx.Frequency == tx.Frequency)))
                .Where(pair => pair.rx is not null)
                .ToArray();
            if (heard.Length == 0) continue;

            var buffer = new ArrayBufferWriter<byte>();
            var writer = new MessagePackWriter(buffer);
            writer.WriteArrayHeader(5);
            writer.Write(callsign);
            writer.Write((uint)sequence);
            writer.Write(audio);
            writer.Write(lastPacket);
            writer.WriteArrayHeader(heard.Length);
            foreach (var (tx, rx) in heard)
            {
                writer.WriteArrayHeader(3);
                writer.Write(tx.Id);
                writer.Write(tx.Frequency);
                writer.Write(DistanceRatio(tx, rx!));
            }
            writer.Flush();
            Send(receiver, "AR", buffer.WrittenSpan);
        }
    }

    /// <summary>
    /// 1 at the same place, falling to 0 at the radio horizon of the two heights.
    /// </summary>
    private static double DistanceRatio(Transceiver a, Transceiver b)
    {
        static double Rad(double deg) => deg * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Rad(b.LatDeg - a.LatDeg) / 2), 2)
            + Math.Cos(Rad(a.LatDeg)) * Math.Cos(Rad(b.LatDeg)) * Math.Pow(Math.Sin(Rad(b.LonDeg - a.LonDeg) / 2), 2);
        var distanceKm = 2 * 6371 * Math.Asin(Math.Sqrt(h));
        var horizonKm = 4.12 * (Math.Sqrt(Math.Max(a.HeightMslM, 1)) + Math.Sqrt(Math.Max(b.HeightMslM, 1)));
        return Math.Clamp(1 - distanceKm / horizonKm, 0, 1);
    }

    private void Send(Session session, string name, ReadOnlySpan<byte> dto)
    {
        var sequence = (ulong)Interlocked.Increment(ref session.SendSequence);
        var header = new ArrayBufferWriter<byte>();
        var writer = new MessagePackWriter(header);
        writer.WriteArrayHeader(3);
        writer.Write(session.ChannelTag);
        writer.Write(sequence);
        writer.Write(2);
        writer.Flush();

        var nameBytes = Encoding.UTF8.GetBytes(name);
        var plain = new byte[4 + nameBytes.Length + dto.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(plain, (ushort)nameBytes.Length);
        nameBytes.CopyTo(plain, 2);
        BinaryPrimitives.WriteUInt16LittleEndian(plain.AsSpan(2 + nameBytes.Length), (ushort)dto.Length);
        dto.CopyTo(plain.AsSpan(4 + nameBytes.Length));

        var prefix = 2 + header.WrittenCount;
        var datagram = new byte[prefix + plain.Length + 16];
        BinaryPrimitives.WriteUInt16LittleEndian(datagram, (ushort)header.WrittenCount);
        header.WrittenSpan.CopyTo(datagram.AsSpan(2));
        using (var aead = new ChaCha20Poly1305(session.ClientReceiveKey))
            aead.Encrypt(Nonce(sequence), plain, datagram.AsSpan(prefix, plain.Length), datagram.AsSpan(prefix + plain.Length), datagram.AsSpan(0, prefix));
        _socket.Send(datagram, session.EndPoint);
    }

    private static byte[] Nonce(ulong sequence)
    {
        var nonce = new byte[12];
        BinaryPrimitives.WriteUInt64LittleEndian(nonce.AsSpan(4), sequence);
        return nonce;
    }

    public override void Dispose()
    {
        base.Dispose();
        _socket.Dispose();
    }
}
