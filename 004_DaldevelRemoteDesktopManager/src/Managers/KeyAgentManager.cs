/*
 * Wraps a key agent so private keys can be loaded, listed and removed, and keeps a saved list of
 * key file paths in the options so they can be loaded again at start. StartAgent creates the
 * agent, hooks its password-prompt and log events, starts it, and then loads keys. It loads from
 * the shared and user credential lists, the personal key and credential templates, and the saved
 * path list. Connections flagged for automatic loading go through LoadConnection, which resolves
 * variables and secrets into private key data. That data is handed to AddKeyFromFile for a key
 * file, or to AddKeyFromText for inline OpenSSH data. The saved path list lives in
 * OptionManager.OptionExtension and is written back after every change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KeyAgentManager
    {
        #region Properties

        public static bool IsRunning
        {
            get { return DAgent.IsRunning; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false with no message when the agent is not running or the file does not exist.
        /// An empty password is passed to the agent as a null secret. Password errors are shown
        /// even when isSilent is true; other failures show a message only when isSilent is false.
        /// </summary>
        public static bool AddKeyFromFile(string fileName, bool saveToOptions, string password, bool isSilent)
        {
            if (!IsRunning) return false;
            if (!File.Exists(fileName)) return false;

            try
            {
                SecretString? secretString = null;
                if (!string.IsNullOrEmpty(password))
                    secretString = SecretStringUtils.FromString(password);

                CompletionCode res = DAgent.AddKeyFromFile(fileName, secretString);

                // Checked before the general failure branch, so a bad password never reaches the
                // silent-or-not choice below.
                if (res == CompletionCode.ErrorInvalidPassword || res == CompletionCode.ErrorBadPassword)
                {
                    UIService.ShowErrorMessage(MsgResources.TheEnteredPasswordIsInvalid);
                    return false;
                }

                if (res != CompletionCode.Success)
                {
                    LogManager.LogDebug("Unable to add the key: " + res.ToString());

                    if (!isSilent)
                    {
                        if (res == CompletionCode.ErrorKeyAlreadyAdded)
                            UIService.ShowErrorMessage(MsgResources.ThePrivateKeyIsAlreadyAddedToTheKeyAgent);
                        else if (res == CompletionCode.ErrorUnsupportedKeyType)
                            UIService.ShowErrorMessage(MsgResources.ThePrivateKeyFormatIsNotSupportedByTheKeyAgent);
                        else
                            UIService.ShowErrorMessage(MsgResources.UnableToAddThePrivateKeyPleaseCheckTheLogs);
                    }

                    return false;
                }

                // The path is stored only after the agent accepted the key, so StartAgent later
                // replays only files that loaded once.
                if (saveToOptions)
                    SaveKeyFileToOptions(fileName);
            }
            catch (Exception ex)
            {
                // Drops the path from the saved list on any exception. A saved file that throws
                // while StartAgent replays the list is therefore removed and not tried at the next
                // start.
                RemoveKeyFileFromOptions(fileName);
                LogManager.LogSilentError(ex);
                UIService.ShowErrorMessage(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike AddKeyFromFile there is no silent mode, and nothing is saved to the options.
        /// Every failure code shows a message; name is passed through to the agent with the key
        /// data.
        /// </summary>
        public static bool AddKeyFromText(string data, string? name, string password)
        {
            if (!IsRunning) return false;
            if (string.IsNullOrEmpty(data)) return false;

            try
            {
                SecretString? secretString = null;
                if (!string.IsNullOrEmpty(password))
                    secretString = SecretStringUtils.FromString(password);

                CompletionCode res = DAgent.AddKeyFromText(data, name, secretString);
                if (res == CompletionCode.ErrorKeyAlreadyAdded)
                {
                    UIService.ShowErrorMessage(MsgResources.ThePrivateKeyIsAlreadyAddedToTheKeyAgent);
                    return false;
                }
                else if (res == CompletionCode.ErrorInvalidPassword || res == CompletionCode.ErrorBadPassword)
                {
                    UIService.ShowErrorMessage(MsgResources.TheEnteredPasswordIsInvalid);
                    return false;
                }
                else if (res == CompletionCode.ErrorUnsupportedKeyType)
                {
                    UIService.ShowErrorMessage(MsgResources.ThePrivateKeyFormatIsNotSupportedByTheKeyAgent);
                    return false;
                }
                else if (res != CompletionCode.Success)
                {
                    LogManager.LogSilentError("Unable to add the key: " + res.ToString());
                    UIService.ShowErrorMessage(MsgResources.UnableToAddThePrivateKeyPleaseCheckTheLogs);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                UIService.ShowErrorMessage(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does not check IsRunning first, unlike the add and remove methods.
        /// </summary>
        public static DAgent.Key[] GetAllKeys()
        {
            return DAgent.GetKeyList();

        }

        /// <summary>
        /// Applies the same automatic-load filter as the local Load in StartAgent: credential
        /// connections of private key type with automatic loading turned on.
        /// </summary>
        internal static void LoadConnections(ConnectionEngine engine, Connection[] connections)
        {
            foreach (Connection current in connections)
            {
                if (current.ConnectionType == ConnectionType.Credential && current.Credentials.CredentialType == CredentialResolverConnectionType.PrivateKey && current.Credentials.PrivateKeyAutomaticallyLoadToKeyAgent)
                {
                    LoadConnection(engine, current, true);
                }
            }
        }



        /// <summary>
        /// Returns false for a null connection, for key data that cannot be resolved, and for
        /// inline keys that are not OpenSSH. The engine may be replaced through the ref call, and
        /// all later calls use the result. Variables and secrets are resolved on a copy, so the
        /// stored connection is left as it is.
        /// </summary>
        public static bool LoadConnection(ConnectionEngine engine, Connection connection, bool isSilent = true)
        {
            if (connection == null) return false;
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            Connection connectionWithVariable = VariableManager.ApplyVariables(engine, false, false, connection, silent: true, resolvePrivateKey: true);
            ActionService.ResolveSensitivesAndPasswords(engine, connectionWithVariable);

            DataPrivateKey? privateKeyData = null;

            if (connectionWithVariable.ConnectionType == ConnectionType.Credential)
            {
                privateKeyData = ConnectionTypeManager.GetPrivateKey(engine, connectionWithVariable);
            }
            else
            {
                (ConnectionEngine privateKeyEngine, Connection? privateKeyConnection) = PrivateKeyManager.Find(engine, connection, connection.Terminal.PrivateKeyType!);
                privateKeyData = PrivateKeyManager.ResolvePrivateKey(privateKeyEngine, privateKeyConnection, connectionWithVariable);
            }

            if (privateKeyData == null)
                return false;

            // A file name takes priority. If the key data has both a file name and inline data,
            // only the file is loaded.
            if (!string.IsNullOrEmpty(privateKeyData.PrivateKeyFileName))
            {
                // Keys that come from connections are loaded silently and are not added to the
                // saved path list. They are reloaded from their connections instead.
                return AddKeyFromFile(privateKeyData.PrivateKeyFileName, false, privateKeyData.PrivateKeyPassPhrase, true);
            }
            else if (privateKeyData.PrivateKeyType == PrivateKeyType.OpenSSH)
            {
                if (string.IsNullOrEmpty(privateKeyData.PrivateKeyData)) return false;

                // The connection name becomes the key's name in the agent.
                return AddKeyFromText(privateKeyData.PrivateKeyData, connectionWithVariable.Name!, privateKeyData.PrivateKeyPassPhrase);
            }

            return false;
        }


        public static void RemoveAllKeyFilesFromOptions()
        {
            OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles.Clear();
            OptionManager.SaveOptionExtension();
        }

        /// <summary>
        /// Empties both the agent and the saved path list, so nothing from files is reloaded at the
        /// next start.
        /// </summary>
        public static void RemoveAllKeys()
        {
            if (!IsRunning) return;

            DAgent.RemoveAllKeys();
            RemoveAllKeyFilesFromOptions();
        }

        /// <summary>
        /// The key's Path is removed from the saved list so StartAgent does not load it back.
        /// </summary>
        public static void RemoveKey(DAgent.Key sshKey)
        {
            if (!IsRunning) return;

            DAgent.RemoveKey(sshKey);
            RemoveKeyFileFromOptions(sshKey.Path);
        }

        public static void RemoveKeyFileFromOptions(string fileName)
        {
            OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles.Remove(fileName);
            OptionManager.SaveOptionExtension();
        }

        /// <summary>
        /// Each key goes through RemoveKey, so the options are saved once per key.
        /// </summary>
        public static void RemoveKeys(DAgent.Key[] sshKeys)
        {
            if (!IsRunning) return;

            foreach (DAgent.Key key in sshKeys)
                RemoveKey(key);
        }
        /// <summary>
        /// Removing before adding means that saving a path already in the list does not add a
        /// second copy.
        /// </summary>
        public static void SaveKeyFileToOptions(string fileName)
        {
            OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles.Remove(fileName);
            OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles.Add(fileName);
            OptionManager.SaveOptionExtension();
        }

        /// <summary>
        /// Order matters: Create, hook events, Start, check that the agent is running, then load
        /// keys. If the agent is not running, the message depends on the agent type: failure to
        /// connect for the OpenSSH agent, failure to start otherwise. The agent is then released.
        /// An exception at any step stops and releases the agent and shows its message.
        /// </summary>
        public static void StartAgent(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            try
            {
                // Each list is loaded with the engine that owns it, so variables and keys are
                // resolved against that engine.
                static void Load(ConnectionEngine engine, Connection[] connections)
                {
                    foreach (Connection current in connections)
                    {
                        if (current.ConnectionType == ConnectionType.Credential && current.Credentials.CredentialType == CredentialResolverConnectionType.PrivateKey && current.Credentials.PrivateKeyAutomaticallyLoadToKeyAgent)
                        {
                            LoadConnection(engine, current);
                        }
                    }
                }

                DAgent.Create();

                // Unsubscribing first keeps one handler per event when StartAgent runs more than
                // once.
                DAgent.NeedKeyPassword -= new DAgent.NeedSecretStringHandler(NeedKeyPassword);
                DAgent.NeedKeyPassword += new DAgent.NeedSecretStringHandler(NeedKeyPassword);

                DAgent.Log -= new LogEventHandler(KeyAgentLog);
                DAgent.Log += new LogEventHandler(KeyAgentLog);

                DAgent.Start();

                if (!DAgent.IsRunning)
                {
                    if (DaldevelProtocols.SshAgentType == SshAgentType.OpenSSHAgent)
                        UIService.ShowErrorMessage(MsgResources.UnableToConnectToTheKeyAgent);
                    else
                        UIService.ShowErrorMessage(MsgResources.UnableToStartTheKeyAgent);

                    DAgent.Release();

                    return;
                }

                Connection[] array = engine.SharedEngine.Credentials;
                if (!array.IsNullOrEmpty())
                    Load(engine.SharedEngine, array);

                // User credentials are loaded only when the context supports a user vault.
                if (engine.Context.IsUserVaultSupported)
                {
                    array = engine.UserEngine.Credentials;
                    if (!array.IsNullOrEmpty())
                        Load(engine.UserEngine, array);
                }

                // Both templates are built with the current engine and are skipped when null.
                Connection? myKey = TemplateManager.CreateMyPersonalPrivateKey(engine, false);
                if (myKey != null)
                    Load(engine, (new Connection[] { myKey }));

                Connection? myCredentials = TemplateManager.CreateMyPersonalCredentials(engine, false);
                if (myCredentials != null)
                    Load(engine, (new Connection[] { myCredentials }));

                // Saved paths are replayed silently with no password. Keys that need one rely on
                // the agent's NeedKeyPassword event.
                foreach(string fileName in OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFilesArray)
                    AddKeyFromFile(fileName, false,null,true);
            }
            catch (Exception ex)
            {
                DAgent.Stop();
                DAgent.Release();
                LogManager.LogSilentError(ex);
                UIService.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Removes every key before stopping but leaves the saved path list alone, so the next
        /// StartAgent loads those files again.
        /// </summary>
        public static void StopAgent()
        {
            if (!IsRunning) return;

            DAgent.RemoveAllKeys();
            DAgent.Stop();
            DAgent.Release();
        }
    #endregion
        #region Private Methods

        /// <summary>
        /// KeyUsed events go to their own log entry; every other type is logged as debug with the
        /// type name in front.
        /// </summary>
        private static void KeyAgentLog(object sender, LogType type, string message)
        {
            if (type == LogType.KeyUsed)
            {
                LogManager.LogKeyAgentKeyUsed(message);
            }
            else
            {
                LogManager.LogDebug("KeyAgentLog " + type.ToString() + ": " + message);
            }
        }

        /// <summary>
        /// The prompt shows the key path, or the key info when the path is empty. A cancelled or
        /// empty entry returns null.
        /// </summary>
        private static SecretString? NeedKeyPassword(string keypath, string keyinfo)
        {
            string? password = UIService.ShowKeyAgentKeyPassword(string.IsNullOrEmpty(keypath) ? keyinfo : keypath);

            if (string.IsNullOrEmpty(password))
                return null;

            return SecretStringUtils.FromString(password); 
        }

        #endregion Private Methods
    }
}
