using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using HidSharp;
using HidSharp.Reports;

namespace Daldevel.Protocols.Core.Fido2;

// A CTAP2 authenticator on a HID device: authenticatorGetAssertion and the PIN/UV auth token of
// authenticatorClientPIN with PIN/UV auth protocol 2, their requests and replies in CTAP2 canonical CBOR.
internal class Ctap2Client : IDisposable
{
    private const byte GetAssertion = 0x02;
    private const byte ClientPin = 0x06;
    private const byte GetKeyAgreement = 0x02;
    private const byte GetPinUvAuthTokenUsingPinWithPermissions = 0x09;
    private const int FidoUsagePage = 0xF1D0;
    private const int UserActionTimeoutMs = 30000;

    private readonly CtapHidTransport transport;
    private readonly Upper upper;

    // The devices looked through for authenticators; the system's HID devices when not set.
    internal static DeviceList? Devices { get; set; }

    private Ctap2Client(CtapHidTransport transport, Upper upper)
    {
        this.transport = transport;
        this.upper = upper;
    }

    public void Dispose() => transport.Dispose();

    // The HID devices whose report descriptor has a top-level collection of the FIDO usage page.
    public static IReadOnlyList<HidDevice> DiscoverDevices()
    {
        return (Devices ?? DeviceList.Local).GetHidDevices().Where(IsFido).ToList();
    }

