// Stand-in for Yubico's OTP validation service (protocol 2.0), which can't be had here: GET /wsapi/2.0/verify for the
// keys registered with it (public id, private id and AES key) and one API client (id and base64 key). Each one-time
// password is decrypted and checked (CRC, private id) and must count above the last one seen from its key; the request
// and the answer are signed with the client's key (HMAC-SHA1).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace IntegrationStandIns;

public sealed class YubicoValidationServer(string clientId, string apiKey) : StandInServer
{
    private const string ModHex = "cbdefghijklnrtuv";

    private sealed class Key
    {
        public required byte[] PrivateId;
        public required byte[] AesKey;
        public int LastCounter = -1;
    }

    private readonly Dictionary<string, Key> keys = new();

    /// <summary>The validation address that the client's setting gives.</summary>
    public string VerifyUrl => Uri + "/wsapi/2.0/verify";

    public void AddKey(string publicId, string privateIdHex, string aesKeyHex)
    {
        lock (keys)
            keys[publicId] = new Key { PrivateId = Convert.FromHexString(privateIdHex), AesKey = Convert.FromHexString(aesKeyHex) };
    }

    protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        var (status, contentType, content) = Answer(request, body);
        Send(response, status, contentType, content);
    }

    private (int, string, string) Answer(HttpListenerRequest request, string body)
    {
        if (request.Url!.AbsolutePath != "/wsapi/2.0/verify")
            return (404, "text/plain", "");

        var query = HttpUtility.ParseQueryString(request.Url.Query);
        string otp = query["otp"] ?? "";
        string nonce = query["nonce"] ?? "";
        var reply = new SortedDictionary<string, string>(StringComparer.Ordinal)
        {
            ["otp"] = otp,
            ["nonce"] = nonce,
            ["t"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z0000'"),
            ["status"] = Check(query, otp, nonce)
        };
        reply["h"] = Sign(reply);
        return (200, "text/plain", string.Join("\r\n", reply.Select(p => p.Key + "=" + p.Value)) + "\r\n");
    }

    private string Check(System.Collections.Specialized.NameValueCollection query, string otp, string nonce)
    {
        if (query["id"] != clientId)
            return "NO_SUCH_CLIENT";
        var signed = new SortedDictionary<string, string>(StringComparer.Ordinal);
        foreach (string? name in query.AllKeys)
            if (name != null && name != "h")
                signed[name] = query[name] ?? "";
        if (query["h"] != Sign(signed))
            return "BAD_SIGNATURE";
        if (otp.Length < 32 || otp.Length > 48 || nonce.Length < 16 || nonce.Length > 40 || otp.Any(c => !ModHex.Contains(c)))
            return "MISSING_PARAMETER";

        Key? key;
        lock (keys)
            keys.TryGetValue(otp[..^32], out key);
        if (key == null)
            return "BAD_OTP";

        byte[] token = new byte[16];
        string encrypted = otp[^32..];
        for (int i = 0; i < 16; i++)
            token[i] = (byte)(ModHex.IndexOf(encrypted[2 * i]) << 4 | ModHex.IndexOf(encrypted[2 * i + 1]));
        using var aes = Aes.Create();
        aes.Key = key.AesKey;
        token = aes.DecryptEcb(token, PaddingMode.None);
        if (Crc16(token) != 0xF0B8 || !token.AsSpan(0, 6).SequenceEqual(key.PrivateId))
            return "BAD_OTP";

        int counter = (token[6] | token[7] << 8) << 8 | token[11];
        lock (keys)
        {
            if (counter <= key.LastCounter)
                return "REPLAYED_OTP";
            key.LastCounter = counter;
        }
        return "OK";
    }

    private static int Crc16(byte[] data)
    {
        int crc = 0xFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? crc >> 1 ^ 0x8408 : crc >> 1;
        }
        return crc;
    }

    private string Sign(SortedDictionary<string, string> values) =>
        Convert.ToBase64String(HMACSHA1.HashData(Convert.FromBase64String(apiKey), Encoding.UTF8.GetBytes(string.Join("&", values.Select(p => p.Key + "=" + p.Value)))));
}
