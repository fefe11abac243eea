// Stand-in for the Team Foundation Server client library, namespace Microsoft.TeamFoundation.Client
// (no registry serves it and no TFS server runs here). A project collection is a folder named by
// its file: URI; the registered collections come from the setting TFS_COLLECTIONS (URIs split by ';').
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsTeamProjectCollection : IDisposable
    {
        public TfsTeamProjectCollection(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }

        public bool HasAuthenticated { get; private set; }

        internal string Folder
        {
            get { return Path.GetFullPath(Uri.LocalPath).TrimEnd(Path.DirectorySeparatorChar); }
        }

        public void EnsureAuthenticated()
        {
            // In this stub, authentication succeeds only for a file: URI whose folder exists; no
            // server is contacted and no credentials are asked for.
            if (!Uri.IsFile || !Directory.Exists(Folder))
            {
                throw new InvalidOperationException("Unable to connect to the Team Foundation Server " + Uri + ".");
            }
            HasAuthenticated = true;
        }

        public T GetService<T>()
        {
            EnsureAuthenticated();
            // Every T gets a new VersionControlServer in this stub, so asking for any other
            // service throws InvalidCastException, whereas the library returns the service of the
            // type asked for.
            return (T)(object)new VersionControlServer(this);
        }

        public void Dispose()
        {
            HasAuthenticated = false;
        }
    }

    public static class TfsTeamProjectCollectionFactory
    {
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri)
        {
            return new TfsTeamProjectCollection(uri);
        }

        public static TfsTeamProjectCollection GetTeamProjectCollection(RegisteredProjectCollection projectCollection)
        {
            return new TfsTeamProjectCollection(projectCollection.Uri);
        }
    }

    public class RegisteredProjectCollection
    {
        public Uri Uri { get; internal set; }
    }

    public static class RegisteredTfsConnections
    {
        public static RegisteredProjectCollection[] GetProjectCollections()
        {
            string setting = Environment.GetEnvironmentVariable("TFS_COLLECTIONS") ?? "";
            return setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(uri => new RegisteredProjectCollection { Uri = new Uri(uri.Trim()) }).ToArray();
        }
    }

    public enum TeamProjectPickerMode
    {
        NoProject
    }

    public class TeamProjectPicker : Form
    {
        private readonly ListBox collections = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Uri" };
        private TfsTeamProjectCollection selected;

        /// <summary>
        /// Both arguments are ignored in this stub.
        /// </summary>
        public TeamProjectPicker(TeamProjectPickerMode mode, bool disableCollectionChange)
        {
            Text = "Connect to Team Project Collection";
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            collections.Items.AddRange(RegisteredTfsConnections.GetProjectCollections());
            Controls.Add(collections);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public TfsTeamProjectCollection SelectedTeamProjectCollection
        {
            get
            {
                if ((selected == null) && (DialogResult == DialogResult.OK))
                {
                    selected = TfsTeamProjectCollectionFactory.GetTeamProjectCollection((RegisteredProjectCollection)collections.SelectedItem);
                    selected.EnsureAuthenticated();
                }
                return selected;
            }
        }
    }
}
