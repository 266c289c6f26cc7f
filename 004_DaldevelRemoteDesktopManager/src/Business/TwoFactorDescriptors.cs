using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using OtpNet;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class BaseTwoFactorDescriptor
    {
        public abstract TwoFactorAuthenticationType AuthenticationType { get; }

        public abstract string Name { get; }

        /// <summary>
        /// Asks for the second factor of a data source's logon.
        /// </summary>
        public abstract bool ValidateDataSourceMode(ConnectionEngine engine, TwoFactorInfo info);

        /// <summary>
        /// Asks for the second factor of the application lock; true when the lock has none of this kind.
        /// </summary>
        public virtual bool ValidateApplicationMode(ConnectionEngine engine)
        {
            return true;
        }

        protected static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    public class NoTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.None;

        public override string Name => "None";

        public override bool ValidateDataSourceMode(ConnectionEngine engine, TwoFactorInfo info) => true;
    }

    /// <summary>
    /// Time-based one-time codes (RFC 6238: six digits, 30 seconds, SHA-1) from an authenticator application.
    /// </summary>
    public class GoogleAuthenticatorTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.GoogleAuthenticator;

        public override string Name => "Google Authenticator";

        public override bool ValidateDataSourceMode(ConnectionEngine engine, TwoFactorInfo info)
        {
            return Validate(info?.Key);
        }

        public override bool ValidateApplicationMode(ConnectionEngine engine)
        {
            if (string.IsNullOrEmpty(LockManager.GoogleAuthenticatorKey))
            {
                return true;
            }

            return Validate(LockManager.GoogleAuthenticatorKey);
        }

        /// <summary>
        /// A code is accepted in its time step and the one before or after it.
        /// </summary>
        public static bool IsValidCode(string key, string code)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(code))
            {
                return false;
            }

            var totp = new Totp(Base32Encoding.ToBytes(key.Replace(" ", string.Empty)));
            return totp.VerifyTotp(code.Trim(), out _, new VerificationWindow(1, 1));
        }

        private bool Validate(string key)
        {
            string code = UIService.ShowTwoFactorCode(Name);

            if (code == null)
            {
                return false;
            }

            if (!IsValidCode(key, code))
            {
                UIService.ShowErrorMessage(Properties.MsgResources.TheEnteredPasswordIsInvalid);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// A Yubikey's one-time password, checked by the Yubico validation service (protocol 2.0) at the address of the
    /// setting DALDEVEL_YUBICO_URL, with the client id and key of DALDEVEL_YUBICO_CLIENT_ID and DALDEVEL_YUBICO_SECRET_KEY.
    /// </summary>
    public class YubikeyTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        public const string DefaultValidationUrl = "https://api.yubico.com/wsapi/2.0/verify";

        private const int PublicIdLength = 12;

        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.Yubikey;

        public override string Name => "Yubikey";

        public override bool ValidateDataSourceMode(ConnectionEngine engine, TwoFactorInfo info)
        {
            return Validate(info?.Key);
        }

        public override bool ValidateApplicationMode(ConnectionEngine engine)
        {
            if (string.IsNullOrEmpty(LockManager.Yubikey))
            {
                return true;
            }

            return Validate(LockManager.Yubikey);
        }

        private bool Validate(string yubikey)
        {
            string otp = UIService.ShowTwoFactorCode(Name);

            if (otp == null)
            {
                return false;
            }

            if (!IsValidOtp(yubikey, otp.Trim()))
            {
                UIService.ShowErrorMessage(Properties.MsgResources.TheEnteredPasswordIsInvalid);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The password must come from the key whose public id (its first twelve characters) is registered, and the
        /// validation service must answer OK for this very password and request.
        /// </summary>
        public static bool IsValidOtp(string yubikey, string otp)
        {
            if (string.IsNullOrEmpty(yubikey) || yubikey.Length < PublicIdLength || string.IsNullOrEmpty(otp) || otp.Length < 32 || otp.Length > 48)
            {
                return false;
            }

            if (!string.Equals(otp.Substring(0, PublicIdLength), yubikey.Substring(0, PublicIdLength), StringComparison.Ordinal))
            {
                return false;
            }

            string secretKey = Setting("DALDEVEL_YUBICO_SECRET_KEY", string.Empty);
            string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["id"] = Setting("DALDEVEL_YUBICO_CLIENT_ID", string.Empty),
                ["nonce"] = nonce,
                ["otp"] = otp
            };

            if (!string.IsNullOrEmpty(secretKey))
            {
                parameters["h"] = Sign(parameters, secretKey);
            }

            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
                string query = string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
                string body = client.GetStringAsync(Setting("DALDEVEL_YUBICO_URL", DefaultValidationUrl) + "?" + query).GetAwaiter().GetResult();

                var answer = new SortedDictionary<string, string>(StringComparer.Ordinal);
                foreach (string line in body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    int index = line.IndexOf('=');
                    if (index > 0)
                    {
                        answer[line.Substring(0, index)] = line.Substring(index + 1);
                    }
                }

                if (!string.IsNullOrEmpty(secretKey))
                {
                    answer.TryGetValue("h", out string signature);
                    answer.Remove("h");
                    if (signature != Sign(answer, secretKey))
                    {
                        LogManager.LogError("The Yubico validation answer is not signed with the client's key.");
                        return false;
                    }
                }

                answer.TryGetValue("status", out string status);
                if (status != "OK")
                {
                    LogManager.LogInfo("Yubikey validation: " + status);
                }

                return status == "OK" && answer.TryGetValue("otp", out string echoedOtp) && echoedOtp == otp
                       && answer.TryGetValue("nonce", out string echoedNonce) && echoedNonce == nonce;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        private static string Sign(IDictionary<string, string> parameters, string secretKey)
        {
            string data = string.Join("&", parameters.Select(p => p.Key + "=" + p.Value));
            return Convert.ToBase64String(HMACSHA1.HashData(Convert.FromBase64String(secretKey), Encoding.UTF8.GetBytes(data)));
        }
    }

    /// <summary>
    /// Duo's second factor through its Auth API (v2): the user approves on the device that Duo picks. The API's
    /// address is https://{API hostname} unless the setting DALDEVEL_DUO_URL gives another.
    /// </summary>
    public class DuoTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        private const string AuthPath = "/auth/v2/auth";

        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.Duo;

        public override string Name => "Duo";

        public override bool ValidateDataSourceMode(ConnectionEngine engine, TwoFactorInfo info)
        {
            if (info is null)
            {
                return false;
            }

            return Authenticate(info.DuoApiHostname, info.DuoIntegrationKey, info.DuoSecretKey, info.DuoUsername);
        }

        public override bool ValidateApplicationMode(ConnectionEngine engine)
        {
            if (string.IsNullOrEmpty(LockManager.DuoAuthenticationAccountName))
            {
                return true;
            }

            BaseConnectionDataSource dataSource = engine?.DataSource;
            if (dataSource is null)
            {
                return false;
            }

            return Authenticate(dataSource.DuoApiHostname, dataSource.DuoIntegrationKey, dataSource.DuoSecretKey, LockManager.DuoAuthenticationAccountName);
        }

        public static bool Authenticate(string apiHostname, string integrationKey, string secretKey, string username)
        {
            if (string.IsNullOrEmpty(apiHostname) || string.IsNullOrEmpty(integrationKey) || string.IsNullOrEmpty(secretKey) || string.IsNullOrEmpty(username))
            {
                return false;
            }

            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["device"] = "auto",
                ["factor"] = "auto",
                ["username"] = username
            };
            string body = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            string date = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss '-0000'", CultureInfo.InvariantCulture);
            string canonical = string.Join("\n", date, "POST", apiHostname.ToLowerInvariant(), AuthPath, body);
            string signature = Convert.ToHexString(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(canonical))).ToLowerInvariant();

            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
                using var request = new HttpRequestMessage(HttpMethod.Post, Setting("DALDEVEL_DUO_URL", "https://" + apiHostname).TrimEnd('/') + AuthPath)
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")
                };
                request.Headers.TryAddWithoutValidation("Date", date);
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(integrationKey + ":" + signature)));

                using HttpResponseMessage response = client.Send(request);
                using JsonDocument answer = JsonDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                JsonElement root = answer.RootElement;

                if (root.GetProperty("stat").GetString() != "OK")
                {
                    LogManager.LogInfo("Duo: " + (root.TryGetProperty("message", out JsonElement message) ? message.GetString() : response.StatusCode.ToString()));
                    return false;
                }

                JsonElement result = root.GetProperty("response");
                if (result.TryGetProperty("status_msg", out JsonElement status))
                {
                    LogManager.LogInfo("Duo: " + status.GetString());
                }

                return result.GetProperty("result").GetString() == "allow";
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }
    }
}
