using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;

namespace Daldevel.Protocols.Core;

// The HTTP side of a WebDAV session: one request a connection, Basic authorization, PROPFIND answers read into
// ListItems. Each request returns the status code of the reply as text ("207", "412" ...).
internal class WebDavChannel
{
    private const int CONTINUE_WAIT = 1000; // ms to wait for "100 Continue" before a PUT body is sent anyway

    private readonly Upper upper;
    private readonly WebDav.Context context;
    private Connection? connection;
    private Reader? reader;
    private Task<Response>? putResponse;

    private sealed class Response
    {
        public string status = "0";
        public readonly Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
        public byte[] body = [];
    }

    // Buffered reading of a reply: lines, then a body of a known length, chunked or up to the end of the stream.
    private sealed class Reader(Stream stream, CancellationToken cancel)
    {
        private readonly byte[] buffer = new byte[16384];
        private int start;
        private int end;

        private async Task<bool> FillAsync()
        {
            if (start == end)
            {
                start = end = 0;
            }

            int count = await stream.ReadAsync(buffer.AsMemory(end), cancel);
            end += count;
            return count > 0;
        }

        public async Task<string> ReadLineAsync()
        {
            var line = new List<byte>();

            while (true)
            {
                if (start == end && !await FillAsync())
                {
                    throw new FailException(CompletionCode.FAIL_CONNECTION_RESET);
                }

                byte b = buffer[start++];

                if (b == '\n')
                {
                    return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                }

                line.Add(b);
            }
        }

        public async Task CopyAsync(Stream destination, long count)
        {
            while (count != 0)
            {
                if (start == end && !await FillAsync())
                {
                    if (count < 0)
                    {
                        return;
                    }

                    throw new FailException(CompletionCode.FAIL_CONNECTION_RESET);
                }

                int size = count < 0 ? end - start : (int)Math.Min(count, end - start);
                await destination.WriteAsync(buffer.AsMemory(start, size), cancel);
                start += size;
                count -= count < 0 ? 0 : size;
            }
        }
    }

    public WebDavChannel(Upper upper, WebDav.Context context)
    {
        this.upper = upper;
        this.context = context;
    }

    public async Task<string> RequestCopyMoveAsync(bool isCopy, string sourcePath, string destPath, bool overwrite)
    {
        string headers = $"Destination: {Url(destPath)}\r\nOverwrite: {(overwrite ? "T" : "F")}\r\n";

        return (await RequestAsync(isCopy ? "COPY" : "MOVE", sourcePath, headers)).status;
    }

    public async Task<string> RequestDeleteAsync(string path, bool isDir)
    {
        return (await RequestAsync("DELETE", DirectoryPath(path, isDir))).status;
    }

    public async Task<(string, ListItem[])> RequestEvaluateDirAsync(string path)
    {
        return await RequestListDirAsync(path);
    }

    public async Task<(string, ListItem)> RequestEvaluateItemAsync(string path)
    {
        Response response = await PropfindAsync(path, "0");
        ListItem[] items = ParseMultiStatus(response, null);

        return (response.status, items.Length > 0 ? items[0] : new ListItem());
    }

    public async Task<bool> RequestExistAsync(string path, bool isDir)
    {
        return (await RequestStatAsync(path, isDir))[0] == '2';
    }

    public async Task<string> RequestGetAsync(Stream stream, string path, long offset, long length)
    {
        string headers = offset > 0 || length > 0
            ? $"Range: bytes={offset}-{(length > 0 ? (offset + length - 1).ToString() : string.Empty)}\r\n"
            : string.Empty;

        return (await RequestAsync("GET", path, headers, null, stream)).status;
    }

    public async Task<(string, ListItem[])> RequestListDirAsync(string path)
    {
        Response response = await PropfindAsync(DirectoryPath(path, true), "1");

        return (response.status, ParseMultiStatus(response, DirectoryPath(path, true)));
    }

    public async Task<string> RequestMakeDirAsync(string path)
    {
        return (await RequestAsync("MKCOL", path)).status;
    }

