/*
 * Static client that turns each call into one HTTP GET against the server's api/index.php path and
 * reads the JSON reply with Newtonsoft.Json. Every URL is Uri, then api/index.php, an action (add,
 * update, delete, read, info), a resource name and an argument segment, followed by the ApiKey
 * query string, so Uri and ApiKey must be set before any call. Add and edit calls join their
 * fields with semicolons and Base64-encode the result, while delete and read calls pass IDs as
 * they are. All methods share one HttpClient, and they catch request or parsing exceptions, write
 * them to the console and return an empty string, null or the list built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TeamPassManagement
{
    /// <summary>
    /// Chapper class for HTTP request to TeamPass's API.
    /// Note: Due to TeamPass needs to add parameters in URL, each parameter shall be "Base 64" encoded.
    /// </summary>
    public static class TeamPassHelper
    {
        /// <summary>
        /// One HttpClient is shared by every method and every caller for the life of the process;
        /// it is created once, when the class is first used.
        /// </summary>
        private static readonly HttpClient Client = Daldevel.Utils.HttpUtils.CreateHttpClient();
        /// <summary>
        /// Raw key as set by the caller; it is only read back through ApiKey, which adds the query
        /// prefix.
        /// </summary>
        private static string apiKey;
        /// <summary>
        /// Action and entry-point segments placed after Uri; API_PATH holds the path of the PHP entry
        /// script.
        /// </summary>
        private const string ADD = "add";
        private const string API_PATH = "api/index.php";
        private const string DELETE = "delete";
        private const string INFO = "info";
        private const string READ = "read";
        private const string UPDATE = "update";

        /// <summary>
        /// TeamPass API key.
        /// It is a text string that only each users chose at installation.
        /// </summary>
        public static string ApiKey
        {
            // Returns the key already prefixed with "?apikey=", so every method appends ApiKey
            // directly after its last path segment; before a key is set this yields just
            // "?apikey=", since a null string concatenates as empty.
            get
            {
                return "?apikey=" + apiKey;
            }
            // Stores the value without the prefix, so assigning the string returned by the getter
            // would double the prefix.
            set
            {
                apiKey = value;
            }
        }

        /// <summary>
        /// URL to TeamPass website.
        /// </summary>
        public static string Uri
        {
            // Base address without a trailing slash, because each method inserts "/" before
            // api/index.php; it must be set before any request.
            get;
            set;
        }

        /// <summary>
        /// Create a new folder in TeamPass.
        /// The parameter is as follow:
        /// LABEL;COMPLEXITY_LEVEL;PARENT;RENEWAL_PERIOD;ISPERSONAL
        /// </summary>
        /// <param name="title">Title of the folder</param>
        /// <param name="complexity_level">Password complexity level required (Int value)</param>
        /// <param name="parent_id">ID of parent folder (tree node) in which to set the folder. ID are integer</param>
        /// <param name="renewal_period">Number of day or account (0) until password expires</param>
        /// <param name="personnal">
        /// Is the folder private?
        /// Values:
        /// 0: no
        /// 1: yes
        /// Note: Shall be a string!
        /// </param>
        /// <returns>ID of new folder creatde, or empty string in case of error</returns>
        public static async Task<string> AddFolder(string title, string complexity_level, string parent_id, string renewal_period, string personnal)
        {
            // Fields go in the order the add/folder call reads them, separated by semicolons; e.g.
            // title "Ops", level "2", parent "5", period "0" and personal "0" give "Ops;2;5;0;0"
            // before encoding.
            const string RESOURCE = "folder";
            var formattedString = $"{title};{complexity_level};{parent_id};{renewal_period};{personnal}";
            string result;

            try
            {
                // The reply is parsed as a JSON object and its second property is taken by
                // position, not by name; a reply that is not an object, or that has fewer than two
                // properties, throws and ends in the empty-string return.
                result = (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{ADD}/{RESOURCE}/{TeamPassHelper.Base64Encode(formattedString)}{ApiKey}")).Properties().ElementAt(1).Value;
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so callers see an empty string and
                // cannot tell the cause.
                Console.WriteLine(ex);
                return "";
            }

            return result;
        }

        /// <summary>
        /// Add a new item in TeamPass.
        /// Parameter as follow:
        /// LABEL;PASSWORD;DESCRIPTION;FOLDER;LOGIN;EMAIL;URL;TAG;MODIFIED_BY_ANYONE
        /// </summary>
        /// <param name="label">Title to give to item</param>
        /// <param name="password">Password to set in item</param>
        /// <param name="description">Description of the item</param>
        /// <param name="folderId">Folder ID in which to put the new item (tree node). In other words, make this item a child of "folderId"</param>
        /// <param name="login">Login to use with item</param>
        /// <param name="email">Email to use with item</param>
        /// <param name="url">URL in which the password works for</param>
        /// <param name="tags">Tag to put in item</param>
        /// <param name="modifiedByAnyOne">
        /// Modified (by editing) by anyone or not?
        /// true: anyone
        /// false: not anyone
        /// Note: Shall be a string!
        /// </param>
        /// <returns>ID of item created, or empty string in case of error</returns>
        public static async Task<string> AddItem(
            string label,
            string password,
            string description,
            string folderId,
            string login,
            string email,
            string url,
            string[] tags,
            bool   modifiedByAnyOne
        ) {
            const string RESOURCE = "item";
            // Each of the first seven fields ends with a semicolon, so the tag field and the
            // modified flag are appended after it below.
            string formattedString = $"{label};{password};{description};{folderId};{login};{email};{url};";
            var strTags = string.Empty;

            // Tags are joined with single spaces, e.g. ["a", "b"] becomes "a b"; a null array
            // throws here, outside the try, so the exception reaches the caller.
            foreach (var tag in tags)
            {
                strTags += tag + " ";
            }
            // Drops the trailing space left by the loop; an empty array leaves the tag field
            // empty.
            if (strTags.Length > 0)
            {
                strTags = strTags.Substring(0, strTags.Length - 1);
            }
            // The bool is sent as "1" or "0", e.g. tags "a b" and true end the payload with "a
            // b;1".
            formattedString += strTags + ";" + (modifiedByAnyOne == true ? "1" : "0");
            // Only the joined payload is encoded, so the whole semicolon string travels as one
            // path segment.
            formattedString = Base64Encode(formattedString);

            try
            {   // Call: https://url_teampass/api/index.php/add/item/LABEL;PASSWORD;DESCRIPTION;FOLDER;LOGIN;EMAIL;URL;TAG;MODIFIED_BY_ANYONE?apikey=XXXXX
                // As in AddFolder, the second property of the reply is returned by position.
                return (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{ADD}/{RESOURCE}/{formattedString}{ApiKey}")).Properties().ElementAt(1).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return "";
            }
        }

        /// <summary>
        /// Add a new user to TeamPass.
        /// The parameter is as follow:
        /// LOGIN;NAME;LASTNAME;PASSWORD;EMAIL;ADMINISTRATED_BY;READ_ONLY;ROLES;USERISADMIN;USERISMANAGER;FPERSONAL
        /// </summary>
        /// <param name="login">Login of the user</param>
        /// <param name="name">First name of user</param>
        /// <param name="lastname">Last name of user</param>
        /// <param name="password">Password of the user</param>
        /// <param name="email">Email of the user</param>
        /// <param name="administratedBy">
        /// Which administrator administrate the current user?
        /// Value: "duty" or "myself"
        /// </param>
        /// <param name="readOnly">
        /// Is the user readonly?
        /// true: read only
        /// false: read and write
        /// Note: Shall be a string!
        /// </param>
        /// <param name="roles">ID of roles the user belongs to, or NULL for no roles</param>
        /// <param name="userIsAdmin">
        /// Does the user have Admin rights?
        /// true: yes
        /// false: no
        /// Note: Shall be a string!
        /// </param>
        /// <param name="userIsManager">
        /// Does the user have Manager rights?
        /// true: yes
        /// false: no
        /// Note: Shall be a string!
        /// </param>
        /// <param name="personnalFolder">
        /// Does the user have personnal folder?
        /// It create a news folder in TeamPass to store personnal items.
        /// true: Yes
        /// false: No
        /// Note: Shall be a string!
        /// </param>
        /// <returns></returns>
        public static async Task<string> AddUser(
            string login,
            string name,
            string lastname,
            string password,
            string email,
            string administratedBy,
            bool readOnly,
            string[] roles,
            bool userIsAdmin,
            bool userIsManager,
            bool personnalFolder
        ) {
            const string RESOURCE = "user";
            // Booleans are written as "1" or "0", and the string ends with a semicolon so that the
            // roles field starts next.
            string formattedString = $"{login};{name};{lastname};{password};{email};{administratedBy};{(readOnly == true ? "1" : "0")};";
            // Roles are comma-joined, e.g. ["2", "5"] adds "2,5,"; null or empty adds a second semicolon
            // instead, so the trim below always has a character to remove.
            if (roles != null && roles.Length > 0)
            {
                foreach (string role in roles)
                {
                    formattedString += role + ",";
                }
            }
            else
            {
                formattedString += ";";
            }

            // Removes the last character, which is the trailing comma after the roles; with null
            // roles the extra semicolon goes, the string becomes "...;1;", and the next line gives
            // an empty roles field "...;1;;".
            formattedString = formattedString.Substring(0, formattedString.Length - 1); // Remove last comma
            formattedString += ";";
            // Admin, manager and personal-folder flags follow as "1" or "0", e.g. "...;2,5;0;0;1".
            formattedString += $"{(userIsAdmin == true ? "1" : "0")};{(userIsManager == true ? "1" : "0")};{(personnalFolder == true ? "1" : "0")}";

            string result;

            try
            {   // Call: https://url_teampass/api/index.php/add/user/LOGIN;NAME;LASTNAME;PASSWORD;EMAIL;ADMINISTRATED_BY;READ_ONLY;ROLES;USERISADMIN;USERISMANAGER;FPERSONAL?apikey=XXXXX
                // Unlike the add/folder and add/item calls, this one returns the first property of
                // the reply.
                result = (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{ADD}/{RESOURCE}/{TeamPassHelper.Base64Encode(formattedString)}{ApiKey}")).Properties().ElementAt(0).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return "";
            }

            return result;
        }

        /// <summary>
        /// Decode a string encoded in Base 64.
        /// Needed because each parameters shall be encoded in order to pass in URL.
        /// </summary>
        /// <param name="base64EncodedData">Base 64 encoded string</param>
        /// <returns>Decoded string (UTF8)</returns>
        public static string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException when the input is not valid Base64url; the decoded bytes are
            // read as UTF-8, mirroring Base64Encode.
            var base64EncodedBytes = System.Buffers.Text.Base64Url.DecodeFromChars(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Encode a string in Base 64.
        /// Needed because each parameters shall be encoded in order to pass in URL.
        /// </summary>
        /// <param name="text">String to encode</param>
        /// <returns>Encoded string</returns>
        public static string Base64Encode(string text)
        {
            // The text is taken as UTF-8 bytes first, so non-ASCII text round-trips through
            // Base64Decode; the output uses the URL-safe alphabet ('-' and '_', no padding), as
            // a '/' of the standard one would split the path segment that carries it.
            var textBytes = Encoding.UTF8.GetBytes(text);
            return System.Buffers.Text.Base64Url.EncodeToString(textBytes);
        }

        /// <summary>
        /// Delete a folder in TeamPass.
        /// The folder must be empty, if it contains one or more items, an error is sent by TeamPass.
        /// </summary>
        /// <param name="folderId">ID of folder to delete</param>
        /// <returns>"OK" on success and "NOK" in case of error on TeamPass side</returns>
        public static async Task<string> DeleteFolder(string folderId)
        {
            const string RESOURCE = "folder";
            string result;

            try
            {
                // The folder ID is placed in the path as given, without Base64 encoding, and the
                // first reply property is returned as is.
                result = (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{DELETE}/{RESOURCE}/{folderId}{ApiKey}")).Properties().ElementAt(0).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return "";
            }

            return result;
        }

        /// <summary>
        /// Delete an item in TeamPass.
        /// </summary>
        /// <param name="itemId">ID of item to delete</param>
        public static async Task DeleteItem(string itemId)
        {
            const string RESOURCE = "item";

            try
            {
                // The reply body is discarded, so the caller sees no difference between
                // success and failure apart from the console log.
                await Client.GetStringAsync($"{Uri}/{API_PATH}/{DELETE}/{RESOURCE}/{itemId}{ApiKey}");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Delete more than one folder in TeamPass, and items if folder is not empty.
        /// If 5 folders are passed, 3 empty, and one with items, it will  delete empty folders,
        /// and folder with items including items in. Returned value is >0 if partial delete occurs.
        /// 
        /// WARNING: If parent folder and its childrens are passed, deleting parent will delete chlidren also.
        /// This is TeamPass API behavior... and not me!
        /// Moreover, deleting item is also able to delete linked item to the item in question...
        /// So, use this function wisely.
        /// </summary>
        /// <param name="folderIds">ID of folder/item/childrens folder to delete</param>
        /// <returns>Number of folder's ID was not deleted, or "OK" in case of success</returns>
        public static async Task<string> DeleteTeamPassFolder(string[] folderIds)
        {
            const string RESOURCE = "folder";
            var formattedString = string.Empty;
            string result;

            // IDs are joined with semicolons, e.g. ["3", "7"] gives "3;7", and sent unencoded in
            // one request.
            foreach (var id in folderIds)
            {
                formattedString += id + ";";
            }
            // Strips the final semicolon; with an empty array the string is empty and is left
            // as it is.
            formattedString = formattedString.Length > 0 ? formattedString.Substring(0, formattedString.Length - 1) : formattedString;
            try
            {
                // The whole list goes to the server in a single call, and the first reply property
                // is returned unchanged.
                result = (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{DELETE}/{RESOURCE}/{formattedString}{ApiKey}")).Properties().ElementAt(0).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return "";
            }

            return result;
        }

        /// <summary>
        /// Edit a folder in TeamPass.
        /// </summary>
        /// <param name="folderId">ID of folder to update</param>
        /// <param name="title">New title of the folder</param>
        /// <param name="complexity_level">New password complexity level required (Int value)</param>
        /// <param name="renewal_period">New number of day or account (0) until password expires</param>
        /// <returns>ID of new folder creatde, or empty string in case of error</returns>
        public static async Task<string> EditFolder(string folderId, string title, string complexity_level, string renewal_period)
        {
            const string RESOURCE = "folder";
            // Unlike AddFolder, the payload has no parent or personal field and ends with a
            // semicolon, e.g. "Ops;2;30;".
            var formattedString = $"{title};{complexity_level};{renewal_period};";
            string result;

            try
            {
                // The folder ID is a separate unencoded segment placed before the encoded payload,
                // as in .../update/folder/ID/payload, and the first reply property is returned.
                result = (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{UPDATE}/{RESOURCE}/{folderId}/{TeamPassHelper.Base64Encode(formattedString)}{ApiKey}")).Properties().ElementAt(0).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return "";
            }

            return result;
        }

        /// <summary>
        /// Edit an existing item in TeamPass.
        /// Parameter as follow:
        /// LABEL;PASSWORD;DESCRIPTION;FOLDER;LOGIN;EMAIL;URL;TAG;MODIFIED_BY_ANYONE
        /// </summary>
        /// <param name="label">Title to give to item</param>
        /// <param name="password">Password to set in item</param>
        /// <param name="description">Description of the item</param>
        /// <param name="folderId">Folder ID in which to put the new item (tree node). In other words, make this item a child of "folderId"</param>
        /// <param name="login">Login to use with item</param>
        /// <param name="email">Email to use with item</param>
        /// <param name="url">URL in which the password works for</param>
        /// <param name="tags">Tag to put in item</param>
        /// <param name="modifiedByAnyOne">
        /// Modified (by editing) by anyone or not?
        /// true: anyone
        /// false: not anyone
        /// Note: Shall be a string!
        /// </param>
        /// <returns>ID of item created, or empty string in case of error</returns>
        public static async Task<string> EditItem(
            string itemId,
            string label,
            string password,
            string description,
            string folderId,
            string login,
            string email,
            string url,
            string[] tags,
            bool   modifiedByAnyOne
        ) {
            const string RESOURCE = "item";
            // The payload is built exactly as in AddItem, including the folder field and the
            // space-joined tags.
            string formattedString = $"{label};{password};{description};{folderId};{login};{email};{url};";
            var strTags = string.Empty;

            // Tags are space-joined and trimmed as in AddItem, and a null array throws outside the
            // try here too.
            foreach (var tag in tags)
            {
                strTags += tag + " ";
            }
            if (strTags.Length > 0)
            {
                strTags = strTags.Substring(0, strTags.Length - 1);
            }
            formattedString += strTags + ";" + (modifiedByAnyOne == true ? "1" : "0");
            formattedString = Base64Encode(formattedString);

            try
            {   // Call: https://url_teampass/api/index.php/update/item/ITEM_ID/LABEL;PASSWORD;DESCRIPTION;FOLDER;LOGIN;EMAIL;URL;TAG;MODIFIED_BY_ANYONE?apikey=XXXXX
                // The item ID goes unencoded in its own segment before the payload, and the second
                // reply property is returned, as for the add calls.
                return (string)JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{UPDATE}/{RESOURCE}/{itemId}/{formattedString}{ApiKey}")).Properties().ElementAt(1).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return "";
            }
        }

        /// <summary>
        /// Get folder information parameters.
        /// </summary>
        /// <param name="folderId">ID of folder (tree node) to get information from</param>
        /// <returns>Folder information information</returns>
        public static async Task<TeamPassFolder> GetFolderInformation(string folderId)
        {
            const string    RESOURCE = "folder";
            // Created before the request so its properties can be filled one by one; it is
            // discarded, and null returned, if anything fails.
            TeamPassFolder  folder = new TeamPassFolder();

            // Call: https://url_teampass/api/index.php/info/folder/FOLDER?apikey=XXXXXXXXXX
            try
            {
                // The reply is read as a JSON object whose property names are ignored.
                var json_info = JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{INFO}/{RESOURCE}/{folderId}{ApiKey}")).Properties();
                // Turns the property sequence into an array once, so the positional reads below
                // index it instead of enumerating again.
                var array_json_info = json_info as JProperty[] ?? json_info.ToArray();

                // Values are taken by position: first the title, then the personal flag, renewal
                // period, parent ID and path; a reply with fewer than five properties throws and
                // the method returns null. ID, Level and AccessType are not set here.
                folder.Title = (string)array_json_info.ElementAt(0).Value;
                folder.PersonalFolder = (string)array_json_info.ElementAt(1).Value;
                folder.RenewalPeriod = (string)array_json_info.ElementAt(2).Value;
                folder.ParentID = (string)array_json_info.ElementAt(3).Value;
                folder.Path = (string)array_json_info.ElementAt(4).Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Unlike the list-returning methods, failure gives null, so callers must check for
                // it before reading the folder.
                return null;
            }

            return folder;
        }

        /// <summary>
        /// Get the list of folders associated to a username in parameter.
        /// </summary>
        /// <param name="username">Username we want to get item from</param>
        /// <returns>List of TeamPass folders by username</returns>
        public static async Task<List<TeamPassFolder>> GetFolders(string username)
        {
            TeamPassFolder item;
            // The username is placed in the read/userfolders path unencoded.
            const string RESOURCE = "userfolders";
            List<TeamPassFolder> folders = new List<TeamPassFolder>();

            // Call : https://url_teampass/api/index.php/read/userfolders/USERNAME?apikey=XXXXXX
            try
            {
                // The reply is a JSON object whose property values are the folders; the property
                // names are not used.
                var json_user_folders = JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{READ}/{RESOURCE}/{username}{ApiKey}")).Properties();

                foreach(var folder in json_user_folders)
                {
                    item = new TeamPassFolder();

                    // Each value must be a JSON object or the cast throws; keys missing from it
                    // leave the matching properties null.
                    var folder_proprieties = (JObject)folder.Value;

                    // Only ID, Title, Level and AccessType are filled; the other folder properties
                    // stay null.
                    item.ID = (string)folder_proprieties["id"];
                    item.Title = (string)folder_proprieties["title"];
                    item.Level = (string)folder_proprieties["level"];
                    item.AccessType = (string)folder_proprieties["access_type"];

                    folders.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // On failure the folders parsed before the error are returned, so a partial list
                // looks the same as a complete one.
                return folders;
            }

            return folders;
        }

        /// <summary>
        /// Retrieve information of an item, such as label, password, url, login, ...
        /// </summary>
        /// <param name="itemId">ID of the item in question</param>
        /// <returns>Item information</returns>
        public static async Task<List<TeamPassItem>> GetItemInformation(string itemId)
        {
            const string RESOURCE = "items";
            List<TeamPassItem> items = new List<TeamPassItem>();

            // Call: https://url_teampass/api/index.php/read/items/ITEM_ID?apikey=XXXXXXXXXX
            try
            {
                // This endpoint is read as a JSON array with one object per item; a reply that is
                // an object instead throws and gives an empty list.
                var json_all_items = JArray.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{READ}/{RESOURCE}/{itemId}{ApiKey}"));

                for (int i = 0; i < json_all_items.Count(); i++)
                {
                    TeamPassItem item = new TeamPassItem();

                    // Fields are read by JSON key: the password arrives under "pw" and the folder
                    // under "folder_id", and missing keys leave the property null.
                    item.ID = (string)json_all_items[i]["id"];
                    item.Label = (string)json_all_items[i]["label"];
                    item.Description = (string)json_all_items[i]["description"];
                    item.Login = (string)json_all_items[i]["login"];
                    item.Email = (string)json_all_items[i]["email"];
                    item.Url = (string)json_all_items[i]["url"];
                    item.Password = (string)json_all_items[i]["pw"];
                    item.FolderID = (string)json_all_items[i]["folder_id"];
                    item.Path = (string)json_all_items[i]["path"];
                    items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Items added before the failure are kept in the returned list.
                return items;
            }

            return items;
        }

        /// <summary>
        /// Listing items in folder.
        /// The items are those not deleted and accessible.
        /// This request works on folder's ID.
        /// If working on items, use GetItemInformation() or GetItemsInformation() function.
        /// </summary>
        /// <param name="folderId">Folder ID to extract items</param>
        /// <returns>List of items in the folder</returns>
        public static async Task<List<TeamPassItem>> GetItemsInFolder(string folderId)
        {
            // Reading a folder uses read/folder for its items, while GetFolderInformation uses
            // info/folder for the folder's own settings.
            const string RESOURCE = "folder";
            List<TeamPassItem> items = new List<TeamPassItem>();

            // Call: https://url_teampass/api/index.php/read/folder/FOLDER?apikey=XXXXXXXXXX
            try
            {
                // Same read pattern as GetItemInformation, but the ID is a folder's and the array
                // holds that folder's items.
                var json_all_items = JArray.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{READ}/{RESOURCE}/{folderId}{ApiKey}"));

                for (int i = 0; i < json_all_items.Count(); i++)
                {
                    TeamPassItem item = new TeamPassItem();

                    // The mapping is identical to GetItemInformation, including "pw" and
                    // "folder_id".
                    item.ID = (string)json_all_items[i]["id"];
                    item.Label = (string)json_all_items[i]["label"];
                    item.Description = (string)json_all_items[i]["description"];
                    item.Login = (string)json_all_items[i]["login"];
                    item.Email = (string)json_all_items[i]["email"];
                    item.Url = (string)json_all_items[i]["url"];
                    item.Password = (string)json_all_items[i]["pw"];
                    item.FolderID = (string)json_all_items[i]["folder_id"];
                    item.Path = (string)json_all_items[i]["path"];
                    items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // An error gives an empty or partial list, never null.
                return items;
            }

            return items;
        }

        /// <summary>
        /// Retrieve information of multiple items, such as label, password, url, login, ...
        /// </summary>
        /// <param name="itemIds">List of ID of items in question</param>
        /// <returns>Item information</returns>
        public static async Task<List<TeamPassItem>> GetItemsInformation(string[] itemIds)
        {
            // read/items takes one ID or a semicolon list; GetItemInformation sends a single ID.
            const string RESOURCE = "items";
            List<TeamPassItem> items = new List<TeamPassItem>();
            string formattedString = string.Empty;

            // IDs are joined with semicolons, e.g. ["4", "9"] gives "4;9", so several items come
            // back in one array.
            foreach (var id in itemIds)
            {
                formattedString += id + ";";
            }
            // As in DeleteTeamPassFolder, an empty array leaves the string empty.
            formattedString = formattedString.Length > 0 ? formattedString.Substring(0, formattedString.Length - 1) : formattedString;

            // Call: https://url_teampass/api/index.php/read/items/ITEM_ID1;ITEM_ID2;ITEM_ID3?apikey=XXXXXXXXXX
            try
            {
                var json_all_items = JArray.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{READ}/{RESOURCE}/{formattedString}{ApiKey}"));

                for (int i = 0; i < json_all_items.Count(); i++)
                {
                    TeamPassItem item = new TeamPassItem();

                    // Each array element is mapped the same way as in GetItemInformation.
                    item.ID = (string)json_all_items[i]["id"];
                    item.Label = (string)json_all_items[i]["label"];
                    item.Description = (string)json_all_items[i]["description"];
                    item.Login = (string)json_all_items[i]["login"];
                    item.Email = (string)json_all_items[i]["email"];
                    item.Url = (string)json_all_items[i]["url"];
                    item.Password = (string)json_all_items[i]["pw"];
                    item.FolderID = (string)json_all_items[i]["folder_id"];
                    item.Path = (string)json_all_items[i]["path"];
                    items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return items;
            }

            return items;
        }

        /// <summary>
        /// Get the list of items associated to a username in parameter.
        /// </summary>
        /// <param name="username">Username we want to get item from</param>
        /// <returns>List of TeamPass items by username</returns>
        public static async Task<List<TeamPassItem>> GetUserItems(string username)
        {
            TeamPassItem item;
            // The username is placed in the read/userpw path unencoded.
            const string RESOURCE = "userpw";
            List<TeamPassItem> items = new List<TeamPassItem>();

            // Call : https://url_teampass/api/index.php/read/userpw/USERNAME?apikey=XXXXXX
            try
            {
                // Unlike the item reads above, this reply is a JSON object whose property values
                // are the items, as in GetFolders.
                var json_user_items = JObject.Parse(await Client.GetStringAsync($"{Uri}/{API_PATH}/{READ}/{RESOURCE}/{username}{ApiKey}")).Properties();

                foreach (var itemValue in json_user_items)
                {
                    item = new TeamPassItem();

                    // A value that is not a JSON object makes this cast throw, which ends the loop
                    // with the items collected so far.
                    var itemInfo = (JObject)itemValue.Value;

                    // Same key mapping as the array-based readers, so an item has the same
                    // properties whichever call produced it.
                    item.ID = (string)itemInfo["id"];
                    item.Label = (string)itemInfo["label"];
                    item.Description = (string)itemInfo["description"];
                    item.Login = (string)itemInfo["login"];
                    item.Email = (string)itemInfo["email"];
                    item.Url = (string)itemInfo["url"];
                    item.Password = (string)itemInfo["pw"];
                    item.FolderID = (string)itemInfo["folder_id"];
                    item.Path = (string)itemInfo["path"];

                    items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return items;
            }

            return items;
        }
    }
/// <summary>
/// Class that handle TeamPass items
/// </summary>
public class TeamPassItem
    {
        /// <summary>
        /// Plain data holder filled by the item read methods; all values stay strings as sent by
        /// the server, and FolderID comes from the "folder_id" key.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        public string Email
        {
            get;
            set;
        }

        public string FolderID
        {
            get;
            set;
        }

        public string ID
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        public string Login
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the value read from the "pw" key, unchanged.
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }
    }
}
