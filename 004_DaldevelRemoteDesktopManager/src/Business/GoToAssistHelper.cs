/*
 * Drives remote-support sessions against the support service's REST API. GenerateAccessToken gets
 * an access token in one of two ways: it refreshes a stored refresh token, or, failing that, it
 * shows the interactive sign-in and exchanges the returned code through OAuth2Api and the shared
 * ApiInvoker. The new refresh token is then stored under the connection. The access token is sent
 * as the Authorization header to list companies, page through unattended machines and create a
 * screen-sharing session whose launch link is opened with the macOS open command. All REST calls
 * share one static cookie container, and the company, machine and session calls need a token
 * obtained first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;
using static System.Convert;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class GoToAssistHelper
    {
        #region Nested types

        /// <summary>
        /// Builds and sends the token requests for OAuth2Api through one shared instance, always
        /// authenticating with HTTP Basic credentials made from the consumer key and secret.
        /// </summary>
        public class ApiInvoker
        {
            private static readonly ApiInvoker instance =
                new ApiInvoker();

            /// <summary>
            /// Applied after the caller's headers, so it overwrites a caller header of the same
            /// name.
            /// </summary>
            private readonly Dictionary<string, string> defaultHeaderMap =
                new Dictionary<string, string>
                {
                    {"CALLING_CLIENT", "GoToCoreLib .NET SDK version 1.0.0"}
                };

            public static ApiInvoker GetInstance()
            {
                return instance;
            }

            /// <summary>
            /// Returns its input unchanged, so query keys and values go into the URL as given;
            /// GenerateAccessToken escapes the redirect URI itself before passing it in.
            /// </summary>
            public string EscapeString(string str)
            {
                return str;
            }

            /// <summary>
            /// Forwards to the private overload that builds, sends and parses the request.
            /// </summary>
            public GoToAssistLoginResponse InvokeAPI(string basePath, string path, string method, Dictionary<string, string> queryParams,
           object body, Dictionary<string, string> headerParams, Type responseType, string contentType)
            {
                return InvokeAPI(basePath, path, method, queryParams, headerParams, contentType);
            }

            /// <summary>
            /// Sends every parameter in the query string with no body, then reads refresh_token and
            /// access_token from a 200 OK JSON reply.
            /// </summary>
            private GoToAssistLoginResponse InvokeAPI(string basePath, string path, string method, Dictionary<string, string> queryParams,
         Dictionary<string, string> headerParams, string contentType)
            {
                var queryString = new StringBuilder();

                // Entries with a null value are skipped; the first kept entry is prefixed with ?
                // and later ones with &, e.g. grant_type=refresh_token and refresh_token=abc give
                // ?grant_type=refresh_token&refresh_token=abc.
                foreach (var queryParamItem in queryParams)
                {
                    var value = queryParamItem.Value;
                    if (value != null)
                    {
                        queryString.Append(queryString.ToString().Length == 0 ? "?" : "&");
                        queryString.Append(EscapeString(queryParamItem.Key)).Append("=")
                            .Append(EscapeString(value));
                    }
                }

                // Drops one trailing slash so that joining with a path such as /token leaves a
                // single separator.
                basePath = basePath.EndsWith("/") ? basePath.Substring(0, basePath.Length - 1) : basePath;
                var client = (HttpWebRequest)WebRequest.Create(basePath + path + queryString);
                client.Method = method;
                // The Basic credential is the Base64 of key:secret, encoded with Encoding.Default.
                var bytes = Encoding.Default.GetBytes(CONSUMER_KEY + ":" +
                                                      CONSUMER_SECRET);
                client.Headers.Add("Authorization", "Basic " + ToBase64String(bytes));
                client.ContentType = contentType;
                client.Accept = "application/json";

                foreach (var headerParamsItem in headerParams)
                {
                    // A caller Accept replaces the JSON default only when non-empty; any other
                    // caller header is set by name, replacing an earlier value.
                    if (headerParamsItem.Key == "Accept" && !string.IsNullOrEmpty(headerParamsItem.Value))
                        client.Accept = headerParamsItem.Value;
                    else
                        client.Headers[headerParamsItem.Key] = headerParamsItem.Value;
                }

                foreach (var defaultHeader in defaultHeaderMap)
                {
                    client.Headers[defaultHeader.Key] = defaultHeader.Value;
                }

                // An unexpected method is only logged; the request is still sent with it.
                if (method != "GET" &&
                    method != "HEAD" && method != "POST" &&
                    method != "PUT" && method != "DELETE")
                {
                    LogManager.LogDebug("Unexpected method " + method);
                }

                try
                {
                    var response = new GoToAssistLoginResponse();
                    using (var httpWebResponse = (HttpWebResponse)client.GetResponse())
                    {
                        if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                            {
                                var jsonResponse =
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(streamReader.ReadToEnd());

                                // A missing token field makes the indexer return null and ToString
                                // throw, which the catch below turns into a null result.
                                response.RefreshToken = jsonResponse["refresh_token"].ToString();
                                response.AccessToken = jsonResponse["access_token"].ToString();

                                return response;
                            }
                        }
                    }

                    // Reached for a success status other than 200: the response goes back with no
                    // tokens set rather than as null.
                    return response;
                }
                catch (Exception e)
                {
                    // Network failures, HTTP error statuses (thrown as WebException by
                    // GetResponse) and malformed replies all end here; callers treat null as a
                    // failed token request.
                    LogManager.LogDebug(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Implements the authorization-code and refresh-token grants against the OAuth v2
        /// endpoints under basePath.
        /// </summary>
        public class OAuth2Api
        {
            private readonly ApiInvoker apiInvoker = ApiInvoker.GetInstance();
            private readonly String basePath = OptionManager.Options.GoToAssistApiUrl + "/oauth/v2";

            /// <summary>
            /// Exchanges the code captured by the sign-in page for tokens; redirectUri must match
            /// the one in the authorize URL, so GenerateAccessToken passes the same escaped value
            /// to both.
            /// </summary>
            public GoToAssistLoginResponse GetAccessTokenResponse(string responseKey, string redirectUri)
            {
                var queryParams = new Dictionary<string, string>
                        {
                {"grant_type", "authorization_code"},
                {"code", responseKey},
                {"redirect_uri", redirectUri}
                }        ;

                var headerParams = new Dictionary<string, string>()           ;
                return apiInvoker.InvokeAPI(basePath, "/token", "POST",
                        queryParams,
                        null,
                        headerParams,
                        typeof(GoToAssistLoginResponse),
                        "application/x-www-form-urlencoded");
            }

            /// <summary>
            /// Both arguments are inserted into the URL as is, so redirectUrl must already be
            /// escaped.
            /// </summary>
            public string GetOAuth2AuthorisationUrl(string clientId, string redirectUrl)
            {
                return string.Format(
                    basePath + "/authorize?client_id={0}&response_type=code&redirect_uri={1}",
                    clientId, redirectUrl);
            }

            /// <summary>
            /// Trades a stored refresh token for a new token pair; a null result makes
            /// GenerateAccessToken fall back to interactive sign-in.
            /// </summary>
            public GoToAssistLoginResponse GetRefreshTokenResponse(string refreshToken, string redirectUri)
            {
                var queryParams = new Dictionary<string, string>
                        {
                {"grant_type", "refresh_token"},
                {"refresh_token", refreshToken},
                {"redirect_uri", redirectUri}
                }        ;

                var headerParams = new Dictionary<string, string>()           ;
                return apiInvoker.InvokeAPI(basePath, "/token", "POST",
                        queryParams,
                        null,
                        headerParams,
                        typeof(GoToAssistLoginResponse),
                        "application/x-www-form-urlencoded");
            }
        }

        #endregion

        #region Constant Data

        /// <summary>
        /// Static and shared by the company, machine and session requests, so cookies set by one
        /// reply are sent with later ones for the life of the process.
        /// </summary>
        private static readonly System.Net.CookieContainer cookieContainer = new System.Net.CookieContainer();

        private static string API_PATH_COMPANIES => OptionManager.Options.GoToAssistApiUrl + "/G2A/rest/v1/companies";
        private static string API_PATH_SESSIONS => OptionManager.Options.GoToAssistApiUrl + "/G2A/rest/v1/sessions";
        private static string APPLICATION_URL => OptionManager.Options.GoToAssistApiUrl;
        private const string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        private const string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
        private const string EXECUTABLE_NAME = "g2ax_expert_mac_x86.dmg";

        #endregion

        /// <summary>
        /// Returns an access token, or an empty string when none could be obtained. With no refresh
        /// token it goes straight to interactive sign-in; with one it first tries a refresh and
        /// signs in only if that returns null. Each successful path stores the new refresh token
        /// for connectionID, so the next call can refresh instead of prompting.
        /// </summary>
        public static string GenerateAccessToken(ConnectionEngine engine, string userName, string userPassword, string refreshToken = "", Guid connectionID = new Guid())
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            OAuth2Api api = new OAuth2Api();

            // Escaped once and reused for the authorize URL and both token requests, keeping
            // redirect_uri identical across them.
            var encodedRedirectUrl = Uri.EscapeDataString(APPLICATION_URL);

            string apiUrl = api.GetOAuth2AuthorisationUrl(CONSUMER_KEY, encodedRedirectUrl);
            if (string.IsNullOrEmpty(refreshToken))
            {
                // Shows the sign-in page for apiUrl and returns the authorization code it
                // captures.
                string responseKey = UIService.ShowGoToAssistLogin(engine, userName, userPassword, true, APPLICATION_URL, apiUrl);
                var response = api.GetAccessTokenResponse(responseKey, encodedRedirectUrl);

                if (response != null)
                {
                    OptionManager.OptionExtension.AddGoToAssistRefreshToken(connectionID, response.RefreshToken);
                    return response.AccessToken;
                }
            }
            else
            {
                var response = api.GetRefreshTokenResponse(refreshToken, encodedRedirectUrl);
                // A refresh that fails for any reason falls back to the same sign-in as the
                // first-time path.
                if (response == null)
                {
                    string responseKey = UIService.ShowGoToAssistLogin(engine, userName, userPassword, true, APPLICATION_URL, apiUrl);
                    response = api.GetAccessTokenResponse(responseKey, encodedRedirectUrl);
                }

                if (response != null)
                {
                    OptionManager.OptionExtension.AddGoToAssistRefreshToken(connectionID, response.RefreshToken);
                    return response.AccessToken;
                }
            }

            // Reached only when the token request returned null.
            return String.Empty;
        }

        /// <summary>
        /// An empty token returns an empty list without sending any request.
        /// </summary>
        public static List<GoToAssistCompany> GetCompanies(string accessToken)
        {
            var companies = new List<GoToAssistCompany>();

            if (String.IsNullOrEmpty(accessToken))
            {
                return companies;
            }

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(API_PATH_COMPANIES);
            http.Accept = ("application/json");

            http.ContentType = ("application/json");
            // The token is the whole Authorization value; no scheme prefix is added here.
            http.Headers.Add("Authorization", accessToken);
            http.CookieContainer = cookieContainer;
            try
            {
                using (var httpWebResponse = (HttpWebResponse)http.GetResponse())
                {
                    Stream stream =  httpWebResponse.GetResponseStream();
                    if (stream != null)
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            var obj = JObject.Parse(reader.ReadToEnd());
                            // Each element of the companies array becomes one company; a missing
                            // key throws and is not caught here, since only WebException is
                            // handled.
                            foreach (JToken c in JArray.Parse(obj["companies"].ToString()))
                            {
                                var company = new GoToAssistCompany();
                                company.CompanyId = c["companyId"].ToString();
                                company.CompanyName = c["companyName"].ToString();
                                companies.Add(company);
                            }
                        }
                }
            }
            catch (WebException e)
            {
                // A 404 tells the user that no companies were found; any other WebException is
                // swallowed, leaving the list empty.
                if (e.Response is HttpWebResponse errorResponse && errorResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    UIService.ShowErrorMessage(MsgResources.NoCompaniesFound);
                }
            }

            return companies;
        }

        /// <summary>
        /// Fetches one page of a company's unattended machines per call and recurses with a larger
        /// offset until all are collected; unattendedMachines carries the earlier pages.
        /// </summary>
        public static List<GoToAssistMachine> GetUnnatendedMachines(string companyId, string accessToken, int offset = 0, List<GoToAssistMachine> unattendedMachines = null, int totalMachinesRetrieved = 0)
        {
            try
            {
                if (unattendedMachines == null)
                {
                    unattendedMachines = new List<GoToAssistMachine>();
                }
                using (var httpWebResponse = (HttpWebResponse) CreateMachineGetRequest(companyId, accessToken, offset).GetResponse())
                {
                    var stream = httpWebResponse.GetResponseStream();
                    if (stream != null)
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            var obj = JObject.Parse(reader.ReadToEnd());
                            var machines = JArray.Parse(obj["machines"].ToString());
                            // totalNumMachines is the company's full count, used below to tell
                            // when the last page has been read.
                            var totalNumMachines = JToken.Parse(obj["totalNumMachines"].ToString()).ToObject<int>();

                            // Concat builds a new list of the earlier machines plus this page, in
                            // server order.
                            unattendedMachines = unattendedMachines.Concat(
                                machines.Select(x =>
                                    new GoToAssistMachine()
                                    {
                                        MachineName = (string)x["machineName"],
                                        MachineUuid = (string)x["machineUuid"],
                                        MachineStatus = (string)x["machineStatus"]
                                    }))
                                .ToList();

                            // Stops once offset plus page size covers the total: with 120 machines
                            // and pages of 50, offsets 0 and 50 recurse, and offset 100 brings 20
                            // more, since 100 + 20 >= 120. An empty page ends the paging too.
                            if (machines.Count == 0 || offset + machines.Count >= totalNumMachines)
                            {
                                return unattendedMachines;
                            }

                            // The recursive result holds all later pages and leaves through the
                            // final return below.
                            unattendedMachines = GetUnnatendedMachines(companyId, accessToken, offset + machines.Count,
                                unattendedMachines);
                        }
                }
            }
            catch (WebException e)
            {
                // A 404 shows a message and other web errors are swallowed; in both cases the
                // machines gathered before the failing page are returned.
                if (e.Response is HttpWebResponse errorResponse && errorResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    UIService.ShowErrorMessage(MsgResources.NoMachinesFound);
                }
            }

            return unattendedMachines;
        }

        /// <summary>
        /// Gets a token and opens a session link, either without a machine or for the machine the
        /// user picks. It then opens the package named by EXECUTABLE_NAME from the temp directory.
        /// Any failure is only logged.
        /// </summary>
        public static void StartSession(ConnectionEngine engine, string userName, string password, string companyId,
            GoToAssistOpenSessionModes sessionMode, string refreshToken, Guid connectionID)
        {
            try
            {
                var accessToken = GenerateAccessToken(engine, userName, password, refreshToken, connectionID);

                if (sessionMode == GoToAssistOpenSessionModes.StartWithoutAMachine)
                {
                    // An empty machine UUID asks for a session that is not tied to a machine.
                    Process.Start("open", GenerateUrl(accessToken, string.Empty));
                }
                else
                {
                    var machineUuid = UIService.SelectGoToAssistComputer(engine, companyId, accessToken);
                    // When no machine is picked, no session link is opened, but the package below
                    // is still opened.
                    if (!String.IsNullOrEmpty(machineUuid))
                    {
                        Process.Start("open", GenerateUrl(accessToken, machineUuid));
                    }
                }

                Process.Start("open", FileUtils.Combine(FileManager.TempDirectory, EXECUTABLE_NAME, "/"));
            }
            catch(Exception e)
            {
                    LogManager.LogDebug(e);
            }
        }

        /// <summary>
        /// Like StartSession for a machine already known, with no company or machine selection.
        /// </summary>
        public static void StartSessionWithMachine(ConnectionEngine engine, string userName, string password, string machineUuid, string refreshToken, Guid connectionID)
        {
            try
            {
                var accessToken = GenerateAccessToken(engine, userName, password, refreshToken, connectionID);
                Process.Start("open", GenerateUrl(accessToken, machineUuid));
                Process.Start("open", FileUtils.Combine(FileManager.TempDirectory, EXECUTABLE_NAME, "/"));
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }
        }

        /// <summary>
        /// Builds the GET for one page of a company's machines; companyId goes into the path
        /// unescaped, and offset selects where the page starts.
        /// </summary>
        private static HttpWebRequest CreateMachineGetRequest(string companyId, string accessToken, int offset = 0)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(API_PATH_COMPANIES + "/" + companyId + "/machines?offset=" + offset);
            http.Accept = ("application/json");

            http.ContentType = ("application/json");
            http.Headers.Add("Authorization", accessToken);
            http.CookieContainer = cookieContainer;
            return http;
        }

        /// <summary>
        /// Creates a screen-sharing session and returns its launch link; the JSON body is built by
        /// concatenation, with machineUuid inserted as is and left empty when no machine is wanted.
        /// </summary>
        private static string GenerateUrl(string accessToken, string machineUuid)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(API_PATH_SESSIONS);
            http.Accept = ("application/json");
            http.Headers.Add("Authorization", accessToken);
            http.CookieContainer = cookieContainer;
            http.Method = "POST";

            using (StreamWriter streamWriter = new StreamWriter(http.GetRequestStream()))
            {
                string json = "{\"sessionType\":\"screen_sharing\",\"machineUuid\":\"" + machineUuid + "\"}";
                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            // GetResponse comes after the body stream is closed, which HttpWebRequest needs before
            // it sends a POST.
            using (var httpWebResponse = (HttpWebResponse)http.GetResponse())
            using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream()))
            {
                var obj = JObject.Parse(reader.ReadToEnd());
                // Reads startScreenSharing.launchUrl; building a Uri throws on a malformed link,
                // so the caller's catch logs it before anything is opened.
                return new Uri(obj["startScreenSharing"]["launchUrl"].ToString()).ToString();
            }
        }
    }
}