    // Sends the request line and headers; the answer is "100" when the body is awaited, else the final status.
    public async Task<string> RequestPutAsync(string path, long size, bool overwrite)
    {
        string headers = $"Content-Length: {size}\r\nExpect: 100-continue\r\n" + (overwrite ? string.Empty : "If-None-Match: *\r\n");

        await SendAsync("PUT", path, headers, null);

        Task<Response> response = ReadResponseAsync(false);

        if (await Task.WhenAny(response, Task.Delay(CONTINUE_WAIT, upper.Cancel.Token)) != response)
        {
            putResponse = response;
            return "100";
        }

        Response reply = await response;

        if (reply.status == "100")
        {
            putResponse = null;
            return reply.status;
        }

        Close();
        return reply.status;
    }

    public async Task<string> RequestRenameAsync(string sourcePath, string destPath, bool isDir, bool overwrite)
    {
        string headers = $"Destination: {Url(DirectoryPath(destPath, isDir))}\r\nOverwrite: {(overwrite ? "T" : "F")}\r\n";

        return (await RequestAsync("MOVE", DirectoryPath(sourcePath, isDir), headers)).status;
    }

    public async Task<string> RequestStatAsync(string path, bool isDir)
    {
        return (await PropfindAsync(DirectoryPath(path, isDir), "0")).status;
    }

    // The final reply to a PUT, once its body is sent.
    public async Task<string> WaitPutResponseAsync()
    {
        try
        {
            Response reply = putResponse != null ? await putResponse : await ReadResponseAsync(false);

            while (reply.status == "100")
            {
                reply = await ReadResponseAsync(false);
            }

            return reply.status;
        }
        finally
        {
            putResponse = null;
            Close();
        }
    }

    public async Task WriteAsync(WorkBuffer buffer)
    {
        Stream stream = connection?.Stream ?? throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);

