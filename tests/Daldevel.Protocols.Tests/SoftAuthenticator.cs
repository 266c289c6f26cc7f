using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Formats.Cbor;
using System.Security.Cryptography;
using System.Text;
using HidSharp;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Daldevel.Protocols.Tests;

// The tests' FIDO2 authenticator (no device nor uhid can be had here): a HID device with 64-byte reports that
// answers CTAPHID and CTAP2 (getAssertion, clientPIN with PIN/UV auth protocol 2) with a software key. A key handle
// is the algorithm's number and the private key, as stubs/SecurityKeyProvider makes them for ssh-keygen. It holds
// the client to the rules: framing, canonical CBOR, the PIN hash and the auth param; each request is recorded.
public sealed class SoftAuthenticator : HidDevice
{
    public string? Pin { get; init; }
    public bool IsUvRequired { get; init; }
    // A security key that made none of the credentials.
    public bool IsForeign { get; init; }
    public int PinRetries { get; private set; } = 8;
    public readonly List<(byte Command, Dictionary<object, object?> Parameters)> Requests = new();
    public readonly List<byte[]> Reports = new();

    private readonly ECDiffieHellman agreementKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
    private byte[]? token;
    private string? tokenRpId;
    private int wrongPins;
    private uint counter;
    private uint nextChannel = 0x1000;

    // Usage page 0xF1D0 (FIDO), usage CTAPHID: 64-byte input and output reports.
    private static readonly byte[] Descriptor = Convert.FromHexString(
        "06D0F10901A101092015002600FF75089540810209211500" + "2600FF750895409102C0");

    public override string DevicePath => "soft-fido";
    public override int ProductID => 1;
    public override int VendorID => 0xF1D0;
    public override int ReleaseNumberBcd => 0x100;
    public override int GetMaxInputReportLength() => 65;
    public override int GetMaxOutputReportLength() => 65;
    public override int GetMaxFeatureReportLength() => 0;
    public override byte[] GetRawReportDescriptor() => Descriptor;
    public override string GetFileSystemName() => DevicePath;
    public override string GetFriendlyName() => "Soft FIDO2";
    public override string GetManufacturer(GetStringFlags flags) => "tests";
    public override string GetProductName(GetStringFlags flags) => "Soft FIDO2";
    public override string GetSerialNumber(GetStringFlags flags) => "1";

    protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => new Stream(this);

    // One whole CTAPHID message: its reply, framed on the same channel.
    private IEnumerable<byte[]> Answer(uint channel, byte command, byte[] data)
    {
        byte replyCommand = command;
        byte[] reply;
        if (command == 0x86)
        {
            Assert(channel == 0xFFFFFFFF && data.Length == 8, "INIT on the broadcast channel with an 8-byte nonce");
            reply = new byte[17];
            data.CopyTo(reply, 0);
            BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(8), nextChannel++);
            reply[12] = 2;
            reply[16] = 0x04;
        }
        else if (command == 0x90)
        {
            Assert(channel != 0xFFFFFFFF && channel < nextChannel, "CBOR on an allocated channel");
            reply = Cbor(data[0], data[1..]);
        }
        else
        {
            replyCommand = 0xBF;
            reply = [0x01];
        }

