/*
 * Stand-in for a CyberArk Central Credential Provider (can't be had here): its REST call
 * GET /AIMWebService/api/Accounts on 127.0.0.1. The query names the application (AppID) and the
 * account by safe, folder, object name, user name or address; one matching account of that
 * application answers its password as Content, otherwise an ErrorCode and ErrorMsg come back with
 * 400 (no application), 403 (unknown application) or 404 (no account, or more than one).
 * Accounts live in memory.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace IntegrationStandIns;

public sealed class CyberArkAimServer : StandInServer
{
    private sealed record Account(string AppId, string Safe, string Folder, string Name, string UserName, string Address, string Password);

    private readonly List<Account> accounts = new();

    public void AddAccount(string appId, string safe, string name, string userName, string address, string password, string folder = "Root")
    {
        lock (Sync)
            accounts.Add(new Account(appId, safe, folder, name, userName, address, password));
    }

    protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        if (request.Url!.AbsolutePath != "/AIMWebService/api/Accounts" || request.HttpMethod != "GET")
        {
            SendJson(response, 404, Error("APPAP001E", "Unknown request"));
            return;
        }
        var query = request.QueryString;
        string appId = query["AppID"] ?? "";
        if (appId == "")
        {
            SendJson(response, 400, Error("APPAP306E", "No application was given (AppID)"));
            return;
        }
        if (!accounts.Any(account => account.AppId == appId))
        {
            SendJson(response, 403, Error("APPAP227E", $"The application {appId} is not allowed"));
            return;
        }

        bool Match(string? wanted, string value) => string.IsNullOrEmpty(wanted) || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);
        var found = accounts.Where(a => a.AppId == appId && Match(query["Safe"], a.Safe) && Match(query["Folder"], a.Folder)
            && Match(query["Object"], a.Name) && Match(query["UserName"], a.UserName) && Match(query["Address"], a.Address)).ToList();
        if (found.Count != 1)
        {
            SendJson(response, 404, found.Count == 0
                ? Error("APPAP004E", $"Password object matching query [{request.Url.Query.TrimStart('?')}] was not found")
                : Error("APPAP012E", $"Too many password objects matching query [{request.Url.Query.TrimStart('?')}] were found"));
            return;
        }
        Account match = found[0];
        SendJson(response, 200, new JObject
        {
            ["Content"] = match.Password, ["UserName"] = match.UserName, ["Address"] = match.Address,
            ["Safe"] = match.Safe, ["Folder"] = match.Folder, ["Name"] = match.Name
        });
    }

    private static JObject Error(string code, string message) => new() { ["ErrorCode"] = code, ["ErrorMsg"] = message };
}
