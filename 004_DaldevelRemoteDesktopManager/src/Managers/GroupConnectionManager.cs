/*
 * Static helpers for connection folder ("group") paths. A path is a backslash-separated string,
 * and a connection's Group may hold several paths joined by semicolons. String helpers such as
 * ConcatGroups, SplitGroup, TrimLastGroup, ToGroup and ReplaceStartGroup split, join and rewrite
 * these paths; SplitGroup caches its results in two shared static dictionaries. The list builders
 * pass each entry's path to the engine's SplitGroup along with hashtables and an output list that
 * are shared across the loop, then order the result with DoSortGroup. MoveConnections collects
 * folders and entries, asks the user about conflicts, clones everything into the destination
 * recursively and saves the clones parents first, using the main window's tree selection to learn
 * which folder of a multi-folder entry is being moved.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionManager
    {
        public static string ConcatGroups(string g1, string g2)
        {
            // Either side empty returns the other unchanged, so no leading or trailing backslash
            // is produced; two empty inputs return g2 as given, which may be null.
            if (string.IsNullOrEmpty(g1)) return g2;
            if (string.IsNullOrEmpty(g2)) return g1;
            return g1 + "\\" + g2;
        }

        public static Business.Connection[] GetAvailableGroups(ConnectionEngine engine, Business.Connection[] allConnections, Business.Connection includeConnection)
        {
            // The filter below checks each group with the engine's security, so an engine is
            // required first.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (Utils.ArrayUtils.IsNullOrEmpty(allConnections) || includeConnection is null)
            {
                return Array.Empty<Business.Connection>();
            }

            // Keeps only group connections the engine's security lets the user add to; the Task
            // result is waited on synchronously for each one.
            Business.Connection[] connectionArray =
                allConnections.Where(c => c.ConnectionType == ConnectionType.Group && engine.Security.CanAdd(c).Result).ToArray();
            // Merging connection as we can move a group inside itself
            if (connectionArray.All(g => string.Compare(g.GroupMain, includeConnection.GroupMain, StringComparison.OrdinalIgnoreCase) != 0))
            {
                // Added only when no kept group shares its GroupMain (compared
                // case-insensitively), so a folder the user cannot add to still appears when it is
                // the moved item's own folder. Union also drops it if the same object is already
                // present.
                connectionArray = connectionArray.Union(new[] { includeConnection }).ToArray();
            }

            return connectionArray;
        }

        public static Business.Connection[] GetAvailableGroups(ConnectionEngine engine, Business.Connection[] allConnections)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (Utils.ArrayUtils.IsNullOrEmpty(allConnections))
            {
                return Array.Empty<Business.Connection>();
            }

            // Same filter as the overload above, without the extra entry.
            return allConnections.Where(c => c.ConnectionType == ConnectionType.Group && engine.Security.CanAdd(c).Result).ToArray();
        }

        /// <summary>
        /// Builds the folder list used for tree or picker display. The first pass records explicit
        /// group connections. The second pass lets the engine fill in every folder path the
        /// qualifying entries sit in, so folders that exist only as a path also appear.
        /// </summary>
        public static List<Business.Connection> GetConnectionGroupList(ConnectionEngine engine, Business.Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            List<Business.Connection> groupArray = new List<Business.Connection>();

            // A null engine yields an empty list instead of an exception, unlike most methods
            // here.
            if (engine == null)
                return groupArray;

            if (Utils.ArrayUtils.IsNullOrEmpty(connections))
            {
                return groupArray;
            }

            // Maps a path without its trailing backslash to the original GroupMain; it is shared
            // with the SplitGroup calls below, so paths added here are not added again there.
            Hashtable hasAttached = new Hashtable();

            foreach (Business.Connection connection in connections)
            {
                if (string.IsNullOrEmpty(connection?.GroupMain))
                    continue;

                string groupKey = TrimSlash(connection.GroupMain);

                // The first group connection seen for a path wins; later duplicates with the same
                // trimmed path are skipped.
                if (connection.ConnectionType == ConnectionType.Group && !hasAttached.ContainsKey(groupKey))
                {
                    groupArray.Add(connection);
                    hasAttached.Add(groupKey, connection.GroupMain);
                }
            }

            // Never written in this method; only the SplitGroup calls receive it, and it is
            // checked so the same GroupMain is not split twice.
            Hashtable attachedItems = new Hashtable();

            foreach (Business.Connection connection in connections)
            {
                if (!string.IsNullOrEmpty(connection?.GroupMain) && !attachedItems.ContainsKey(connection.GroupMain))
                {
                    // Because | binds tighter than &&, credential entries count only when either
                    // flag is set, i.e. (showCredentialGroupOnly | loadCredentialsInSessions) &&
                    // IsCredentialType. Sessions, groups and data entries always count.
                    if (connection.IsSessionType(true) || connection.IsGroupType(true) || connection.IsDataEntryType(true) || (showCredentialGroupOnly | loadCredentialsInSessions && connection.IsCredentialType(true)))
                    {
                        // Global entries have their paths split by the global engine, so their
                        // folders resolve against that engine's connections.
                        if (connection.IsGlobal)
                        {
                            engine.GlobalEngine.SplitGroup(connection.GroupMain, attachedItems, hasAttached, groupArray);
                        }
                        else
                        {
                            engine.SplitGroup(connection.GroupMain, attachedItems, hasAttached, groupArray);
                        }
                    }
                }
            }

            // Sorting happens once after both passes, so the order of the input array does not
            // affect the final order.
            DoSortGroup(engine, groupArray);

            return groupArray;
        }

        public static Business.Connection[] GetConnectionsInGroup(ConnectionEngine engine, string currentGroup, bool excludeGroup, string filter = "", bool isPrivateVault = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // isPrivateVault is accepted but not passed on; only group, exclusion flag and filter
            // reach the engine.
            return engine.FindConnectionsInGroup(currentGroup, excludeGroup, filter);
        }

        /// <summary>
        /// Collects the folders that hold credential entries, plus the folders of entries whose
        /// group details mark them as credential-only. The same shared hashtable scheme is used,
        /// with the engine's SplitGroup filling groupArray.
        /// </summary>
        public static List<Business.Connection> GetCredentialGroupList(ConnectionEngine engine, Business.Connection[] connections)
        {
            List<Business.Connection> groupArray = new List<Business.Connection>();
            Hashtable hasAttached = new Hashtable();

            Hashtable attachedItems = new Hashtable();
            foreach (var connection in connections)
            {
                // && binds before ||, so a credential-only entry qualifies even with an empty
                // GroupMain; the null check on the next condition is there for that case.
                if (connection != null && (!string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType == ConnectionType.Credential || connection.GroupDetails.IsCredendialOnly))
                {
                    if (connection.GroupMain != null && !attachedItems.ContainsKey(connection.GroupMain))
                    {
                        engine.SplitGroup(connection.GroupMain, attachedItems, hasAttached, groupArray);
                    }
                }
            }

            DoSortGroup(engine, groupArray);

            return groupArray;
        }

        /// <summary>
        /// Returns the group connections exactly one level below currentGroup in the current UI
        /// engine, using an ordinal, case-sensitive prefix.
        /// </summary>
        public static Business.Connection[] GetGroupConnectionsInGroup(string currentGroup)
        {
            List<Business.Connection> groupConnections = new List<Business.Connection>();
            string currentGroupWithSlash = StringUtils.EnsureTraillingSlash(currentGroup);
            // Example: "A\B" becomes "A\B\" with 2 backslashes. A group with GroupMain "A\B\C"
            // also has 2 and is kept; "A\B\C\D" has 3 and is not.
            int groupsCount = currentGroupWithSlash.Count(g => g == '\\');
            foreach (var currentConnection in EngineCurrencyManager.CurrentUIEngine.Connections)
            {
                if (!string.IsNullOrEmpty(currentConnection.GroupMain) && currentConnection.ConnectionType == ConnectionType.Group &&
                    currentConnection.GroupMain.StartsWith(currentGroupWithSlash, StringComparison.Ordinal))
                {
                    if (currentConnection.GroupMain.Count(g => g == '\\') - groupsCount == 0)
                    {
                        groupConnections.Add(currentConnection);
                    }
                }
            }

            return groupConnections.ToArray();
        }

        public static string GetGroupName(ConnectionEngine engine, Business.Connection connection, bool resolveVariables = true)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // A group's own GroupMain is its own path, so for groups the parent folder is used
            // instead; for other entries, the folder they sit in.
            string groupMain = connection.IsGroupType(false) ? connection.ParentGroupName : connection.GroupMain;

            if (string.IsNullOrEmpty(groupMain))
            {
                // Returns null or empty as received, without looking anything up.
                return groupMain;
            }

            if (!resolveVariables)
            {
                return groupMain;
            }

            // Variables are resolved only when a group connection exists for the path; otherwise
            // the raw path is returned.
            Business.Connection connectionGroup = engine.FindConnectionGroup(groupMain, true);
            if (connectionGroup is not null)
            {
                groupMain = VariableManager.ReplaceVariables(engine, groupMain, connectionGroup, 0, true);
            }

            return groupMain;
        }

        /// <summary>
        /// Caches for SplitGroup keyed by the path with trailing backslashes removed. One cache
        /// holds splits that keep empty segments and the other holds splits that drop them. Entries
        /// are never removed, and cached arrays are handed out as is, so callers must not modify
        /// them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string[]> splittedGroupCache = new ConcurrentDictionary<string, string[]>();
        private static readonly ConcurrentDictionary<string, string[]> splittedGroupWithoutEmptyEntriesCache = new ConcurrentDictionary<string, string[]>();

        /// <summary>
        /// Same shared-hashtable scheme as the credential list, but only for session tool entries
        /// that have a folder.
        /// </summary>
        public static List<Business.Connection> GetSessionToolGroupList(ConnectionEngine engine, Business.Connection[] connections)
        {
            List<Business.Connection> groupArray = new List<Business.Connection>();
            Hashtable hasAttached = new Hashtable();

            Hashtable attachedItems = new Hashtable();
            foreach (var connection in connections)
            {
                if (string.IsNullOrEmpty(connection.GroupMain) || connection.ConnectionType != ConnectionType.SessionTool)
                {
                    continue;
                }

                if (!attachedItems.ContainsKey(connection.GroupMain))
                {
                    engine.SplitGroup(connection.GroupMain, attachedItems, hasAttached, groupArray);
                }
            }

            DoSortGroup(engine, groupArray);

            return groupArray;
        }

        public static bool IsInGroup(ConnectionEngine engine, Guid groupID, Business.Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (connection is null)
                return false;

            // The group is looked up across engines, and its children are then listed with the
            // engine that owns it, which may differ from the engine passed in.
            var (cengine, groupConnection) = engine.FindConnectionEx(groupID);
            if (groupConnection is null || !groupConnection.IsGroupType(false))
            {
                return false;
            }


            Business.Connection[] connections = cengine.FindConnectionsInGroup(groupConnection.Group);
            if (Utils.ArrayUtils.IsNullOrEmpty(connections))
            {
                return false;
            }

            // Membership is decided by ID, so a different instance of the same connection still
            // matches.
            return connections.Any(c => c.ID.Equals(connection.ID));
        }

        /// <summary>
        /// Moves or copies folders (groups) and entries into newGroup. When parent is given,
        /// entries become sub-connections of that parent instead. All changes are collected first
        /// and saved at the end; either of the two warning prompts can abort before anything is
        /// saved.
        /// </summary>
        public static void MoveConnections(Business.DataSources.BaseConnectionDataSource datasource, IConnectionSource source, string newGroup, Business.Connection[] connections, string[] groups, bool copy = false, Business.Connection parent = null)
        {
            // True when destination lies strictly inside movedFolder, segment by segment and
            // case-sensitively. Example: destination "A\B\C" and moved "A\B" share both segments
            // and are deeper, giving true; destination "A\BX" against "A\B" differs at segment 2,
            // giving false.
            bool DetectUnmovable(string destination, string movedFolder)
            {
                string[] dArray = destination.Split('\\');
                string[] sArray = movedFolder.Split('\\');

                if (dArray.Length <= sArray.Length)
                {
                    return false;
                }

                for (int i = 0; i < sArray.Length; i++)
                {
                    if (dArray[i] != sArray[i])
                    {
                        return false;
                    }
                }

                return true;
            }


            // Marks folder placeholders built only from a path; entries carrying this tag are
            // never added to the save list themselves.
            const string virtualFolderTag = "{68F45605-9DE7-473B-80DE-EB263D0AC299}";
            List<string> unmovables = new List<string>();
            var groupsToMoveNames = new List<string>();
            List<Business.Connection> groupsToMove = new List<Business.Connection>();
            var engine = datasource?.Engine ?? EngineCurrencyManager.CurrentUIEngine;

            foreach (string group in groups)
            {
                // Skips the destination itself and any folder under a folder queued earlier in
                // this loop, since that folder's recursive move carries it along. A child listed
                // before its parent is not skipped.
                if (group != newGroup && groupsToMove.All(x => !group.StartsWith(x.Group + @"\", StringComparison.Ordinal)))
                {
                    if (DetectUnmovable(newGroup, group))
                    {
                        unmovables.Add(group);
                    }
                    else
                    {
                        // A path with no stored group connection gets a placeholder whose name is
                        // the path's last segment, so the recursion below can still walk its
                        // children.
                        Business.Connection item = engine.FindConnectionGroup(group, true);
                        if (item is null)
                        {
                            item = ConnectionManager.CreateGroupConnection(engine, @group);
                            item.Name = SplitGroup(group).Last();
                            item.Tag = virtualFolderTag;
                        }
                        groupsToMove.Add(item);
                        groupsToMoveNames.Add(item.Group);
                    }
                }
            }

            // True when the destination already directly contains a group whose Group equals one
            // of the queued folder paths.
            bool ShowDuplicateFolderWarning()
            {
                return engine.FindConnectionsInGroup(newGroup)
                    .Where(x => x.ConnectionType == ConnectionType.Group && x.GroupMain == newGroup)
                    .Where(x => groupsToMoveNames.Contains(x.Group))
                    .Any();
            }

            if (ShowDuplicateFolderWarning() && Kernel.UIService.ShowYesNoWarningMessage(Properties.MsgResources.AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue) != DialogResult.Yes)
            {
                return;
            }

            foreach (var conn in connections)
            {
                // Entries whose Group is exactly one of the moved folders are skipped, because
                // that folder's recursion picks them up. With a parent every entry is queued,
                // since each must be reparented.
                if (!groups.Contains(conn.Group) || parent != null)
                {
                    groupsToMove.Add(conn);
                }
            }

            // OK continues without the unmovable folders, which were never queued; Cancel stops
            // before anything is saved.
            if (unmovables.Any() && Kernel.UIService.ShowOKCancelWarningMessage(Properties.MsgResources.YouCannotMoveAParentFolderToItsChildFolder) == DialogResult.Cancel)
            {
                return;
            }

            var connectionsToSave = new List<Business.Connection>();

            // Returns the connection to save, or null to drop it. A sub-connection is dropped when
            // its parent is also being moved. With a target parent, the connection is attached to
            // that parent and takes its folder, with a Deny role override. Otherwise a
            // sub-connection is unparented, falling back to itself when unparenting returns
            // nothing.
            Business.Connection SubconnectionFilter(Business.Connection subConnection)
            {
                if (subConnection is null)
                {
                    return null;
                }

                if (subConnection.IsSubConnection && connections.Any(i => i.IDString == subConnection.ParentID))
                {
                    return null;
                }

                if (parent is object)
                {
                    subConnection.Security.RoleOverride = SecurityRoleOverride.Deny;
                    subConnection.ParentID = parent.IDString;
                    subConnection.Group = parent.Group;
                    return subConnection;
                }

                if (subConnection.IsSubConnection)
                {
                    subConnection = Kernel.ActionService.UnParentConnection(engine, subConnection).FirstOrDefault() ?? subConnection;
                }

                return subConnection;
            }

            // Appends clones of entries, rebased into group, to connectionsToSave. Top-level
            // entries come first and then sub-connections, each ordered by folder. oldGroup is set
            // only in recursive calls and names the folder path being replaced.
            void AddConnectionsToList(string group, Business.Connection[] entries, string oldGroup = null)
            {
                foreach (var entry in entries.OrderBy(c => c.IsSubConnection).ThenBy(c => c.GroupMain))
                {
                    Business.Connection saveConnection;
                    if (entry is not null)
                    {
                        if (entry.ConnectionType == ConnectionType.Group)
                        {
                            // Example: group "" with name "Foo" gives "\Foo", which is trimmed to
                            // "Foo"; group "X" gives "X\Foo".
                            var newEntryGroup = (group + @"\" + entry.Name).Trim('\\');
                            saveConnection = entry.Clone(!copy, true);
                            // Direct children only: subgroups whose parent folder is this group,
                            // plus entries whose main folder is this group. The group's own record
                            // is excluded.
                            Business.Connection[] oldChildren = engine.FindConnectionsInGroup(entry.Group).ToArray();
                            oldChildren = oldChildren
                                 .Where(x => x.ConnectionType == ConnectionType.Group && x.ParentGroupName == entry.Group || x.ConnectionType != ConnectionType.Group && x.GroupMain == entry.Group && x != entry)
                                 .ToArray();
                            var previousEntryGroup = saveConnection.GroupMain;
                            saveConnection.Group = newEntryGroup;
                            saveConnection.ResetGroupMain(newEntryGroup);

                            // Recurses before this group is added, so its descendants land earlier
                            // in connectionsToSave; the Reverse call later puts the folder ahead
                            // of its contents.
                            AddConnectionsToList(saveConnection.GroupMain, oldChildren, previousEntryGroup);

                            // When the destination already holds a different group with the same
                            // path, a non-placeholder clone is deleted through ConnectionManager
                            // and then tagged as a placeholder.
                            if (engine.FindConnectionsInGroup(group).Any(x => x.ConnectionType == ConnectionType.Group && x.Group == entry.Group && x.ID != entry.ID))
                            {
                                if (entry.Tag as string != virtualFolderTag)
                                {
                                    ConnectionManager.DeleteConnection(engine, saveConnection);
                                    saveConnection.Tag = virtualFolderTag;
                                }
                            }
                        }
                        else
                        {
                            // The stored version, found by ID, is cloned rather than the passed
                            // instance. An ID that is no longer found is skipped.
                            var oldEntry = engine.FindConnectionEx(entry.ID).connection;
                            var oldChildConnections = engine.FindSubConnections(oldEntry);
                            saveConnection = oldEntry?.Clone(!copy, true);

                            if (saveConnection is null)
                            {
                                continue;
                            }

                            // Entries that have sub-connections skip the filter; their children
                            // are cloned and reparented below instead.
                            if (oldChildConnections.IsNullOrEmpty())
                            {
                                saveConnection = SubconnectionFilter(saveConnection);
                            }

                            if (saveConnection is null)
                            {
                                continue;
                            }

                            bool resetGroupMain = false;
                            // Folders to replace: the one folder being rebased in a recursive
                            // call, otherwise the folders selected in the tree for this entry.
                            var changingGroup = oldGroup is null ? GetConnectionGroupsLookup(entry, group) : oldGroup.ToSingleArray();
                            var groupArray = saveConnection.Group.Split(';');
                            // Only the first matching folder is replaced. Example: Group "A;B"
                            // with GroupMain "A", changing ["A"], destination "C" gives "C;B" and
                            // main folder "C".
                            for (int i = 0; i < groupArray.Length; i++)
                            {
                                if (changingGroup is not null && changingGroup.Contains(groupArray[i]))
                                {
                                    if (saveConnection.GroupMain == groupArray[i])
                                    {
                                        resetGroupMain = true;
                                        saveConnection.ResetGroupMain(@group);
                                    }

                                    groupArray[i] = group;
                                    break;
                                }
                            }


                            saveConnection.Name = copy ? ConnectionManager.FormatCopyName(engine, entry.Name, entry.ConnectionType, group) : entry.Name;
                            // Distinct merges a folder that is now listed twice, e.g. "A;C" moved
                            // from A into C becomes "C;C" and then "C".
                            saveConnection.Group = string.Join(";", groupArray.Distinct());
                            // Each old sub-connection is cloned under the new clone's ID and
                            // folders, and its main folder follows the parent's when the parent's
                            // changed. These clones are added before the parent, so the reverse
                            // saves the parent first.
                            oldChildConnections.OrEmpty().ForEach(s => {
                                var scloned = s.Clone(!copy, false);
                                scloned.Group = saveConnection.Group;
                                scloned.ParentID = saveConnection.IDString;



                                if (resetGroupMain)
                                {
                                    scloned.ResetGroupMain(group);
                                }

                                connectionsToSave.Add(scloned);
                            });
                        }

                        // The check is on the original entry's tag, so placeholder folders from
                        // the first loop are never saved, while their children are.
                        if (entry.Tag as string != virtualFolderTag)
                        {
                            connectionsToSave.Add(saveConnection);
                        }

                    }
                }
            }

            AddConnectionsToList(newGroup, groupsToMove.ToArray());
            // Children and sub-connections were appended before their parents; reversing saves
            // every folder and parent connection before what depends on it.
            connectionsToSave.Reverse();

            void SaveConnections(Business.Connection x)
            {
                // In offline mode, copies are flagged so the offline store records them as copies.
                if (copy && engine.IsOffline)
                {
                    x.OfflineAction = OfflineAction.Copy;
                }

                ConnectionManager.DataSource.ResolvePasswords(engine, x);
                ConnectionManager.SaveConnection(engine, x, null, true, true);
            }

            connectionsToSave.ForEach(SaveConnections);
        }

        /// <summary>
        /// Trailing backslashes are trimmed before caching, so "A\B\" and "A\B" share an entry and
        /// both give ["A","B"]. An empty or null folder gives [""], or an empty array when empty
        /// entries are removed.
        /// </summary>
        public static string[] SplitGroup(string folder, bool removeEmptyEntries = false)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return removeEmptyEntries ? Array.Empty<string>() : new[] { string.Empty };
            }

            folder = folder.TrimEnd('\\');

            string[] splittedGroup;
            if (removeEmptyEntries)
            {
                if (splittedGroupWithoutEmptyEntriesCache.TryGetValue(folder, out splittedGroup))
                {
                    return splittedGroup;
                }

                // With removal, "A\\B" gives ["A","B"]; without it, the empty middle segment is
                // kept.
                splittedGroup = folder.Split('\\', StringSplitOptions.RemoveEmptyEntries);
                splittedGroupWithoutEmptyEntriesCache.TryAdd(folder, splittedGroup);
            }
            else
            {
                if (splittedGroupCache.TryGetValue(folder, out splittedGroup))
                {
                    return splittedGroup;
                }

                splittedGroup = folder.Split('\\');
                splittedGroupCache.TryAdd(folder, splittedGroup);
            }

            return splittedGroup;
        }

        /// <summary>
        /// Returns one group connection for each element that Business.Connection.SplitGroup yields
        /// for the path. With isFolder the last element is dropped. Missing groups become virtual
        /// groups, or stay null in the result when allowNull is set.
        /// </summary>
        public static Business.Connection[] SplitInGroupConnections(ConnectionEngine engine, string groupName, bool allowNull, bool isFolder = false)
        {
            if (engine is null)
            {
                return Array.Empty<Business.Connection>();
            }

            var groups = Business.Connection.SplitGroup(groupName);

            if (isFolder && groups.Length > 0)
            {
                Array.Resize(ref groups, groups.Length - 1);
            }

            var ret = new List<Business.Connection>();

            foreach (var group in groups)
            {
                var groupConnection = engine.FindConnectionGroup(group, true);
                if (groupConnection is null && !allowNull)
                {
                    groupConnection = ConnectionManager.CreateVirtualGroupConnection(engine, group);
                }
                ret.Add(groupConnection);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Same as above, but groups are found in the given list by membership in their Groups, and
        /// missing ones always become virtual groups.
        /// </summary>
        public static Business.Connection[] SplitInGroupConnections(ConnectionEngine engine, List<Business.Connection> connections, string groupName, bool isFolder)
        {
            if (connections is null)
            {
                return Array.Empty<Business.Connection>();
            }

            var groups = Business.Connection.SplitGroup(groupName);

            if (isFolder && groups.Length > 0)
            {
                Array.Resize(ref groups, groups.Length - 1);
            }

            var ret = new List<Business.Connection>();

            foreach (var group in groups)
            {
                var groupConnection = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group && c.Groups.Contains(group));
                if (groupConnection is null)
                {
                    groupConnection = ConnectionManager.CreateVirtualGroupConnection(engine, group);
                }
                ret.Add(groupConnection);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Joins the paths with ';' after sorting them with the default string comparer, so
        /// ["B","A"] gives "A;B". Null or empty input gives null.
        /// </summary>
        public static string ToGroup(IEnumerable<string> groups)
        {
            var groupArray = groups?.ToArray();
            if (Utils.ArrayUtils.IsNullOrEmpty(groupArray))
                return null;

            return groupArray?.OrderBy(t => t)?.Aggregate((p, n) => p + ";" + n);
        }

        /// <summary>
        /// Rewrites every semicolon-separated folder of the connection that equals oldGroup or lies
        /// under it, so it starts at newGroup instead.
        /// </summary>
        public static void ReplaceStartGroup(Business.Connection connection, string oldGroup, string newGroup)
        {
            if (connection is null)
                return;

            var groups = connection.Group.Split(';');
            var newGroups = new List<string>();
            foreach (var grpitem in groups)
            {
                //Check exact match
                if (grpitem == oldGroup)
                {
                    newGroups.Add(newGroup);
                }
                else if (string.IsNullOrEmpty(oldGroup))
                {
                    // An empty oldGroup stands for the root, so every folder is prefixed: "B" with
                    // newGroup "X" becomes "X\B".
                    newGroups.Add(ConcatGroups(newGroup, grpitem));
                }
                else if ((grpitem + "\\").StartsWith(oldGroup + "\\", StringComparison.Ordinal))
                {
                    newGroups.Add(ConcatGroups(newGroup, grpitem.Substring(oldGroup.Length + 1)));
                }
                else
                {
                    newGroups.Add(grpitem);
                }
            }

            // The rebuilt list is re-sorted by ToGroup, so the folder order may change.
            connection.Group = GroupConnectionManager.ToGroup(newGroups);
        }

        /// <summary>
        /// "A\B\C\" becomes "A\B"; a single segment like "A" becomes the empty string; null or
        /// empty is returned as is.
        /// </summary>
        public static string TrimLastGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return group;
            }

            group = group.TrimEnd('\\');
            int idx = group.LastIndexOf('\\');
            if (idx >= 0)
            {
                return group.Substring(0, idx);
            }
            return string.Empty;
        }



        /// <summary>
        /// Sorts in place using SortGroup. Any exception thrown during sorting is swallowed,
        /// leaving the list in whatever order Sort reached.
        /// </summary>
        private static void DoSortGroup(ConnectionEngine engine, List<Business.Connection> groupArray)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            try
            {
                groupArray.Sort((Business.Connection a, Business.Connection b) =>
                {
                    return SortGroup(engine, a, b);
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order: nulls first, then groups before non-groups. Across different parent folders, an
        /// item whose parent starts with the other's path goes after it, else the parent paths are
        /// compared as strings. Within the same parent, groups go by descending SortPriority and
        /// then by path.
        /// </summary>
        private static int SortGroup(ConnectionEngine engine, Business.Connection connectionA, Business.Connection connectionB)
        {
            if (connectionA is null && connectionB is null)
            {
                return 0;
            }
            else if (connectionA is null)
            {
                return -1;
            }
            else if (connectionB is null)
            {
                return 1;
            }

            if (connectionA.ConnectionType == ConnectionType.Group && connectionB.ConnectionType != ConnectionType.Group)
                return -1;

            if (connectionB.ConnectionType == ConnectionType.Group && connectionA.ConnectionType != ConnectionType.Group)
                return 1;

            // Paths are compared after variable resolution, so they sort by their displayed text.
            var groupAParentName = VariableManager.ReplaceVariables(engine, connectionA.ParentGroupName, connectionA, 0, true);
            var groupBParentName = VariableManager.ReplaceVariables(engine, connectionB.ParentGroupName, connectionB, 0, true);
            var groupA = VariableManager.ReplaceVariables(engine, connectionA.GroupMain, connectionA, 0, true);
            var groupB = VariableManager.ReplaceVariables(engine, connectionB.GroupMain, connectionB, 0, true);

            if (groupAParentName != groupBParentName)
            {
                // Example: A's parent "X\Y" starts with B's path "X", so B sorts first.
                if (groupAParentName.StartsWith(groupB.NullToEmpty(), StringComparison.Ordinal))
                {
                    return 1; //B Must came first
                }

                if (groupBParentName.StartsWith(groupA.NullToEmpty(), StringComparison.Ordinal))
                {
                    return -1; //A Must came first
                }

                return SortString(groupAParentName, groupBParentName);
            }

            if (connectionA.ConnectionType == ConnectionType.Group && connectionB.ConnectionType == ConnectionType.Group)
            {
                var sortA = connectionA.SortPriority;
                var sortB = connectionB.SortPriority;

                if (connectionA.ConnectionType != ConnectionType.Group) sortA = 0;
                if (connectionB.ConnectionType != ConnectionType.Group) sortB = 0;

                // A higher SortPriority comes first; equal priorities fall through to the name
                // comparison.
                if (sortA > sortB)
                    return -1;

                if (sortA < sortB)
                    return 1;
            }

            return SortString(groupA, groupB);
        }

        /// <summary>
        /// Empty or null values sort before any text. The UseDefaultSort option selects between a
        /// culture-aware case-insensitive comparison and the alphanumeric comparator, both using
        /// the tree view culture.
        /// </summary>
        private static int SortString(string groupA, string groupB)
        {
            if (string.IsNullOrEmpty(groupA) && string.IsNullOrEmpty(groupB))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(groupA))
            {
                return -1;
            }

            if (string.IsNullOrEmpty(groupB))
            {
                return 1;
            }

            if (OptionManager.Options.UseDefaultSort)
            {
                return String.Compare(groupA.NullToEmpty(), groupB.NullToEmpty(), LocalizationManager.TreeViewCultureInfo, CompareOptions.IgnoreCase);
            }

            return Business.AlphaNumericComparator.Compare(groupA.NullToEmpty(), groupB.NullToEmpty(), LocalizationManager.TreeViewCultureInfo);
        }

        /// <summary>
        /// Removes only one trailing backslash: "A\\" becomes "A\".
        /// </summary>
        private static string TrimSlash(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return item;
            }
            else if (item.EndsWith(@"\", StringComparison.Ordinal))
            {
                return item.Substring(0, item.Length - 1);
            }
            else
            {
                return item;
            }
        }

        /// <summary>
        /// Returns the folders an entry is being moved out of, as seen in the active tree. These
        /// are the parent-node tags of the selected nodes for this connection, excluding nodes
        /// already under the target folder groupName. The tree searched depends on which connection
        /// manager is current.
        /// </summary>
        internal static string[] GetConnectionGroupsLookup(Business.Connection connection, string groupName)
        {
            Forms.ITreeConnectionSource treeSource;
            if (PrivateConnectionManager.IsCurrent)
            {
                treeSource = Kernel.UIService.FrmMain?.PersonalConnectionSource;
            }
            else if (GlobalConnectionManager.IsCurrent)
            {
                treeSource = Kernel.UIService.FrmMain?.GlobalConnectionSource;
            }
            else
            {
                treeSource = Kernel.UIService.FrmMain?.CurrentAllConnectionTree;
            }

            // Without a tree (no window) no folder is selected: every folder of the entry changes.
            if (treeSource is null)
                return connection.Groups.Where(g => g != groupName).ToArray();

            IEnumerable<Client.ITreeListNode> selectedConnections = null;
            if (treeSource is not null)
            {
                // Only selected nodes whose connection is still among the tree's current
                // connections are considered.
                var currentIDs = treeSource.CurrentConnections.Select(c => c.ID).ToList();
                selectedConnections = treeSource.CurrentSelectedNodes.Where(n => n?.Tag is Business.Connection conn && currentIDs.Contains(conn.ID));
            }

            // A sub-connection's node sits under its parent connection's node, so the folder is
            // found on the grandparent.
            if (connection.IsSubConnection)
            {
                return selectedConnections?
                    .Where(n => n?.Tag is Business.Connection conn && conn.ID == connection?.ID && n?.ParentNode?.ParentNode?.Tag?.ToString() != groupName)
                    .Select(x => GetParentGroupGrandParent(x) ?? string.Empty)
                    .OfType<string>()
                    .ToArray();
            }

            return selectedConnections?
                .Where(n => n?.Tag is Business.Connection conn && conn.ID == connection?.ID && n?.ParentNode?.Tag?.ToString() != groupName)
                .Select(x => GetParentGroup(x) ?? string.Empty)
                .OfType<string>()
                .ToArray();
        }

        /// <summary>
        /// Returns the parent node's tag. An int tag gives the empty string, and a node without a
        /// parent gives null.
        /// </summary>
        internal static object GetParentGroup(Client.ITreeListNode node)
        {
            if (!(node?.ParentNode?.Tag is int))
            {
                return node?.ParentNode?.Tag;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same rule as GetParentGroup, one level higher; used for sub-connection nodes.
        /// </summary>
        internal static object GetParentGroupGrandParent(Client.ITreeListNode node)
        {
            if (!(node?.ParentNode?.ParentNode?.Tag is int))
            {
                return node?.ParentNode?.ParentNode?.Tag;
            }

            return string.Empty;
        }

    }
}
