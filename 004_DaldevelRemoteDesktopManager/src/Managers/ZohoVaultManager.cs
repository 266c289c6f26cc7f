/*
 * Wraps the PasswordManagerAccess ZohoVault client. InitializeVault opens a vault and caches it in
 * static state, which GetAccounts then reads. GetAccount instead logs in for each call to fetch a
 * single item and disposes that session afterwards. Both paths pass a two-factor prompt that goes
 * through UIService, and a storage object keyed by a hash of the username. That object keeps
 * "name|identifier|value" strings in OptionManager.OptionSensitive.ZohoVaultSecureStorageList.
 * Failures are logged and shown to the user instead of thrown.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.ZohoVault;

namespace Daldevel.RemoteDesktopManager.Managers
{
	using Client = PasswordManagerAccess.ZohoVault.Client;

	public static class ZohoVaultManager
	{
		#region Members

        /// <summary>
        /// StoreString and LoadString must use the same value, or stored entries cannot be read
        /// back.
        /// </summary>
        private const string encryptionKey = @"{FBD356CE-2D0E-45B8-B61E-9394A7A9C4AC}";

		private static Vault vault;
		public static bool IsInitialized { get; set; }

		#endregion

		/// <summary>
		/// Returns null when the item is missing or when any exception occurs. The session is
		/// disposed in finally even on failure.
		/// </summary>
		public static Account GetAccount(ConnectionEngine engine, string accountId, string username, string password, string passphrase)
		{
			EngineCurrencyManager.AssertNotNull(ref engine);

			Session session = null;
			Account account = null;
			try
			{
				session = Client.LogIn(new Credentials(username, password, passphrase), new ZohoVaultTwoFactor(engine), new ZohoVaultSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username)));
				var result = Client.GetItem(accountId, session);
				result.Switch(retrievedItem => { account = retrievedItem; }, noItem => { account = null; });
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
				UIService.ShowErrorMessage(ex.Message);
			}
			finally
			{
				if (session != null)
				{
					session.Dispose();
				}
			}

			return account;
		}

		/// <summary>
		/// Returns an empty array until InitializeVault has succeeded.
		/// </summary>
		public static Account[] GetAccounts()
		{
			if (!IsInitialized || vault == null)
			{
				return new Account[] { };
			}

			return vault.Accounts;
		}

		public static bool InitializeVault(ConnectionEngine engine, string username, String password, String passphrase)
		{
			EngineCurrencyManager.AssertNotNull(ref engine);

			try
			{
				Credentials credentials = new Credentials(username, password, passphrase);
				Settings settings = new Settings(true);
				vault = Client.Open(credentials, settings, new ZohoVaultTwoFactor(engine), new ZohoVaultSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username)));
				// Set only after Open succeeds. A failure leaves the earlier vault and flag
				// unchanged.
				IsInitialized = true;
				return true;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
				UIService.ShowErrorMessage(ex.Message);
			}

			return false;
		}

		#region Sub class
		public class ZohoVaultSecureStorage : ISecureStorage
		{
			private readonly string identifier;

			public ZohoVaultSecureStorage(string identifier)
			{
				this.identifier = identifier;
			}

			public string LoadString(string name)
			{
				// The prefix match ignores case.
				string lookup = name + "|" + identifier;

				foreach (var value in OptionManager.OptionSensitive.ZohoVaultSecureStorageList)
				{
					if (value.StartsWith(lookup, StringComparison.InvariantCultureIgnoreCase))
					{
						// RemoveEmptyEntries drops empty segments, so only entries with exactly
						// three non-empty parts are read. Others are passed over and the search
						// continues, ending in null.
						var splitedValue = value.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
						if (splitedValue.Length == 3)
						{
							return ObfuscationUtils.Deobfuscate(splitedValue[2], encryptionKey);
						}
					}
				}

				return null; // Not found
			}

			public void StoreString(string name, string value)
			{
				// Null or empty values are not stored, so any earlier entry stays as it was.
				if (String.IsNullOrEmpty(value))
				{
					return;
				}

				string lookup = name + "|" + identifier;
				List<string> list = OptionManager.OptionSensitive.ZohoVaultSecureStorageList;

				// Scans from the end and overwrites the last matching entry, otherwise appends.
				// For name "token" and identifier "ab", the stored entry is "token|ab|" followed
				// by the encoded value.
				for (int index = list.Count - 1; index >= 0; index--)
				{
					if (list[index].StartsWith(lookup, StringComparison.InvariantCultureIgnoreCase))
					{
						list[index] = lookup + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey);
						return;
					}
				}

				list.Add(lookup + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey));
			}
		}

		/// <summary>
		/// Bridges the library's two-factor request to a dialog for the given engine.
		/// </summary>
		public class ZohoVaultTwoFactor : Ui.IUi
		{
			private readonly ConnectionEngine engine;
			private string code;
			private bool rememberMe;

			public ZohoVaultTwoFactor(ConnectionEngine engine)
			{
				this.engine = engine;
			}

			public Ui.Passcode ProvideGoogleAuthPasscode()
			{
				IZohoTwoFactorResult result = UIService.ShowZohoVaultTwoFactorAuthentification(engine);

				if (result.Cancel)
				{
					// Cancelling the dialog returns Ui.Passcode.Cancel and leaves code and
					// rememberMe untouched.
					return Ui.Passcode.Cancel;
				}

				rememberMe = result.RememberMe;
				code = result.Code;
				return new Ui.Passcode(code, rememberMe);
			}
		}
		#endregion
	}
}
