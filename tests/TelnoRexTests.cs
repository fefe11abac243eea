/*
 * Integration tests for TfsServer, TfsServerPrjCollection and Helper, run against Sandbox
 * collections. They cover connecting through the picker, an explicit URI or the TFS_COLLECTIONS
 * list; authentication state; adding an IA project; pending adds, deletes and edits; check-in;
 * item listing; and the project-file and hash helpers. Failures are observed in two ways: as a
 * returned false, -1 or null, and as the captions of forms collected through Sandbox.Boxes. The
 * tests share the process-wide TFS_COLLECTIONS variable and the open-forms list, so they depend on
 * the assembly's disabled test parallelization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using TelnoRex;
using Xunit;

public class TelnoRexTests
{
    /// <summary>
    /// Connect(null) must open a TeamProjectPicker, since any other form makes the cast throw. The
    /// result passes through the local rt because an out parameter cannot be assigned inside a
    /// lambda.
    /// </summary>
    private static TfsServer Picked(string collections, Action<TeamProjectPicker> choose, out bool connected)
    {
        // The list is separated by ';', and its order is the order the picker shows.
        Environment.SetEnvironmentVariable("TFS_COLLECTIONS", collections);
        TfsServer server = new TfsServer();
        bool rt = false;
        Sandbox.WithForms(() => rt = server.Connect(null), form => choose((TeamProjectPicker)form));
        connected = rt;
        return server;
    }

    [Fact]
    public void T1_PickerSetsTheChosenCollectionAndCancelLeavesItUnset()
    {
        using (Sandbox first = new Sandbox())
        using (Sandbox second = new Sandbox())
        {
            bool connected;
            TfsServer server = Picked(first.Uri + ";" + second.Uri, picker =>
            {
                // Index 1 is the second entry, so picking it should select second.Uri rather than
                // first.Uri.
                picker.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                picker.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }, out connected);
            Assert.True(connected);
            Assert.Equal(new Uri(second.Uri), server.GetSelectedTeamProjectCollection());
            // Picking sets both the selected collection and the connected collection object.
            Assert.Equal(new Uri(second.Uri), server.tfsPrjCollection.Uri);

            // Cancelling returns false and leaves both the selection and the collection object
            // null.
            server = Picked(first.Uri, picker => picker.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick(), out connected);
            Assert.False(connected);
            Assert.Null(server.GetSelectedTeamProjectCollection());
            Assert.Null(server.tfsPrjCollection);
        }
    }

    [Fact]
    public void T2_ConnectsWhenTheProjectIsOnTheServerOrItsFolderIsMapped()
    {
        using (Sandbox box = new Sandbox())
        {
            TfsServer server = new TfsServer();
            // At this point the project is neither added nor mapped, so connecting fails and no
            // collection object is kept.
            Assert.False(server.ConnectToProjectCollection(box.ProjectFile, box.Uri, null));
            Assert.Null(server.tfsPrjCollection);

            Assert.True(box.Prj.AddIAProject(box.ProjectFile, "$/Proj", "", null));
            // AddIAProject without a check-in is enough, because the local folder is now mapped.
            Assert.True(server.ConnectToProjectCollection(box.ProjectFile, box.Uri, null));
            Assert.Equal(new Uri(box.Uri), server.GetSelectedTeamProjectCollection());

            // Prj builds a new collection object on each read, so this check-in does not go
            // through the object that added the project.
            box.Prj.DoCheckIn(box.Prj.GetPendingChanges(box.Local, null), "add", null);
            // A brand-new TfsServer, with no earlier state, connects once the project has been
            // checked in.
            Assert.True(new TfsServer().ConnectToProjectCollection(box.ProjectFile, box.Uri, null));
        }
    }

    [Fact]
    public void T2_UnreachableCollectionShowsABox()
    {
        using (Sandbox box = new Sandbox())
        {
            bool rt = true;
            // Appending "Missing" points at a folder that does not exist, so exactly one form
            // appears and false comes back.
            List<string> boxes = Sandbox.Boxes(() => rt = new TfsServer().ConnectToProjectCollection(box.ProjectFile, box.Uri + "Missing", null));
            Assert.False(rt);
            Assert.Equal(new[] { "SyteTor" }, boxes);
        }
    }

    [Fact]
    public void T3_TakesTheFirstRegisteredCollectionThatHoldsTheProject()
    {
        using (Sandbox empty = new Sandbox())
        using (Sandbox holding = new Sandbox())
        {
            holding.Added();
            // The entries are an unreachable collection, a reachable one without the project, and
            // the one holding it. The assertion that no form appears shows that the first two are
            // passed over without a box.
            Environment.SetEnvironmentVariable("TFS_COLLECTIONS", empty.Uri + "Missing;" + empty.Uri + ";" + holding.Uri);
            TfsServer server = new TfsServer();
            bool rt = false;
            Assert.Empty(Sandbox.Boxes(() => rt = server.TryConnectToProjectCollection(holding.ProjectFile)));
            Assert.True(rt);
            Assert.Equal(new Uri(holding.Uri), server.GetSelectedTeamProjectCollection());
        }
    }

    [Fact]
    public void T4_AuthenticatedAfterConnectingAndClearedByDisconnect()
    {
        using (Sandbox box = new Sandbox())
        {
            box.Added();
            TfsServer server = new TfsServer();
            // False before any connection is made.
            Assert.False(server.HasAuthenticated());
            Assert.True(server.ConnectToProjectCollection(box.ProjectFile, box.Uri, null));
            Assert.True(server.HasAuthenticated());
            server.Disconnect();
            // Disconnect clears authentication and also the selected collection.
            Assert.False(server.HasAuthenticated());
            Assert.Null(server.GetSelectedTeamProjectCollection());
            server.Dispose();
        }
    }

    [Fact]
    public void T5_AddIAProjectMapsGetsAndPendsTheProjectFiles()
    {
        using (Sandbox box = new Sandbox())
        {
            // A file placed only on the server side before the add shows that AddIAProject gets
            // the latest server content into the work folder.
            File.WriteAllText(Path.Combine(box.Collection, "Proj", "old.txt"), "old");
            TfsServerPrjCollection prj = box.Prj;
            Assert.True(prj.AddIAProject(box.ProjectFile, "$/Proj", "", null));
            Assert.Equal("old", File.ReadAllText(Path.Combine(box.Local, "old.txt")));
            // Only the listed files and p.iap are pended as adds; old.txt, already on the server,
            // gets no change.
            Assert.Equal(new[] { "Add $/Proj/a.txt", "Add $/Proj/b.txt", "Add $/Proj/p.iap" }, box.Pending(prj));
        }
        using (Sandbox box = new Sandbox())
        {
            TfsServerPrjCollection prj = box.Prj;
            // With a subfolder name as the third argument, the project file is pended under
            // $/Proj/Solution.
            Assert.True(prj.AddIAProject(box.ProjectFile, "$/Proj", "Solution", null));
            Assert.Contains("Add $/Proj/Solution/p.iap", box.Pending(prj));
        }
    }

    [Fact]
    public void T5_MissingTeamProjectShowsABox()
    {
        using (Sandbox box = new Sandbox())
        {
            bool rt = true;
            // A server path that is not a team project gives false plus one form.
            Assert.Equal(new[] { "SyteTor" }, Sandbox.Boxes(() => rt = box.Prj.AddIAProject(box.ProjectFile, "$/Nowhere", "", null)));
            Assert.False(rt);
        }
    }

    [Fact]
    public void T6_AddItemAndDeleteItemPendOneChangeEach()
    {
        using (Sandbox box = new Sandbox())
        {
            TfsServerPrjCollection prj = box.Added();
            File.WriteAllText(Path.Combine(box.Local, "c.txt"), "c");
            Assert.Equal(1, prj.AddItem(box.Local, "c.txt", null));
            Assert.Equal(1, prj.DeleteItem(box.Local, "a.txt", null));
            // Besides pending a delete, DeleteItem removes the local file.
            Assert.False(File.Exists(Path.Combine(box.Local, "a.txt")));
            Assert.Equal(new[] { "Delete $/Proj/a.txt", "Add $/Proj/c.txt" }, box.Pending(prj));
        }
    }

    [Fact]
    public void T6_UnmappedFolderGivesMinusOneAndABox()
    {
        using (Sandbox box = new Sandbox())
        {
            int added = 0, deleted = 0;
            List<string> boxes = Sandbox.Boxes(() =>
            {
                // Without an earlier AddIAProject the work folder is unmapped, so each call gives
                // -1 and shows its own form, which accounts for the two captions.
                added = box.Prj.AddItem(box.Local, "a.txt", null);
                deleted = box.Prj.DeleteItem(box.Local, "a.txt", null);
            });
            Assert.Equal(-1, added);
            Assert.Equal(-1, deleted);
            Assert.Equal(new[] { "SyteTor", "SyteTor" }, boxes);
        }
    }

    [Fact]
    public void T7_CheckOutPendsAnEditForEveryServerFile()
    {
        using (Sandbox box = new Sandbox())
        {
            TfsServerPrjCollection prj = box.Added();
            // The 3 edits are a.txt, b.txt and p.iap, every file that Added put on the server.
            Assert.Equal(3, prj.DoCheckOut(box.Local, null));
            Assert.Equal(new[] { "Edit $/Proj/a.txt", "Edit $/Proj/b.txt", "Edit $/Proj/p.iap" }, box.Pending(prj));
        }
    }

    [Fact]
    public void T8_PendingChangesAreNullOnErrorWithABoxOnlyForAWindow()
    {
        using (Sandbox box = new Sandbox())
        {
            TfsServerPrjCollection prj = box.Prj;
            prj.AddIAProject(box.ProjectFile, "$/Proj", "", null);
            Assert.Equal(3, prj.GetPendingChanges(box.Local, null).Length);
            Directory.Delete(box.Collection, true);
            // An empty array is set first, so the Null assertion proves the call really assigned
            // null.
            PendingChange[] changes = new PendingChange[0];
            // With no owner window, the failure returns null and shows no form.
            Assert.Empty(Sandbox.Boxes(() => changes = prj.GetPendingChanges(box.Local, null)));
            Assert.Null(changes);
            using (Form owner = new Form())
            {
                // With an owner window wrapped, the same failure shows exactly one form.
                Assert.Equal(new[] { "SyteTor" }, Sandbox.Boxes(() => changes = prj.GetPendingChanges(box.Local, new WindowWrapper(owner.Handle))));
            }
            Assert.Null(changes);
        }
    }

    [Fact]
    public void T9_CheckInReturnsTheChangesetAndTheServerHoldsTheContent()
    {
        using (Sandbox box = new Sandbox())
        {
            TfsServerPrjCollection prj = box.Added();
            prj.DoCheckOut(box.Local, null);
            File.WriteAllText(Path.Combine(box.Local, "a.txt"), "new");
            // Added made changeset 1, so this check-in yields 2.
            Assert.Equal(2, prj.DoCheckIn(prj.GetPendingChanges(box.Local, null), "edit", null));
            // Checked-in content lands in the Collection/Proj folder.
            Assert.Equal("new", File.ReadAllText(Path.Combine(box.Collection, "Proj", "a.txt")));
            Assert.Empty(box.Pending(prj));

            Directory.Delete(box.Collection, true);
            int changeset = 0;
            // With the collection deleted, check-in shows one form and returns -1.
            Assert.Equal(new[] { "SyteTor" }, Sandbox.Boxes(() => changeset = prj.DoCheckIn(new PendingChange[0], "none", null)));
            Assert.Equal(-1, changeset);
        }
    }

    [Fact]
    public void T10_IterateItemsListsTheTreeFilteredByType()
    {
        using (Sandbox box = new Sandbox())
        {
            Directory.CreateDirectory(Path.Combine(box.Collection, "Proj", "dir"));
            File.WriteAllText(Path.Combine(box.Collection, "Proj", "dir", "b.txt"), "b");
            File.WriteAllText(Path.Combine(box.Collection, "Proj", "a.txt"), "a");
            foreach (var expected in new Dictionary<ItemType, string[]>
            {
                { ItemType.Any, new[] { "a.txt", "/*", "dir", "b.txt", "/*", "/*" } },
                { ItemType.File, new[] { "a.txt", "/*" } },
                { ItemType.Folder, new[] { "dir", "/*" } },
            })
            {
                List<string> result = new List<string>();
                box.Prj.IterateItems("$/Proj", result, expected.Key, null);
                Assert.Equal(expected.Value, result);
            }
        }
    }

    [Fact]
    public void T11_UpdateProjectItemsDeletesEditsAndAdds()
    {
        using (Sandbox box = new Sandbox())
        {
            TfsServerPrjCollection prj = box.Added();
            Directory.CreateDirectory(Path.Combine(box.Collection, "Proj", "sub"));
            // sub/x.txt exists only on the server and is not in the project list, so it must
            // produce no pending change.
            File.WriteAllText(Path.Combine(box.Collection, "Proj", "sub", "x.txt"), "x");
            File.WriteAllText(Path.Combine(box.Local, "a.txt"), "changed");
            File.WriteAllText(Path.Combine(box.Local, "c.txt"), "c");
            // The list changes from a.txt and b.txt to a.txt and c.txt, with a.txt also edited
            // locally.
            box.WriteProject("a.txt", "c.txt");
            Assert.True(prj.UpdateProjectItems(box.ProjectFile, null, null));
            // The dropped b.txt becomes a delete, the new c.txt an add, and both a.txt and the
            // rewritten p.iap become edits.
            Assert.Equal(new[] { "Edit $/Proj/a.txt", "Delete $/Proj/b.txt", "Add $/Proj/c.txt", "Edit $/Proj/p.iap" }, box.Pending(prj));
            Assert.False(File.Exists(Path.Combine(box.Local, "b.txt")));
        }
    }

    [Fact]
    public void T12_ProjectFileAndHashHelpers()
    {
        using (Sandbox box = new Sandbox())
        {
            // Traced against the expected result: "a.txt" is kept, the empty line and "dir\b.txt"
            // are dropped, "c.txt" between the two "$" lines is kept, and "d.txt" after the second
            // "$" is dropped.
            File.WriteAllLines(box.ProjectFile, new[] { "a.txt", "", @"dir\b.txt", "$", "c.txt", "$", "d.txt" });
            ArrayList names = Helper.GetIAProjectFiles(box.ProjectFile);
            Assert.Equal(new[] { "a.txt", "c.txt" }, names.Cast<string>());
            // A project file that does not exist gives null, not an empty list.
            Assert.Null(Helper.GetIAProjectFiles(Path.Combine(box.Root, "missing.iap")));

            Assert.True(Helper.Find(names, "c.txt"));
            Assert.False(Helper.Find(names, "d.txt"));
            // A null list counts as not found instead of throwing.
            Assert.False(Helper.Find(null, "a.txt"));

            // The MD5 of a.txt's content "a" is the reference hash.
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(Path.Combine(box.Local, "a.txt")));
            Assert.False(Helper.IsFileHashChanged(Path.Combine(box.Local, "a.txt"), hash));
            // b.txt holds "b", so its hash differs from the reference and counts as changed.
            Assert.True(Helper.IsFileHashChanged(Path.Combine(box.Local, "b.txt"), hash));
            // A 16-byte hash compared with a 1-byte array is unequal.
            Assert.False(Helper.CompareByteArray(hash, new byte[1]));
        }
    }
}
