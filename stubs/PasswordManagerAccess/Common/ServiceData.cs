// Stand-in for the PasswordManagerAccess library: the services behind the clients (1Password, Zoho Vault) can't be
// reached here, so their side is kept in JSON files under the folder that PASSWORD_MANAGER_ACCESS_DIR names (by default
// PasswordManagerAccess in the program's settings folder, DALDEVEL_SETTINGS_DIR). The files hold what the service
// knows: accounts with their passwords, authenticator secrets, remembered devices, vaults and items.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using OtpNet;

namespace PasswordManagerAccess.Common
{
    internal static class ServiceData
    {
        public const string FolderVariable = "PASSWORD_MANAGER_ACCESS_DIR";

        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (!string.IsNullOrEmpty(folder))
                    return folder;
                string settings = Environment.GetEnvironmentVariable("DALDEVEL_SETTINGS_DIR");
                return Path.Combine(string.IsNullOrEmpty(settings) ? Path.GetTempPath() : settings, "PasswordManagerAccess");
            }
        }

        public static JsonObject Load(string relativePath)
        {
            string fileName = Path.Combine(Folder, relativePath);
            if (!File.Exists(fileName))
                return null;
            return JsonNode.Parse(File.ReadAllText(fileName)) as JsonObject;
        }

        public static void Save(string relativePath, JsonObject data)
        {
            string fileName = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        public static string Text(JsonObject data, string name) => data?[name]?.GetValue<string>();

        public static bool SameText(string a, string b)
        {
            if (a == null || b == null)
                return false;
            return CryptographicOperations.FixedTimeEquals(System.Text.Encoding.UTF8.GetBytes(a), System.Text.Encoding.UTF8.GetBytes(b));
        }

        /// <summary>
        /// Checks a six-digit code against the account's authenticator secret (base32), one time step either way.
        /// </summary>
        public static bool IsValidCode(string secret, string code)
        {
            if (string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(code))
                return false;
            var totp = new Totp(Base32Encoding.ToBytes(secret));
            return totp.VerifyTotp(code.Trim(), out _, new VerificationWindow(1, 1));
        }

        /// <summary>
        /// The second factor of an account that has one: a device remembered before (its token in the client's
        /// storage) passes; otherwise the code that the UI provides is checked and, when asked, the device remembered.
        /// </summary>
        public static void CheckSecondFactor(JsonObject account, ISecureStorage storage, Func<(string Code, bool RememberMe)?> provideCode)
        {
            string secret = Text(account, "totpSecret");
            if (string.IsNullOrEmpty(secret))
                return;

            var remembered = account["rememberedDevices"] as JsonArray ?? new JsonArray();
            string token = storage?.LoadString("remember-me-token");
            if (!string.IsNullOrEmpty(token))
            {
                foreach (JsonNode node in remembered)
                {
                    if (SameText(node?.GetValue<string>(), token))
                        return;
                }
            }

            var passcode = provideCode();
            if (passcode == null)
                throw new CanceledMultiFactorException("Second factor step is canceled by the user");
            if (!IsValidCode(secret, passcode.Value.Code))
                throw new BadMultiFactorException("Second factor code is not correct");

            if (passcode.Value.RememberMe && storage != null)
            {
                token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                remembered.Add(token);
                account["rememberedDevices"] = remembered;
                storage.StoreString("remember-me-token", token);
            }
        }
    }
}