        await stream.WriteAsync(buffer, upper.Cancel.Token);
    }

    public void Close()
    {
        connection?.Close();
        connection = null;
        reader = null;
    }

    private static string DirectoryPath(string path, bool isDir)
    {
        return isDir && !path.EndsWith('/') ? path + "/" : path;
    }

    private async Task<string> AuthorizationAsync()
    {
        if (context.authorizationLevel != HttpAuthorization.BASIC)
        {
            return string.Empty;
        }

        if (context.basicAuthData == null)
        {
            string? user = await upper.InteractiveStringAsync(1, "User:", Interactive.Type.ECHO_ON, context.host);
            string? password = await upper.InteractiveStringAsync(3, "Password:", Interactive.Type.ECHO_OFF, context.host);

            if (user == null)
            {
                return string.Empty;
            }

            context.basicAuthData = Encoding.ASCII.GetBytes(Helper.HttpAuthBasicData(user, password ?? string.Empty));
        }

        return $"Authorization: Basic {Encoding.ASCII.GetString(context.basicAuthData)}\r\n";
    }

    private static ListItem[] ParseMultiStatus(Response response, string? selfPath)
    {
        var items = new List<ListItem>();

        if (response.status != "207")
        {
            return [];
        }

        var document = new XmlDocument();
        document.LoadXml(Encoding.UTF8.GetString(response.body));
        var names = new XmlNamespaceManager(document.NameTable);
        names.AddNamespace("D", "DAV:");

        foreach (XmlNode node in document.SelectNodes("/D:multistatus/D:response", names)!)
        {
            string href = node.SelectSingleNode("D:href", names)?.InnerText ?? string.Empty;
            string hrefPath = Uri.UnescapeDataString(href.StartsWith('/') ? href : new Uri(href).AbsolutePath);

            if (selfPath != null && hrefPath.TrimEnd('/') == selfPath.TrimEnd('/'))
            {
                continue;
            }

            var item = new ListItem { FileName = hrefPath.TrimEnd('/')[(hrefPath.TrimEnd('/').LastIndexOf('/') + 1)..] };

            foreach (XmlNode prop in node.SelectNodes("D:propstat[contains(D:status, ' 200 ')]/D:prop", names)!)
            {
                item.IsDirectory |= prop.SelectSingleNode("D:resourcetype/D:collection", names) != null;

                if (long.TryParse(prop.SelectSingleNode("D:getcontentlength", names)?.InnerText, out long size))
                {
                    item.Size = size;
                }

                if (DateTime.TryParse(prop.SelectSingleNode("D:getlastmodified", names)?.InnerText, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime modify))
                {
                    item.Modify = modify;
                }
            }

            items.Add(item);
        }

        return [.. items];
    }

    private async Task<Response> PropfindAsync(string path, string depth)
    {
        const string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:prop>" +
            "<D:resourcetype/><D:getcontentlength/><D:getlastmodified/></D:prop></D:propfind>";

        return await RequestAsync("PROPFIND", path, $"Depth: {depth}\r\nContent-Type: application/xml\r\n", Encoding.UTF8.GetBytes(body));
    }

    private async Task<Response> ReadResponseAsync(bool isHead)
    {
        Reader input = reader ?? throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);
        var response = new Response();
        string statusLine = await input.ReadLineAsync();
        string[] fields = statusLine.Split(' ', 3);

        if (fields.Length < 2 || !fields[0].StartsWith("HTTP/"))
        {
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }

        response.status = fields[1];

        if (!context.isNoCommandReplyLog)
        {
            upper.LogReply(statusLine);
        }

        for (string line = await input.ReadLineAsync(); line.Length > 0; line = await input.ReadLineAsync())
        {
            int colon = line.IndexOf(':');

            if (colon > 0)
            {
                response.headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
            }
        }

        if (response.status[0] == '1' || response.status == "204" || response.status == "304" || isHead)
        {
            return response;
        }

        var body = new MemoryStream();
        await ReadBodyAsync(response, body);
        response.body = body.ToArray();
        return response;
    }

    private async Task ReadBodyAsync(Response response, Stream destination)
    {
        Reader input = reader!;

        if (response.headers.TryGetValue("Transfer-Encoding", out string? encoding) && encoding.Contains("chunked", StringComparison.OrdinalIgnoreCase))
        {
            while (true)
            {
                string sizeLine = await input.ReadLineAsync();
                long size = long.Parse(sizeLine.Split(';')[0].Trim(), NumberStyles.HexNumber);

                if (size == 0)
                {
                    while ((await input.ReadLineAsync()).Length > 0)
                    {
                    }

                    return;
                }

                await input.CopyAsync(destination, size);
                await input.ReadLineAsync();
            }
        }

        long length = response.headers.TryGetValue("Content-Length", out string? value) ? long.Parse(value) : -1;
        await input.CopyAsync(destination, length);
    }

    private async Task<Response> RequestAsync(string method, string path, string headers = "", byte[]? body = null, Stream? destination = null)
    {
        try
        {
            await SendAsync(method, path, headers, body);

            Response response = await ReadResponseAsync(destination != null);

            if (destination != null)
            {
                await ReadBodyAsync(response, response.status[0] == '2' ? destination : Stream.Null);
            }

            return response;
        }
        finally
        {
            Close();
        }
    }

    private async Task SendAsync(string method, string path, string headers, byte[]? body)
    {
        Close();

        connection = new TcpConnection();
        await connection.ConnectAsync(new IPEndPoint(context.hostAddress, context.port), upper.Cancel.Token);
        reader = new Reader(connection.Stream, upper.Cancel.Token);

        string requestLine = $"{method} {Url(path)[context.rootUrl.Length..]} HTTP/1.1";

        if (!context.isNoCommandReplyLog)
        {
            upper.LogCommand(requestLine);
        }

        var request = new StringBuilder();
        request.Append(requestLine).Append("\r\n");
        request.Append(context.hostHeader);
        request.Append(await AuthorizationAsync());
        request.Append("Connection: close\r\n");
        request.Append(headers);

        if (body != null)
        {
            request.Append($"Content-Length: {body.Length}\r\n");
        }

        request.Append("\r\n");

        await connection.Stream.WriteAsync(Encoding.UTF8.GetBytes(request.ToString()), upper.Cancel.Token);

        if (body != null)
        {
            await connection.Stream.WriteAsync(body, upper.Cancel.Token);
        }
    }

    // The path of a resource on the server, each segment escaped, under the root URL.
    private string Url(string path)
    {
        string escaped = string.Join('/', path.Split('/').Select(Uri.EscapeDataString));

        return context.rootUrl + (escaped.StartsWith('/') ? escaped : "/" + escaped);
    }
}
