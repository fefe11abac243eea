// Does the IA program's part: puts an IA project into TFS, or brings TFS in line with it,
// checks in what is pending and prints the server tree.
// Usage: Example.exe <project file> <server path> [collection URI]
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using TelnoRex;

/// <summary>
/// Connects to a Team Foundation project collection for an IA project file, either at the URI given
/// as third argument or through TryConnectToProjectCollection from the project alone. When no
/// collection is found, it connects anew and adds the project under the server path; otherwise it
/// updates the project's items. It then prints and checks in every pending change under the
/// project's folder, and prints the server tree indented by depth. Exit code 2 means too few
/// arguments, 1 a failed connect or add, and 0 success.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example.exe <project file> <server path> [collection URI]");
            return 2;
        }
        string project = Path.GetFullPath(args[0]);
        string uri = args.Length > 2 ? args[2] : null;

        TfsServer server = new TfsServer();
        bool found = uri != null ? server.ConnectToProjectCollection(project, uri, null) : server.TryConnectToProjectCollection(project);
        TfsServerPrjCollection collection;
        if (!found)
        {
            TfsTeamProjectCollection projectCollection;
            if (uri != null)
            {
                projectCollection = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(uri));
            }
            else if (server.Connect(null))
            {
                projectCollection = server.tfsPrjCollection;
            }
            else
            {
                return 1;
            }
            collection = new TfsServerPrjCollection(projectCollection);
            if (!collection.AddIAProject(project, args[1], "", null))
            {
                return 1;
            }
        }
        else
        {
            collection = new TfsServerPrjCollection(server.tfsPrjCollection);
            collection.UpdateProjectItems(project, null, null);
        }

        PendingChange[] changes = collection.GetPendingChanges(Path.GetDirectoryName(project), null);
        foreach (PendingChange change in changes)
        {
            Console.WriteLine(change.ChangeType + " " + change.ServerItem);
        }
        Console.WriteLine("Changeset " + collection.DoCheckIn(changes, "Checked in by the example", null));

        List<string> tree = new List<string>();
        collection.IterateItems(args[1], tree, ItemType.Any, null);
        int depth = 0;
        foreach (string name in tree)
        {
            if (name == "/*")
            {
                depth--;
            }
            else
            {
                Console.WriteLine(new string(' ', 2 * depth++) + name);
            }
        }
        server.Disconnect();
        return 0;
    }
}
