/*
 * Keeps the base class's keys list in step with an OpenSSH agent reached through a single
 * OpenSshAgentClient. GetKeysAsync fetches the agent's keys, lists new ones as external and drops
 * listed keys the agent no longer holds. Keys loaded through LoadFromTextAsync are added to the
 * agent first and then listed as not external. StartAsync connects and syncs once. Depending on
 * the configured close mode, StopAsync removes every key from the agent, only the keys this
 * manager added, or none.
 */
using System.Collections.ObjectModel;

using static Daldevel.Protocols.Core.Ssh;

namespace Daldevel.Protocols.Core
{
    internal class OpenSshAgentManager : AgentManager
    {
        private readonly OpenSshAgentClient agent;
        private readonly Upper upper;

        public OpenSshAgentManager(Upper upper)
        {
            this.upper = upper;
            agent = new OpenSshAgentClient(upper);
        }

        /// <summary>
        /// There are two passes. The first adds agent keys that are not yet listed; the second
        /// walks backward so that RemoveAt does not skip entries. For example, a list of [A,B] with
        /// agent keys [B,C] becomes [A,B,C], then [B,C].
        /// </summary>
        public override async Task<ReadOnlyCollection<DAgent.Key>> GetKeysAsync()
        {
            var externalKeys = await agent.GetKeysAsync();

            foreach (var externalKey in externalKeys)
            {
                if (!IsKeyInArray(externalKey))
                {
                    var dAgentKey = new DAgent.Key(externalKey) { isExternal = true };
                    keys.Add(dAgentKey);
                }
            }

            // Remove invalid keys from list
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                bool found = false;
                var dagentKey = keys[i];

                foreach (var externalKey in externalKeys)
                {
                    if (PublicKey.AreEquals(externalKey, dagentKey.key))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    keys.RemoveAt(i);
                }
            }

            return keys.AsReadOnly();
        }

        public override async Task<DAgent.Key> LoadFromTextAsync(string keyText, string? certText, string? password)
        {
            var key = PublicKey.ParsePrivate(keyText, password, upper, false);
            if (key == null)
            {
                // Returned when the private key text cannot be parsed, before the agent is
                // contacted.
                return null;
            }

            if (certText != null)
            {
                var cert = Certificate.FromCertText(certText, key, upper);
                // The certificate is merged into the key, so both the duplicate check and the
                // agent see the combined key.
                key = PublicKey.From(key, cert);
            }

            if (IsKeyInArray(key))
            {
                throw new FailException(CompletionCode.SSH_FAIL_KEY_DUPLICATE);
            }

            // The key is listed only after the agent accepts it; a FailException leaves the list
            // unchanged.
            await agent.AddKeyAsync(key);

            var dagentKey = new DAgent.Key(key);
            keys.Add(dagentKey);
            return dagentKey;
        }

        public override async Task RemoveKeyAsync(DAgent.Key agentKey)
        {
            // A null key means remove everything, from the agent and from the list.
            if (agentKey == null)
            {
                await agent.RemoveAllAsync();
                keys.Clear();
                return;
            }

            for (int i = 0; i < keys.Count; i++)
            {
                // Entries are matched by guid, not by key content. The agent call runs before
                // RemoveAt, so a failed call leaves the entry listed.
                if (keys[i].guid == agentKey.guid)
                {
                    await agent.RemoveKeyAsync(agentKey.key);
                    keys.RemoveAt(i);
                }
            }
        }

            public override async Task StartAsync()
        {
            await agent.ConnectAsync();
            await GetKeysAsync();
        }

        public override async Task StopAsync()
        {
            if (!agent.IsConnected)
            {
                return;
            }

            // The close mode comes from upper's configured value; any mode other than the two
            // handled below leaves the agent untouched.
            var closeMode = (DAgent.CloseMode)upper.Value(60, 0);

            if (closeMode == DAgent.CloseMode.DELETE_ALL)
            {
                await agent.RemoveAllAsync();
            }
            else if (closeMode == DAgent.CloseMode.KEEP_EXTERNAL)
            {
                for (int i = keys.Count - 1; i >= 0; i--)
                {
                    var key = keys[i];

                    // Only keys this manager loaded are removed, walking backward so RemoveAt
                    // keeps indices valid. External keys stay in the agent and in the list.
                    if (!key.isExternal)
                    {
                        try
                        {
                            await agent.RemoveKeyAsync(key.key);
                        }
                        catch (FailException)
                        {
                            // already gone from the agent: the other keys are still removed
                        }
                        // The entry is dropped even when the agent removal failed.
                        keys.RemoveAt(i);
                    }
                }
            }
        }
    }
}
