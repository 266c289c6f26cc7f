// Calls TeamPassHelper against a TeamPass server, one call a run.
// Usage: TeamPass.Example <uri> <apikey> <command> [arguments], lists written comma-separated ("-" for none).
using TeamPassManagement;

if (args.Length < 3)
{
    Console.Error.WriteLine("""
        usage: TeamPass.Example <uri> <apikey> <command> [arguments]
          add-folder <title> <complexity> <parent-id> <renewal> <personal 0|1>
          edit-folder <id> <title> <complexity> <renewal>
          delete-folder <id>            delete-folders <id,id...>
          folder-info <id>              user-folders <login>
          add-item <label> <password> <description> <folder-id> <login> <email> <url> <tags> <anyone 0|1>
          edit-item <id> <label> <password> <description> <folder-id> <login> <email> <url> <tags> <anyone 0|1>
          delete-item <id>              item <id>
          items <id,id...>              folder-items <folder-id>
          user-items <login>
          add-user <login> <name> <lastname> <password> <email> <administrated-by> <read-only 0|1> <roles> <admin 0|1> <manager 0|1> <personal 0|1>
        """);
    return 2;
}

TeamPassHelper.Uri = args[0];
TeamPassHelper.ApiKey = args[1];
var a = args.Skip(3).ToArray();
string[] List(string text) => text == "-" ? [] : text.Split(',');
bool Flag(string text) => text == "1";

switch (args[2])
{
    case "add-folder": Console.WriteLine(await TeamPassHelper.AddFolder(a[0], a[1], a[2], a[3], a[4])); break;
    case "edit-folder": Console.WriteLine(await TeamPassHelper.EditFolder(a[0], a[1], a[2], a[3])); break;
    case "delete-folder": Console.WriteLine(await TeamPassHelper.DeleteFolder(a[0])); break;
    case "delete-folders": Console.WriteLine(await TeamPassHelper.DeleteTeamPassFolder(List(a[0]))); break;
    case "folder-info": Print(await TeamPassHelper.GetFolderInformation(a[0])); break;
    case "user-folders": (await TeamPassHelper.GetFolders(a[0])).ForEach(Print); break;
    case "add-item": Console.WriteLine(await TeamPassHelper.AddItem(a[0], a[1], a[2], a[3], a[4], a[5], a[6], List(a[7]), Flag(a[8]))); break;
    case "edit-item": Console.WriteLine(await TeamPassHelper.EditItem(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], List(a[8]), Flag(a[9]))); break;
    case "delete-item": await TeamPassHelper.DeleteItem(a[0]); break;
    case "item": (await TeamPassHelper.GetItemInformation(a[0])).ForEach(Print); break;
    case "items": (await TeamPassHelper.GetItemsInformation(List(a[0]))).ForEach(Print); break;
    case "folder-items": (await TeamPassHelper.GetItemsInFolder(a[0])).ForEach(Print); break;
    case "user-items": (await TeamPassHelper.GetUserItems(a[0])).ForEach(Print); break;
    case "add-user":
        Console.WriteLine(await TeamPassHelper.AddUser(a[0], a[1], a[2], a[3], a[4], a[5], Flag(a[6]), a[7] == "-" ? null : List(a[7]), Flag(a[8]), Flag(a[9]), Flag(a[10])));
        break;
    default: Console.Error.WriteLine($"unknown command {args[2]}"); return 2;
}
return 0;

static void Print(object value)
{
    if (value == null)
    {
        Console.WriteLine("(none)");
        return;
    }
    Console.WriteLine(string.Join("  ", value.GetType().GetProperties().Select(p => $"{p.Name}={p.GetValue(value)}")));
}