        var packet = new byte[65];
        BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(1), channel);
        if (command == 0x90 && data[0] == 0x02)
        {
            // KEEPALIVE while waiting for the touch
            packet[5] = 0xBB;
            packet[7] = 1;
            packet[8] = 2;
            yield return packet.ToArray();
        }

        packet[5] = replyCommand;
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(6), (ushort)reply.Length);
        var sent = Math.Min(57, reply.Length);
        reply.AsSpan(0, sent).CopyTo(packet.AsSpan(8));
        yield return packet;
        for (byte seq = 0; sent < reply.Length; seq++)
        {
            packet = new byte[65];
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(1), channel);
            packet[5] = seq;
            var count = Math.Min(59, reply.Length - sent);
            reply.AsSpan(sent, count).CopyTo(packet.AsSpan(6));
            sent += count;
            yield return packet;
        }
    }

    private byte[] Cbor(byte command, byte[] cbor)
    {
        var reader = new CborReader(cbor, CborConformanceMode.Ctap2Canonical);
        var request = (Dictionary<object, object?>)Read(reader)!;
        Assert(reader.BytesRemaining == 0, "one CBOR map a request");
        Requests.Add((command, request));

        var (status, reply) = command switch
        {
            0x06 => ClientPin(request),
            0x02 => GetAssertion(request),
            _ => (0x01, null)
        };

        if (reply == null)
        {
            return [(byte)status];
        }

        var writer = new CborWriter(CborConformanceMode.Ctap2Canonical);
        Write(writer, reply);
        return [(byte)status, .. writer.Encode()];
    }

    private (int, object?) ClientPin(Dictionary<object, object?> request)
    {
        Assert(request[1L] is 2L, "PIN/UV auth protocol 2");
        switch (request[2L])
        {
            case 2L:
                var point = agreementKey.ExportParameters(false).Q;
                return (0, new Dictionary<object, object?>
                {
                    [1L] = new Dictionary<object, object?> { [1L] = 2L, [3L] = -25L, [-1L] = 1L, [-2L] = point.X, [-3L] = point.Y }
                });
            case 9L:
                var platform = (Dictionary<object, object?>)request[3L]!;
                Assert(platform[1L] is 2L && platform[3L] is -25L && platform[-1L] is 1L, "a P-256 ECDH-ES+HKDF-256 COSE key");
                using (var other = ECDiffieHellman.Create(new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = (byte[])platform[-2L]!, Y = (byte[])platform[-3L]! }
                }))
                {
                    var z = agreementKey.DeriveRawSecretAgreement(other.PublicKey);
                    var aesKey = HKDF.DeriveKey(HashAlgorithmName.SHA256, z, 32, new byte[32], Encoding.ASCII.GetBytes("CTAP2 AES key"));
                    var pinHashEnc = (byte[])request[6L]!;
                    Assert(pinHashEnc.Length == 32, "pinHashEnc is the IV and one block");
                    using var aes = Aes.Create();
                    aes.Key = aesKey;
                    var pinHash = aes.DecryptCbc(pinHashEnc[16..], pinHashEnc[..16], PaddingMode.None);
                    Assert((request[9L] is long permissions) && (permissions & 0x02) != 0 && request[10L] is string,
                        "the getAssertion permission and an RP ID");
                    if (!pinHash.SequenceEqual(SHA256.HashData(Encoding.UTF8.GetBytes(Pin ?? ""))[..16]))
                    {
                        PinRetries--;
                        return (++wrongPins >= 3 ? 0x34 : 0x31, null);
                    }

                    wrongPins = 0;
                    token = RandomNumberGenerator.GetBytes(32);
                    tokenRpId = (string)request[10L]!;
                    var iv = RandomNumberGenerator.GetBytes(16);
                    return (0, new Dictionary<object, object?> { [2L] = iv.Concat(aes.EncryptCbc(token, iv, PaddingMode.None)).ToArray() });
                }
            default:
                return (0x2B, null);
        }
    }

    private (int, object?) GetAssertion(Dictionary<object, object?> request)
    {
        var rpId = (string)request[1L]!;
        var clientDataHash = (byte[])request[2L]!;
        Assert(clientDataHash.Length == 32, "a SHA-256 client data hash");
        var options = request.GetValueOrDefault(5L) as Dictionary<object, object?> ?? new();
        var flags = (byte)(options.GetValueOrDefault("up") is false ? 0 : 0x01);
        if (request.GetValueOrDefault(6L) is byte[] param)
        {
            Assert(request[7L] is 2L, "the auth param of protocol 2");
            if (token == null || tokenRpId != rpId || !param.SequenceEqual(HMACSHA256.HashData(token, clientDataHash)))
            {
                return (0x33, null);
            }

            flags |= 0x04;
        }

        var credential = request.GetValueOrDefault(3L) is object[] { Length: > 0 } list ? (Dictionary<object, object?>)list[0]! : null;
        var keyHandle = credential?["id"] as byte[];
        if (keyHandle is not { Length: 33 } || keyHandle[0] > 1 || IsForeign || IsUvRequired && (flags & 0x04) == 0)
        {
            return (0x2E, null);
        }

        var authData = new byte[37];
        SHA256.HashData(Encoding.UTF8.GetBytes(rpId)).CopyTo(authData, 0);
        authData[32] = flags;
        BinaryPrimitives.WriteUInt32BigEndian(authData.AsSpan(33), ++counter);
        var message = authData.Concat(clientDataHash).ToArray();
        byte[] signature;
        if (keyHandle[0] == 0)
        {
            using var ecdsa = ECDsa.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, D = keyHandle[1..] });
            signature = ecdsa.SignData(message, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        }
        else
        {
            var signer = new Ed25519Signer();
            signer.Init(true, new Ed25519PrivateKeyParameters(keyHandle, 1));
            signer.BlockUpdate(message, 0, message.Length);
            signature = signer.GenerateSignature();
        }

        return (0, new Dictionary<object, object?>
        {
            [1L] = new Dictionary<object, object?> { ["id"] = keyHandle, ["type"] = "public-key" },
            [2L] = authData,
            [3L] = signature
        });
    }

    private static void Assert(bool condition, string rule)
    {
        if (!condition)
        {
            throw new InvalidDataException("CTAP rule broken: " + rule);
        }
    }

    private static object? Read(CborReader reader)
    {
        switch (reader.PeekState())
        {
            case CborReaderState.StartMap:
                var map = new Dictionary<object, object?>();
                reader.ReadStartMap();
                while (reader.PeekState() != CborReaderState.EndMap)
                {
                    map[Read(reader)!] = Read(reader);
                }
                reader.ReadEndMap();
                return map;
            case CborReaderState.StartArray:
                var list = new List<object?>();
                reader.ReadStartArray();
                while (reader.PeekState() != CborReaderState.EndArray)
                {
                    list.Add(Read(reader));
                }
                reader.ReadEndArray();
                return list.ToArray();
            case CborReaderState.UnsignedInteger or CborReaderState.NegativeInteger:
                return reader.ReadInt64();
            case CborReaderState.ByteString:
                return reader.ReadByteString();
            case CborReaderState.TextString:
                return reader.ReadTextString();
            case CborReaderState.Boolean:
                return reader.ReadBoolean();
            default:
                throw new InvalidDataException("CTAP rule broken: unexpected CBOR " + reader.PeekState());
        }
    }

    private static void Write(CborWriter writer, object? value)
    {
        switch (value)
        {
            case Dictionary<object, object?> map:
                writer.WriteStartMap(map.Count);
                foreach (var (key, item) in map)
                {
                    Write(writer, key);
                    Write(writer, item);
                }
                writer.WriteEndMap();
                break;
            case long number:
                writer.WriteInt64(number);
                break;
            case byte[] bytes:
                writer.WriteByteString(bytes);
                break;
            case string text:
                writer.WriteTextString(text);
                break;
        }
    }

    // The device's side of the HID reports: output reports in, input reports out.
    private sealed class Stream(SoftAuthenticator device) : HidStream(device)
    {
        private readonly BlockingCollection<byte[]> input = new();
        private byte[]? message;
        private int received;
        private uint channel;
        private byte command;
        private byte sequence;

        public override int ReadTimeout { get; set; } = 10000;
        public override int WriteTimeout { get; set; } = 10000;

        public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!input.TryTake(out var report, ReadTimeout))
            {
                throw new TimeoutException();
            }

            report.AsSpan(0, Math.Min(count, report.Length)).CopyTo(buffer.AsSpan(offset));
            return Math.Min(count, report.Length);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            Task.Run(() => Read(buffer, offset, count), cancellationToken);

        public override void Write(byte[] buffer, int offset, int count)
        {
            var report = buffer.AsSpan(offset, count).ToArray();
            lock (device.Reports)
            {
                device.Reports.Add(report);
            }

            Assert(count == 65 && report[0] == 0, "a 64-byte report after report ID 0");
            var packetChannel = BinaryPrimitives.ReadUInt32BigEndian(report.AsSpan(1));
            if ((report[5] & 0x80) != 0)
            {
                Assert(message == null, "no new message before the last one is whole");
                channel = packetChannel;
                command = report[5];
                message = new byte[BinaryPrimitives.ReadUInt16BigEndian(report.AsSpan(6))];
                received = Math.Min(57, message.Length);
                report.AsSpan(8, received).CopyTo(message);
                sequence = 0;
            }
            else
            {
                Assert(message != null && packetChannel == channel && report[5] == sequence++, "continuation in sequence on the channel");
                var count2 = Math.Min(59, message!.Length - received);
                report.AsSpan(6, count2).CopyTo(message.AsSpan(received));
                received += count2;
            }

            if (received == message.Length)
            {
                var whole = message;
                message = null;
                foreach (var reply in device.Answer(channel, command, whole))
                {
                    input.Add(reply);
                }
            }
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            Write(buffer, offset, count);
            return Task.CompletedTask;
        }
    }
}

// The devices that Ctap2Client looks through, instead of the system's.
public sealed class SoftDeviceList(params Device[] devices) : DeviceList
{
    public override bool AreDriversBeingInstalled => false;
    public override IEnumerable<Device> GetAllDevices() => devices;
}
