// Stand-in for Duo's Auth API (v2), which can't be had here: POST /auth/v2/auth for one integration (its API hostname,
// integration key and secret key). A request must be signed as Duo asks (HMAC-SHA1 of the date, method, host, path and
// sorted parameters, with the integration key in Basic authorization); the users' answers to the push are set in advance.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace IntegrationStandIns;

public sealed class DuoAuthServer(string apiHostname, string integrationKey, string secretKey) : StandInServer
{
    private readonly Dictionary<string, bool> approvals = new();

    /// <summary>What the user answers on the device: approve (allow) or deny.</summary>
    public void SetUser(string username, bool approves)
    {
        lock (approvals)
            approvals[username] = approves;
    }

    protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        var (status, contentType, content) = Answer(request, body);
        Send(response, status, contentType, content);
    }

    private (int, string, string) Answer(HttpListenerRequest request, string body)
    {
        if (request.HttpMethod != "POST" || request.Url!.AbsolutePath != "/auth/v2/auth")
            return Fail(404, 40401, "Resource not found");

        var form = HttpUtility.ParseQueryString(body);
        string date = request.Headers["Date"] ?? "";
        if (!DateTime.TryParseExact(date.Replace(" -0000", " +0000"), "ddd, dd MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime sent) || Math.Abs((DateTime.UtcNow - sent).TotalMinutes) > 5)
            return Fail(401, 40105, "Invalid or missing date");

        string canonicalParameters = string.Join("&", form.AllKeys.OrderBy(k => k, StringComparer.Ordinal)
            .Select(k => System.Uri.EscapeDataString(k!) + "=" + System.Uri.EscapeDataString(form[k] ?? "")));
        string canonical = string.Join("\n", date, "POST", apiHostname.ToLowerInvariant(), "/auth/v2/auth", canonicalParameters);
        string expected = integrationKey + ":" + Convert.ToHexString(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(canonical))).ToLowerInvariant();
        string? authorization = request.Headers["Authorization"];
        string given = authorization != null && authorization.StartsWith("Basic ")
            ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..])) : "";
        if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(given), Encoding.UTF8.GetBytes(expected)))
            return Fail(401, 40103, "Invalid signature in request credentials");

        bool known;
        bool approves;
        lock (approvals)
            known = approvals.TryGetValue(form["username"] ?? "", out approves);
        if (!known)
            return Fail(400, 40002, "Invalid request parameters");

        string reply = JsonSerializer.Serialize(new
        {
            stat = "OK",
            response = new
            {
                result = approves ? "allow" : "deny",
                status = approves ? "allow" : "deny",
                status_msg = approves ? "Success. Logging you in..." : "Login request denied."
            }
        });
        return (200, "application/json", reply);
    }

    private static (int, string, string) Fail(int status, int code, string message) =>
        (status, "application/json", JsonSerializer.Serialize(new { stat = "FAIL", code, message }));
}