    private static bool IsFido(HidDevice device)
    {
        try
        {
            return device.GetReportDescriptor().DeviceItems
                .Any(item => item.Usages.GetAllValues().Any(usage => usage >> 16 == FidoUsagePage));
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static async Task<Ctap2Client> OpenAsync(HidDevice device, Upper upper, CancellationToken cancellationToken = default)
    {
        var transport = new CtapHidTransport(device, upper);
        try
        {
            await transport.InitializeAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            transport.Dispose();
            throw;
        }

        if (upper.VerboseLevel > 1)
        {
            upper.LogVerbose($"FIDO2 device: {device.GetProductName()}");
        }

        return new Ctap2Client(transport, upper);
    }

    // Protocol 2 authenticates with the whole HMAC-SHA-256 of the message under the PIN/UV auth token.
    public static byte[] ComputePinUvAuthParam(byte[] token, byte[] data) => HMACSHA256.HashData(token, data);

    public async Task<(CtapErrorCode, AssertionResponse?)> GetAssertionAsync(string rpId, ReadOnlyMemory<byte> clientDataHash,
        PublicKeyCredentialDescriptor[] allowList, AuthenticatorOptions options, byte[]? pinUvAuthParam = null,
        int pinUvAuthProtocol = 2, CancellationToken cancellationToken = default)
    {
        var request = new Dictionary<int, object>
        {
            [1] = rpId,
            [2] = clientDataHash.ToArray(),
        };

        if (allowList.Length > 0)
        {
            request[3] = allowList.Select(c =>
            {
                var descriptor = new Dictionary<string, object> { ["type"] = c.Type, ["id"] = c.Id };
                if (c.Transports != null)
                {
                    descriptor["transports"] = c.Transports;
                }
                return descriptor;
            }).ToArray();
        }

        var optionMap = new Dictionary<string, object>();
        if (options.UserPresence is bool up)
        {
            optionMap["up"] = up;
        }
        if (options.UserVerification is bool uv)
        {
            optionMap["uv"] = uv;
        }
        if (optionMap.Count > 0)
        {
            request[5] = optionMap;
        }

        if (pinUvAuthParam != null)
        {
            request[6] = pinUvAuthParam;
            request[7] = pinUvAuthProtocol;
        }

        var (error, reply) = await SendAsync(GetAssertion, request, UserActionTimeoutMs, cancellationToken).ConfigureAwait(false);
        if (error != CtapErrorCode.Ok)
        {
            return (error, null);
        }

        if (reply == null || reply.GetValueOrDefault(2) is not byte[] authData || authData.Length < 37
            || reply.GetValueOrDefault(3) is not byte[] signature)
        {
            upper.LogMessage("FIDO2 assertion without authenticator data or signature");
            return (CtapErrorCode.InvalidCbor, null);
        }

        var counter = BinaryPrimitives.ReadInt32BigEndian(authData.AsSpan(33, 4));
        return (CtapErrorCode.Ok, new AssertionResponse(signature, counter, authData[32]));
    }

    // The PIN/UV auth token for these permissions and this relying party: the PIN hash goes encrypted under the
    // secret shared with the authenticator's key agreement key, and the token comes back encrypted under it.
    public async Task<(CtapErrorCode, byte[]?)> GetPinTokenAsync(string pin, int permissions, string rpId,
        CancellationToken cancellationToken = default)
    {
        var (error, reply) = await SendAsync(ClientPin, new Dictionary<int, object>
        {
            [1] = 2,
            [2] = GetKeyAgreement
        }, UserActionTimeoutMs, cancellationToken).ConfigureAwait(false);

        if (error != CtapErrorCode.Ok)
        {
            return (error, null);
        }

        if (reply?.GetValueOrDefault(1) is not Dictionary<int, object> keyAgreement)
        {
            upper.LogMessage("FIDO2 key agreement missing");
            return (CtapErrorCode.InvalidCbor, null);
        }

        var response = new KeyAgreementResponse(keyAgreement);
        var protocol = new PinUvAuthProtocol2();
        protocol.EstablishSharedSecret(response.KeyAgreement);

        (error, reply) = await SendAsync(ClientPin, new Dictionary<int, object>
        {
            [1] = 2,
            [2] = GetPinUvAuthTokenUsingPinWithPermissions,
            [3] = protocol.GetPublicKeyCose(),
            [6] = protocol.Encrypt(PinUvAuthProtocol2.HashPin(pin)),
            [9] = permissions,
            [10] = rpId
        }, UserActionTimeoutMs, cancellationToken).ConfigureAwait(false);

        if (error != CtapErrorCode.Ok)
        {
            return (error, null);
        }

        if (reply?.GetValueOrDefault(2) is not byte[] encryptedToken)
        {
            upper.LogMessage("FIDO2 PIN token missing");
            return (CtapErrorCode.InvalidCbor, null);
        }

        return (CtapErrorCode.Ok, protocol.Decrypt(encryptedToken));
    }

    // One CTAP2 command over CTAPHID_CBOR: the command byte and its parameters; the reply's status and parameters.
    private async Task<(CtapErrorCode, Dictionary<int, object>?)> SendAsync(byte command, Dictionary<int, object> parameters,
        int timeoutMs, CancellationToken cancellationToken)
    {
        var writer = new CborWriter(CborConformanceMode.Ctap2Canonical);
        WriteValue(writer, parameters);
        var request = new byte[writer.BytesWritten + 1];
        request[0] = command;
        writer.Encode(request.AsSpan(1));

        if (upper.VerboseLevel > 2)
        {
            upper.LogVerbose($"CTAP2 request 0x{command:X2}: {Convert.ToHexString(request)}");
        }

        var reply = await transport.SendCommandAsync(CtapHidCommand.Cbor, request, timeoutMs, cancellationToken).ConfigureAwait(false);
        if (reply.Length == 0)
        {
            return (CtapErrorCode.InvalidLength, null);
        }

        var status = (CtapErrorCode)reply[0];
        if (status != CtapErrorCode.Ok || reply.Length == 1)
        {
            return (status, null);
        }

        var reader = new CborReader(reply.AsMemory(1), CborConformanceMode.Lax);
        return (status, ReadValue(reader) as Dictionary<int, object>);
    }

    private static void WriteValue(CborWriter writer, object value)
    {
        switch (value)
        {
            case bool b:
                writer.WriteBoolean(b);
                break;
            case int or long or byte:
                writer.WriteInt64(Convert.ToInt64(value));
                break;
            case string s:
                writer.WriteTextString(s);
                break;
            case byte[] bytes:
                writer.WriteByteString(bytes);
                break;
            case Dictionary<int, object> map:
                writer.WriteStartMap(map.Count);
                foreach (var (key, item) in map)
                {
                    writer.WriteInt32(key);
                    WriteValue(writer, item);
                }
                writer.WriteEndMap();
                break;
            case Dictionary<string, object> map:
                writer.WriteStartMap(map.Count);
                foreach (var (key, item) in map)
                {
                    writer.WriteTextString(key);
                    WriteValue(writer, item);
                }
                writer.WriteEndMap();
                break;
            case System.Collections.IList list:
                writer.WriteStartArray(list.Count);
                foreach (var item in list)
                {
                    WriteValue(writer, item!);
                }
                writer.WriteEndArray();
                break;
            default:
                throw new ArgumentException($"No CBOR form for {value.GetType()}");
        }
    }

    // Maps keyed by integers or by text, arrays, integers (int where they fit), byte and text strings, booleans.
    private static object? ReadValue(CborReader reader)
    {
        switch (reader.PeekState())
        {
            case CborReaderState.StartMap:
            {
                var count = reader.ReadStartMap();
                var isIntegerKeys = reader.PeekState() is CborReaderState.UnsignedInteger or CborReaderState.NegativeInteger;
                var intMap = new Dictionary<int, object>();
                var textMap = new Dictionary<string, object>();
                while (reader.PeekState() != CborReaderState.EndMap)
                {
                    if (isIntegerKeys)
                    {
                        var key = reader.ReadInt32();
                        intMap[key] = ReadValue(reader)!;
                    }
                    else
                    {
                        var key = reader.ReadTextString();
                        textMap[key] = ReadValue(reader)!;
                    }
                }
                reader.ReadEndMap();
                return isIntegerKeys || count == 0 ? intMap : textMap;
            }
            case CborReaderState.StartArray:
            {
                var list = new List<object?>();
                reader.ReadStartArray();
                while (reader.PeekState() != CborReaderState.EndArray)
                {
                    list.Add(ReadValue(reader));
                }
                reader.ReadEndArray();
                return list.ToArray();
            }
            case CborReaderState.UnsignedInteger:
            case CborReaderState.NegativeInteger:
            {
                var number = reader.ReadInt64();
                return number is >= int.MinValue and <= int.MaxValue ? (int)number : number;
            }
            case CborReaderState.ByteString:
                return reader.ReadByteString();
            case CborReaderState.TextString:
                return reader.ReadTextString();
            case CborReaderState.Boolean:
                return reader.ReadBoolean();
            case CborReaderState.Null:
                reader.ReadNull();
                return null;
            default:
                reader.SkipValue();
                return null;
        }
    }
}
