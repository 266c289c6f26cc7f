using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Daldevel.RemoteDesktopManager.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Gets an account's password from a CyberArk Central Credential Provider through its REST API
    /// (GET {WebServiceName}/api/Accounts with the application, safe and account in the query).
    /// </summary>
    public static class CyberArkAimManager
    {
        private static readonly HttpClient client = new HttpClient();

        public static CyberArkAimPassword GetPassword(ConnectionEngine engine, CyberArkAimParameter parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (parameters == null || string.IsNullOrEmpty(parameters.Url) || string.IsNullOrEmpty(parameters.ApplicationID))
            {
                return new CyberArkAimPassword { ErrorMessage = "The credential provider's address and the application ID are needed." };
            }

            var query = new Dictionary<string, string>
            {
                { "AppID", parameters.ApplicationID },
                { "Safe", parameters.Safe },
                { "Folder", parameters.Folder },
                { "Object", parameters.ObjectName },
                { "UserName", parameters.UserName },
                { "Address", parameters.Address },
                { "Query", parameters.Query }
            };
            string url = parameters.Url.TrimEnd('/') + "/" + parameters.WebServiceName + "/api/Accounts?"
                + string.Join("&", query.Where(item => !string.IsNullOrEmpty(item.Value)).Select(item => item.Key + "=" + Uri.EscapeDataString(item.Value)));

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                using (HttpResponseMessage response = client.Send(request))
                {
                    string content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    JObject json = string.IsNullOrWhiteSpace(content) ? new JObject() : JObject.Parse(content);
                    if (!response.IsSuccessStatusCode)
                    {
                        return new CyberArkAimPassword
                        {
                            ErrorCode = (string)json["ErrorCode"],
                            ErrorMessage = (string)json["ErrorMsg"] ?? $"{(int)response.StatusCode} {response.ReasonPhrase}"
                        };
                    }

                    return new CyberArkAimPassword
                    {
                        Password = (string)json["Content"],
                        UserName = (string)json["UserName"],
                        Address = (string)json["Address"]
                    };
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is JsonException)
            {
                LogManager.LogDebug(ex);
                return new CyberArkAimPassword { ErrorMessage = ex.Message };
            }
        }
    }
}
