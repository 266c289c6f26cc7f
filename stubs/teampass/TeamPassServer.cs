/*
 * Stand-in for a TeamPass server's API (api/index.php), which can't be had here. It answers the GET
 * calls of TeamPassManagement.TeamPassHelper on 127.0.0.1: the action, resource and arguments are
 * path segments, payloads are Base64url of ';'-joined fields, the key comes in ?apikey=. Folders,
 * items and users live in memory, with the fields that the calls read back. A wrong key answers
 * 401, an unknown id 404 and a bad payload 400, each with {"err": ...}.
 */
using System.Net;
using System.Text;
using IntegrationStandIns;
using Newtonsoft.Json.Linq;

namespace TeamPassStandIn;

public sealed class TeamPassServer : StandInServer
{
    private sealed class Folder
    {
        public int Id, ParentId, RenewalPeriod;
        public string Title = "";
        public bool Personal;
        public string Owner;
    }

    private sealed class Item
    {
        public int Id, FolderId;
        public string Label = "", Password = "", Description = "", Login = "", Email = "", Url = "";
    }

    private sealed class User
    {
        public int Id;
        public string Login = "";
        public bool ReadOnly;
    }

    private sealed class ApiError(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }

    private const string Entry = "/api/index.php/";
    private readonly string apiKey;
    private readonly Dictionary<int, Folder> folders = new();
    private readonly Dictionary<int, Item> items = new();
    private readonly Dictionary<string, User> users = new();
    private int nextId = 1;

    /// <param name="port">Port on 127.0.0.1; 0 takes a free one.</param>
    public TeamPassServer(string apiKey, int port = 0) : base(port)
    {
        this.apiKey = apiKey;
    }

    protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        int status = 200;
        JToken reply;
        try
        {
            reply = Answer(request);
        }
        catch (ApiError e)
        {
            status = e.Status;
            reply = new JObject { ["err"] = e.Message };
        }
        SendJson(response, status, reply);
    }

    private JToken Answer(HttpListenerRequest request)
    {
        // The raw path is split as sent, so a '/' inside a payload makes an extra segment.
        var path = request.RawUrl.Split('?')[0];
        if (request.HttpMethod != "GET" || !path.StartsWith(Entry))
            throw new ApiError(400, "BAD_REQUEST");
        if (request.QueryString["apikey"] != apiKey)
            throw new ApiError(401, "AUTH_NOT_GRANTED");
        var segments = path[Entry.Length..].Split('/').Select(System.Uri.UnescapeDataString).ToArray();
        var route = segments.Length >= 3 ? $"{segments[0]}/{segments[1]}/{segments.Length}" : "";
        lock (Sync)
        {
            return route switch
            {
                "add/folder/3" => AddFolder(Fields(segments[2], 5)),
                "add/item/3" => AddItem(Fields(segments[2], 9)),
                "add/user/3" => AddUser(Fields(segments[2], 11)),
                "update/folder/4" => UpdateFolder(FindFolder(segments[2]), Fields(segments[3], 3)),
                "update/item/4" => UpdateItem(FindItem(segments[2]), Fields(segments[3], 9)),
                "delete/folder/3" => DeleteFolders(segments[2].Split(';')),
                "delete/item/3" => DeleteItem(FindItem(segments[2])),
                "info/folder/3" => FolderInfo(FindFolder(segments[2])),
                "read/folder/3" => new JArray(ItemsOf(FindFolder(segments[2])).Select(ItemJson)),
                "read/items/3" => ReadItems(segments[2].Split(';')),
                "read/userfolders/3" => UserFolders(FindUser(segments[2])),
                "read/userpw/3" => new JObject(UserFolderList(FindUser(segments[2])).SelectMany(ItemsOf)
                    .Select(i => new JProperty(i.Id.ToString(), ItemJson(i)))),
                _ => throw new ApiError(400, "BAD_REQUEST"),
            };
        }
    }

    private static string[] Fields(string payload, int count)
    {
        string text;
        try
        {
            text = Encoding.UTF8.GetString(System.Buffers.Text.Base64Url.DecodeFromChars(payload));
        }
        catch (FormatException)
        {
            throw new ApiError(400, "ITEMBADDEFINITION");
        }
        var fields = text.Split(';');
        if (fields.Length < count)
            throw new ApiError(400, "ITEMBADDEFINITION");
        return fields;
    }

    private static int Number(string text) =>
        int.TryParse(text, out var value) ? value : throw new ApiError(400, "ITEMBADDEFINITION");

    private Folder FindFolder(string id) =>
        int.TryParse(id, out var key) && folders.TryGetValue(key, out var folder) ? folder : throw new ApiError(404, "NO_FOLDER");

    private Item FindItem(string id) =>
        int.TryParse(id, out var key) && items.TryGetValue(key, out var item) ? item : throw new ApiError(404, "NO_ITEM");

    private User FindUser(string login) =>
        users.TryGetValue(login, out var user) ? user : throw new ApiError(404, "NO_USER");

    private JToken AddFolder(string[] f)
    {
        var parent = Number(f[2]);
        if (parent != 0)
            FindFolder(f[2]);
        Number(f[1]);
        var folder = new Folder { Id = nextId++, Title = f[0], ParentId = parent, RenewalPeriod = Number(f[3]), Personal = f[4] == "1" };
        folders.Add(folder.Id, folder);
        return new JObject { ["status"] = "folder created", ["new_folder_id"] = folder.Id.ToString() };
    }

    private JToken AddItem(string[] f)
    {
        var item = new Item { Id = nextId++ };
        Fill(item, f);
        items.Add(item.Id, item);
        return new JObject { ["status"] = "item added", ["new_item_id"] = item.Id.ToString() };
    }

    private void Fill(Item item, string[] f)
    {
        item.FolderId = FindFolder(f[3]).Id;
        (item.Label, item.Password, item.Description, item.Login, item.Email, item.Url) = (f[0], f[1], f[2], f[4], f[5], f[6]);
    }

    private JToken AddUser(string[] f)
    {
        if (f[0].Length == 0 || users.ContainsKey(f[0]))
            throw new ApiError(400, "USER_ALREADY_EXISTS");
        var user = new User { Id = nextId++, Login = f[0], ReadOnly = f[6] == "1" };
        users.Add(user.Login, user);
        if (f[10] == "1")
        {
            var personal = new Folder { Id = nextId++, Title = user.Login, Personal = true, Owner = user.Login };
            folders.Add(personal.Id, personal);
        }
        return new JObject { ["status"] = "user added", ["new_user_id"] = user.Id.ToString() };
    }

    private JToken UpdateFolder(Folder folder, string[] f)
    {
        Number(f[1]);
        (folder.Title, folder.RenewalPeriod) = (f[0], Number(f[2]));
        return new JObject { ["status"] = "folder updated", ["folder_id"] = folder.Id.ToString() };
    }

    private JToken UpdateItem(Item item, string[] f)
    {
        Fill(item, f);
        return new JObject { ["status"] = "item updated", ["item_id"] = item.Id.ToString() };
    }

    // Each listed folder goes with its subfolders and their items. "OK" when all were deleted,
    // "NOK" when none was, else the number of ids that were not.
    private JToken DeleteFolders(string[] ids)
    {
        int missing = 0;
        foreach (var id in ids)
        {
            if (int.TryParse(id, out var key) && folders.TryGetValue(key, out var folder))
                Delete(folder);
            else
                missing++;
        }
        var status = missing == 0 ? "OK" : missing == ids.Length ? "NOK" : missing.ToString();
        return new JObject { ["status"] = status };
    }

    private void Delete(Folder folder)
    {
        foreach (var child in folders.Values.Where(f => f.ParentId == folder.Id).ToList())
            Delete(child);
        foreach (var item in ItemsOf(folder).ToList())
            items.Remove(item.Id);
        folders.Remove(folder.Id);
    }

    private JToken DeleteItem(Item item)
    {
        items.Remove(item.Id);
        return new JObject { ["status"] = "item deleted" };
    }

    private JToken FolderInfo(Folder folder) => new JObject
    {
        ["title"] = folder.Title,
        ["personal"] = folder.Personal ? "1" : "0",
        ["renewal_period"] = folder.RenewalPeriod.ToString(),
        ["parent_id"] = folder.ParentId.ToString(),
        ["path"] = PathOf(folder),
    };

    private string PathOf(Folder folder) =>
        folder.ParentId != 0 && folders.TryGetValue(folder.ParentId, out var parent) ? PathOf(parent) + "/" + folder.Title : folder.Title;

    private int LevelOf(Folder folder) =>
        folder.ParentId != 0 && folders.TryGetValue(folder.ParentId, out var parent) ? LevelOf(parent) + 1 : 1;

    private IEnumerable<Item> ItemsOf(Folder folder) => items.Values.Where(i => i.FolderId == folder.Id);

    private JToken ReadItems(string[] ids)
    {
        var found = ids.Select(id => int.TryParse(id, out var key) && items.TryGetValue(key, out var item) ? item : null)
            .Where(i => i != null).ToList();
        if (found.Count == 0)
            throw new ApiError(404, "NO_ITEM");
        return new JArray(found.Select(ItemJson));
    }

    // A user sees the shared folders and their own personal folder.
    private IEnumerable<Folder> UserFolderList(User user) =>
        folders.Values.Where(f => !f.Personal || f.Owner == user.Login).OrderBy(f => f.Id);

    private JToken UserFolders(User user) => new JObject(UserFolderList(user).Select(f => new JProperty(f.Id.ToString(), new JObject
    {
        ["id"] = f.Id.ToString(),
        ["title"] = f.Title,
        ["level"] = LevelOf(f).ToString(),
        ["access_type"] = user.ReadOnly ? "R" : "W",
    })));

    private JObject ItemJson(Item item) => new()
    {
        ["id"] = item.Id.ToString(),
        ["label"] = item.Label,
        ["description"] = item.Description,
        ["login"] = item.Login,
        ["email"] = item.Email,
        ["url"] = item.Url,
        ["pw"] = item.Password,
        ["folder_id"] = item.FolderId.ToString(),
        ["path"] = PathOf(folders[item.FolderId]),
    };
}
