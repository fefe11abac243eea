// Stand-in for the Team Foundation Server client library, namespace
// Microsoft.TeamFoundation.VersionControl.Client. The server items $/Project/... are the files and
// folders under the collection folder; workspaces, their pending changes, item ids and the last
// changeset number are kept in the collection's state file, so that separate runs share them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum ItemType
    {
        Any,
        File,
        Folder
    }

    public enum RecursionType
    {
        None,
        OneLevel,
        Full
    }

    public enum ChangeType
    {
        Add,
        Edit,
        Delete
    }

    public class Item
    {
        public string ServerItem { get; internal set; }
        public ItemType ItemType { get; internal set; }
        public byte[] HashValue { get; internal set; }
    }

    public class ItemSet
    {
        public Item[] Items { get; internal set; }
    }

    public class PendingChange
    {
        /// <summary>
        /// In this stub, an id is the 1-based position of the server path in the state file's item
        /// list, matched case-insensitively, and a path not yet listed gets the next number.
        /// </summary>
        public int ItemId { get; internal set; }
        public ChangeType ChangeType { get; internal set; }
        public string ServerItem { get; internal set; }
        public string LocalItem { get; internal set; }
    }

    public class TeamProject
    {
        public string Name { get; internal set; }
        public VersionControlServer VersionControlServer { get; internal set; }
    }

    public class Workstation
    {
        public static readonly Workstation Current = new Workstation();

        /// <summary>
        /// ownerName is ignored here: the stub only rereads the collection's state file into
        /// sourceControl instead of refreshing the workspace cache from a server.
        /// </summary>
        public void EnsureUpdateWorkspaceInfoCache(VersionControlServer sourceControl, string ownerName)
        {
            sourceControl.state = new ServerState(sourceControl.folder);
        }
    }

    internal class Mapping
    {
        public string ServerItem;
        public string LocalItem;
    }

    internal class WorkspaceData
    {
        public string Name;
        public string Owner;
        public List<Mapping> Mappings = new List<Mapping>();
        public List<PendingChange> Changes = new List<PendingChange>();
    }

    // The server's state, one record a line: changeset, item (ids by order), workspace, map, change.
    internal class ServerState
    {
        public readonly string StateFile;
        public int Changeset;
        public List<string> ItemIds = new List<string>();
        public List<WorkspaceData> Workspaces = new List<WorkspaceData>();

        public ServerState(string folder)
        {
            StateFile = Path.Combine(folder, "tfs-state.txt");
            if (!File.Exists(StateFile))
            {
                return;
            }
            foreach (string[] record in File.ReadAllLines(StateFile).Select(line => line.Split('\t')))
            {
                switch (record[0])
                {
                    case "changeset":
                        Changeset = int.Parse(record[1]);
                        break;
                    case "item":
                        ItemIds.Add(record[1]);
                        break;
                    case "workspace":
                        Workspaces.Add(new WorkspaceData { Name = record[1], Owner = record[2] });
                        break;
                    case "map":
                        Workspaces.Last().Mappings.Add(new Mapping { ServerItem = record[1], LocalItem = record[2] });
                        break;
                    case "change":
                        Workspaces.Last().Changes.Add(new PendingChange { ChangeType = (ChangeType)Enum.Parse(typeof(ChangeType), record[1]), ServerItem = record[2], LocalItem = record[3], ItemId = IdOf(record[2]) });
                        break;
                }
            }
        }

        public int IdOf(string serverItem)
        {
            int index = ItemIds.FindIndex(item => string.Equals(item, serverItem, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                ItemIds.Add(serverItem);
                index = ItemIds.Count - 1;
            }
            return index + 1;
        }

        public void Save()
        {
            List<string> lines = new List<string> { "changeset\t" + Changeset };
            lines.AddRange(ItemIds.Select(item => "item\t" + item));
            foreach (WorkspaceData workspace in Workspaces)
            {
                lines.Add("workspace\t" + workspace.Name + "\t" + workspace.Owner);
                lines.AddRange(workspace.Mappings.Select(m => "map\t" + m.ServerItem + "\t" + m.LocalItem));
                lines.AddRange(workspace.Changes.Select(c => "change\t" + c.ChangeType + "\t" + c.ServerItem + "\t" + c.LocalItem));
            }
            File.WriteAllLines(StateFile, lines);
        }
    }

    public class VersionControlServer
    {
        internal readonly string folder;
        internal ServerState state;

        internal VersionControlServer(TfsTeamProjectCollection collection)
        {
            folder = collection.Folder;
            state = new ServerState(folder);
        }

        /// <summary>
        /// In this stub this is the local Environment.UserName, not the identity the server
        /// authenticated.
        /// </summary>
        public string AuthenticatedUser
        {
            get { return Environment.UserName; }
        }

        internal static string ToServerPath(string path)
        {
            string serverPath = path.Replace('\\', '/').TrimEnd('/');
            return serverPath == "$" ? "$/" : serverPath;
        }

        internal static string ToLocalPath(string path)
        {
            return Path.GetFullPath(path.Replace('\\', '/'));
        }

        internal static bool IsUnder(string path, string parent, char separator)
        {
            string prefix = parent.EndsWith(separator.ToString()) ? parent : parent + separator;
            return string.Equals(path, parent, StringComparison.OrdinalIgnoreCase) || path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool Matches(string serverItem, string serverPath, RecursionType recursion)
        {
            switch (recursion)
            {
                case RecursionType.None:
                    return string.Equals(serverItem, serverPath, StringComparison.OrdinalIgnoreCase);
                case RecursionType.OneLevel:
                    return Matches(serverItem, serverPath, RecursionType.None) || Matches(serverItem.Substring(0, Math.Max(2, serverItem.LastIndexOf('/'))), serverPath, RecursionType.None);
                default:
                    return IsUnder(serverItem, serverPath, '/');
            }
        }

        internal string DiskPath(string serverItem)
        {
            return Path.GetFullPath(Path.Combine(folder, serverItem.Substring(2)));
        }

        // The server path for a server or local path, through the mappings of the workspace (of any when null).
        internal string ServerItemFor(string path, WorkspaceData workspace)
        {
            if (path.StartsWith("$"))
            {
                return ToServerPath(path);
            }
            string localPath = ToLocalPath(path);
            Mapping mapping = (workspace == null ? state.Workspaces.SelectMany(w => w.Mappings) : workspace.Mappings)
                .Where(m => IsUnder(localPath, m.LocalItem, Path.DirectorySeparatorChar)).OrderByDescending(m => m.LocalItem.Length).FirstOrDefault();
            return mapping == null ? null : mapping.ServerItem + localPath.Substring(mapping.LocalItem.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        internal string RequireServerItem(string path, WorkspaceData workspace)
        {
            return ServerItemFor(path, workspace) ?? throw new InvalidOperationException("There is no working folder mapping for " + path + ".");
        }

        public bool ServerItemExists(string path, ItemType itemType)
        {
            string diskPath = DiskPath(RequireServerItem(path, null));
            return (itemType != ItemType.Folder && File.Exists(diskPath)) || (itemType != ItemType.File && Directory.Exists(diskPath));
        }

        /// <summary>
        /// Only server paths are handled in this stub; a local path is not mapped through a
        /// workspace, whereas the library accepts both.
        /// </summary>
        public ItemSet GetItems(string path, RecursionType recursion)
        {
            string serverPath = ToServerPath(path);
            string diskPath = DiskPath(serverPath);
            List<string> entries = new List<string>();
            if (File.Exists(diskPath) || Directory.Exists(diskPath))
            {
                entries.Add(diskPath);
            }
            if (Directory.Exists(diskPath) && (recursion != RecursionType.None))
            {
                SearchOption depth = recursion == RecursionType.Full ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                entries.AddRange(Directory.GetFileSystemEntries(diskPath, "*", depth).Where(entry => entry != state.StateFile));
            }
            return new ItemSet
            {
                Items = entries.Select(entry => new Item
                {
                    ServerItem = ("$/" + entry.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar)).Replace(Path.DirectorySeparatorChar, '/'),
                    ItemType = File.Exists(entry) ? ItemType.File : ItemType.Folder,
                    HashValue = File.Exists(entry) ? MD5.Create().ComputeHash(File.ReadAllBytes(entry)) : new byte[0]
                }).OrderBy(item => item.ServerItem, StringComparer.OrdinalIgnoreCase).ToArray()
            };
        }

        public TeamProject GetTeamProjectForServerPath(string serverPath)
        {
            string name = ToServerPath(serverPath).Substring(2).Split('/')[0];
            if ((name.Length == 0) || !Directory.Exists(Path.Combine(folder, name)))
            {
                throw new InvalidOperationException("There is no team project for " + serverPath + ".");
            }
            return new TeamProject { Name = name, VersionControlServer = this };
        }

        public Workspace GetWorkspace(string workspaceName, string workspaceOwner)
        {
            // A missing workspace is created and saved here, where the library throws
            // WorkspaceNotFoundException.
            if (!state.Workspaces.Any(w => w.Name == workspaceName && w.Owner == workspaceOwner))
            {
                state.Workspaces.Add(new WorkspaceData { Name = workspaceName, Owner = workspaceOwner });
                state.Save();
            }
            return new Workspace(this, workspaceName, workspaceOwner);
        }

        public Workspace GetWorkspace(string localPath)
        {
            string path = ToLocalPath(localPath);
            WorkspaceData workspace = state.Workspaces.FirstOrDefault(w => w.Mappings.Any(m => IsUnder(path, m.LocalItem, Path.DirectorySeparatorChar)));
            if (workspace == null)
            {
                throw new InvalidOperationException("Unable to determine the workspace for " + localPath + ".");
            }
            return new Workspace(this, workspace.Name, workspace.Owner);
        }
    }

    public class Workspace
    {
        private readonly VersionControlServer server;
        private readonly string name;
        private readonly string owner;

        internal Workspace(VersionControlServer server, string name, string owner)
        {
            this.server = server;
            this.name = name;
            this.owner = owner;
        }

        private WorkspaceData Data
        {
            get { return server.state.Workspaces.First(w => w.Name == name && w.Owner == owner); }
        }

        public void Map(string teamProjectPath, string localPath)
        {
            string serverPath = VersionControlServer.ToServerPath(teamProjectPath);
            string path = VersionControlServer.ToLocalPath(localPath);
            Data.Mappings.RemoveAll(m => string.Equals(m.ServerItem, serverPath, StringComparison.OrdinalIgnoreCase) || m.LocalItem == path);
            Data.Mappings.Add(new Mapping { ServerItem = serverPath, LocalItem = path });
            server.state.Save();
        }

        /// <summary>
        /// In this stub, Get copies only mapped files that are missing on disk and not pended for
        /// delete; an existing local file is never brought to the server's version and nothing is
        /// returned, whereas the library's Get updates the workspace and returns a GetStatus.
        /// </summary>
        public void Get()
        {
            foreach (Mapping mapping in Data.Mappings.ToArray())
            {
                foreach (Item item in server.GetItems(mapping.ServerItem, RecursionType.Full).Items.Where(i => i.ItemType == ItemType.File))
                {
                    string localPath = TryGetLocalItemForServerItem(item.ServerItem);
                    if ((localPath != null) && !File.Exists(localPath) && !Data.Changes.Any(c => c.ChangeType == ChangeType.Delete && c.ServerItem == item.ServerItem))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                        File.Copy(server.DiskPath(item.ServerItem), localPath);
                    }
                }
            }
        }

        public string TryGetServerItemForLocalItem(string localPath)
        {
            return server.ServerItemFor(localPath, Data);
        }

        public string TryGetLocalItemForServerItem(string serverPath)
        {
            string path = VersionControlServer.ToServerPath(serverPath);
            Mapping mapping = Data.Mappings.Where(m => VersionControlServer.IsUnder(path, m.ServerItem, '/'))
                .OrderByDescending(m => m.ServerItem.Length).FirstOrDefault();
            return mapping == null ? null : mapping.LocalItem + path.Substring(mapping.ServerItem.Length).Replace('/', Path.DirectorySeparatorChar);
        }

        private PendingChange FindChange(string serverItem)
        {
            return Data.Changes.FirstOrDefault(c => string.Equals(c.ServerItem, serverItem, StringComparison.OrdinalIgnoreCase));
        }

        // Pends the change on each mapped item that has none yet; a pending edit becomes a delete.
        private int Pend(IEnumerable<string> serverItems, ChangeType changeType)
        {
            int pended = 0;
            foreach (string serverItem in serverItems)
            {
                PendingChange change = FindChange(serverItem);
                string localPath = TryGetLocalItemForServerItem(serverItem);
                if ((localPath == null) || ((change != null) && !(change.ChangeType == ChangeType.Edit && changeType == ChangeType.Delete)))
                {
                    continue;
                }
                if (change == null)
                {
                    change = new PendingChange { ServerItem = serverItem, LocalItem = localPath, ItemId = server.state.IdOf(serverItem) };
                    Data.Changes.Add(change);
                }
                change.ChangeType = changeType;
                pended++;
            }
            server.state.Save();
            return pended;
        }

        /// <summary>
        /// recursive is ignored in this stub and only an existing local file can be pended, so a
        /// folder gives 0, as does an item already on the server.
        /// </summary>
        public int PendAdd(string path, bool recursive)
        {
            string serverItem = server.ServerItemFor(path, Data);
            if ((serverItem == null) || !File.Exists(VersionControlServer.ToLocalPath(path)) || server.ServerItemExists(serverItem, ItemType.Any))
            {
                return 0;
            }
            return Pend(new[] { serverItem }, ChangeType.Add);
        }

        public int PendEdit(string path, RecursionType recursion)
        {
            string serverItem = server.ServerItemFor(path, Data);
            if (serverItem == null)
            {
                return 0;
            }
            return Pend(server.GetItems(serverItem, recursion).Items.Where(i => i.ItemType == ItemType.File).Select(i => i.ServerItem), ChangeType.Edit);
        }

        public int PendDelete(string path, RecursionType recursion)
        {
            string serverItem = server.ServerItemFor(path, Data);
            if (serverItem == null)
            {
                return 0;
            }
            string[] serverItems = server.GetItems(serverItem, recursion).Items.Select(i => i.ServerItem).ToArray();
            int pended = Pend(serverItems, ChangeType.Delete);
            foreach (string localPath in serverItems.Select(TryGetLocalItemForServerItem).Where(File.Exists))
            {
                File.Delete(localPath);
            }
            return pended;
        }

        /// <summary>
        /// queryDownloadInfo is ignored in this stub.
        /// </summary>
        public PendingChange[] GetPendingChanges(string path, RecursionType recursion, bool queryDownloadInfo)
        {
            string serverPath = server.RequireServerItem(path, Data);
            return Data.Changes.Where(c => VersionControlServer.Matches(c.ServerItem, serverPath, recursion))
                .OrderBy(c => c.ServerItem, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public int CheckIn(PendingChange[] changes, string comment)
        {
            if (changes.Length == 0)
            {
                return 0;
            }
            foreach (PendingChange given in changes)
            {
                PendingChange change = FindChange(given.ServerItem) ?? throw new InvalidOperationException(given.ServerItem + " has no pending change.");
                string diskPath = server.DiskPath(change.ServerItem);
                if (change.ChangeType != ChangeType.Delete)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(diskPath));
                    File.Copy(change.LocalItem, diskPath, true);
                }
                else if (Directory.Exists(diskPath))
                {
                    Directory.Delete(diskPath, true);
                }
                else
                {
                    File.Delete(diskPath);
                }
                Data.Changes.Remove(change);
            }
            server.state.Changeset++;
            server.state.Save();
            return server.state.Changeset;
        }

        public TeamProject GetTeamProjectForLocalPath(string localPath)
        {
            return server.GetTeamProjectForServerPath(server.RequireServerItem(localPath, Data));
        }
    }
}
