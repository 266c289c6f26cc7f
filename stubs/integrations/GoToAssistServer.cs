/*
 * Stand-in for the GoToAssist service (can't be had here): its OAuth v2 sign-in and token endpoint
 * and the G2A REST calls that GoToAssistHelper makes, on 127.0.0.1. The sign-in page is a login form
 * (e-mail, password, submit) that redirects to redirect_uri?code=...; the token endpoint takes the
 * consumer key and secret as HTTP Basic credentials and the grant in the query string, and answers
 * access and refresh tokens (a refresh token serves once). The access token, sent as the whole
 * Authorization header, gives the companies, their unattended machines in pages of 50 and new
 * screen-sharing sessions, whose launch links point back at this server. Data lives in memory.
 */
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace IntegrationStandIns;

public sealed class GoToAssistServer : StandInServer
{
    private const int PageSize = 50;

    private sealed class Company
    {
        public string Id = "", Name = "";
        public List<(string Uuid, string Name, string Status)> Machines = new();
        public int? ReportedTotal;
    }

    private readonly string consumerKey, consumerSecret, userName, password;
    private readonly Dictionary<string, string> codes = new();
    private readonly HashSet<string> accessTokens = new(), refreshTokens = new();
    private readonly List<Company> companies = new();

    public GoToAssistServer(string consumerKey, string consumerSecret, string userName, string password)
    {
        this.consumerKey = consumerKey;
        this.consumerSecret = consumerSecret;
        this.userName = userName;
        this.password = password;
    }

    /// <summary>Successful sign-ins on the sign-in page.</summary>
    public int SignIns { get; private set; }

    /// <summary>The offset of each page of machines asked for.</summary>
    public List<int> MachinePageOffsets { get; } = new();

    /// <summary>The machine of each session created ("" for none).</summary>
    public List<string> Sessions { get; } = new();

    /// <param name="reportedTotal">The total that the machine pages report, when it differs from the machines there are.</param>
    public IReadOnlyList<string> AddCompany(string id, string name, int machineCount, int? reportedTotal = null)
    {
        var company = new Company { Id = id, Name = name, ReportedTotal = reportedTotal };
        for (int i = 0; i < machineCount; i++)
            company.Machines.Add((Guid.NewGuid().ToString(), $"{name}-PC{i + 1}", i % 2 == 0 ? "online" : "offline"));
        lock (Sync)
            companies.Add(company);
        return company.Machines.Select(machine => machine.Uuid).ToList();
    }

    protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        string path = request.Url!.AbsolutePath.TrimEnd('/');
        if (path == "/oauth/v2/authorize")
        {
            Authorize(request, body, response);
        }
        else if (path == "/oauth/v2/token" && request.HttpMethod == "POST")
        {
            Token(request, response);
        }
        else if (path.StartsWith("/G2A/rest/v1/", StringComparison.Ordinal))
        {
            if (!accessTokens.Contains(request.Headers["Authorization"] ?? ""))
                SendJson(response, 401, new JObject { ["message"] = "invalid token" });
            else
                Api(request, path, body, response);
        }
        else if (path == "")
        {
            Send(response, 200, "text/html", "<html><body>Signed in.</body></html>");
        }
        else
        {
            SendJson(response, 404, new JObject { ["message"] = "not found" });
        }
    }

    private void Authorize(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        var form = request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(body) : request.QueryString;
        string clientId = form["client_id"] ?? "", redirectUri = form["redirect_uri"] ?? "";
        if (clientId != consumerKey || !System.Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
        {
            Send(response, 400, "text/plain", "unknown client or redirect_uri");
            return;
        }
        string error = "";
        if (request.HttpMethod == "POST")
        {
            if (form["emailAddress"] == userName && form["password"] == password)
            {
                SignIns++;
                string code = Guid.NewGuid().ToString("N");
                codes[code] = redirectUri;
                response.Redirect(redirectUri + "?code=" + code);
                return;
            }
            error = "<p class=\"error\">Wrong e-mail or password.</p>";
        }
        Send(response, 200, "text/html", $"""
            <html><head><title>Sign in</title></head><body>{error}
            <form id="signin" method="post" action="/oauth/v2/authorize">
              <input type="hidden" name="client_id" value="{HttpUtility.HtmlAttributeEncode(clientId)}">
              <input type="hidden" name="redirect_uri" value="{HttpUtility.HtmlAttributeEncode(redirectUri)}">
              <label>E-mail <input type="email" id="emailAddress" name="emailAddress"></label>
              <label>Password <input type="password" id="password" name="password"></label>
              <button type="submit" id="submit">Sign in</button>
            </form></body></html>
            """);
    }

    private void Token(HttpListenerRequest request, HttpListenerResponse response)
    {
        string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(consumerKey + ":" + consumerSecret));
        if (request.Headers["Authorization"] != expected)
        {
            SendJson(response, 401, new JObject { ["error"] = "invalid_client" });
            return;
        }
        var query = request.QueryString;
        bool granted = query["grant_type"] switch
        {
            "authorization_code" => codes.Remove(query["code"] ?? "", out string? redirectUri) && redirectUri == query["redirect_uri"],
            "refresh_token" => refreshTokens.Remove(query["refresh_token"] ?? ""),
            _ => false
        };
        if (!granted)
        {
            SendJson(response, 400, new JObject { ["error"] = "invalid_grant" });
            return;
        }
        string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
        accessTokens.Add(access);
        refreshTokens.Add(refresh);
        SendJson(response, 200, new JObject { ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
    }

    private void Api(HttpListenerRequest request, string path, string body, HttpListenerResponse response)
    {
        string[] parts = path.Substring("/G2A/rest/v1/".Length).Split('/');
        if (parts is ["companies"] && request.HttpMethod == "GET")
        {
            if (companies.Count == 0)
                SendJson(response, 404, new JObject { ["message"] = "no companies" });
            else
                SendJson(response, 200, new JObject { ["companies"] = new JArray(companies.Select(c => new JObject { ["companyId"] = c.Id, ["companyName"] = c.Name })) });
        }
        else if (parts is ["companies", var id, "machines"] && request.HttpMethod == "GET")
        {
            Company? company = companies.FirstOrDefault(c => c.Id == id);
            if (company == null)
            {
                SendJson(response, 404, new JObject { ["message"] = "no such company" });
                return;
            }
            int offset = int.TryParse(request.QueryString["offset"], out int value) ? value : 0;
            MachinePageOffsets.Add(offset);
            var page = company.Machines.Skip(offset).Take(PageSize)
                .Select(m => new JObject { ["machineUuid"] = m.Uuid, ["machineName"] = m.Name, ["machineStatus"] = m.Status });
            SendJson(response, 200, new JObject { ["machines"] = new JArray(page), ["totalNumMachines"] = company.ReportedTotal ?? company.Machines.Count });
        }
        else if (parts is ["sessions"] && request.HttpMethod == "POST")
        {
            var session = JObject.Parse(body);
            string machine = (string?)session["machineUuid"] ?? "";
            if ((string?)session["sessionType"] != "screen_sharing" || (machine != "" && !companies.Any(c => c.Machines.Any(m => m.Uuid == machine))))
            {
                SendJson(response, 404, new JObject { ["message"] = "no such machine or session type" });
                return;
            }
            Sessions.Add(machine);
            SendJson(response, 201, new JObject { ["sessionId"] = Sessions.Count, ["startScreenSharing"] = new JObject { ["launchUrl"] = $"{Uri}/launch/{Sessions.Count}" } });
        }
        else
        {
            SendJson(response, 404, new JObject { ["message"] = "not found" });
        }
    }
}
