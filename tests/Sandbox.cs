/*
 * Gives each test its own temporary tree: a Root/Collection folder holding the team project folder
 * Proj, and a work folder with p.iap and the two files it lists. Uri turns the collection folder
 * into the address that Prj and TfsServer connect to. Added performs the add-and-check-in that
 * most tests start from, and Pending reports what is still pending. WithForms and Boxes let a test
 * run code that opens forms and capture their captions, which is how failures reported through a
 * box are counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using TelnoRex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A collection folder with the team project Proj, and an IA project folder listing a.txt and b.txt.
public class Sandbox : IDisposable
{
    /// <summary>
    /// A "N"-format Guid keeps sandboxes apart when one test opens two of them.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "tfs-" + Guid.NewGuid().ToString("N"));
    public readonly string Collection;
    public readonly string Local;
    public readonly string ProjectFile;

    public Sandbox()
    {
        // Parent of Proj, so Collection is Root/Collection and Proj is the team project inside it.
        Collection = Directory.CreateDirectory(Path.Combine(Root, "Collection", "Proj")).Parent.FullName;
        Local = Directory.CreateDirectory(Path.Combine(Root, "work")).FullName;
        ProjectFile = Path.Combine(Local, "p.iap");
        WriteProject("a.txt", "b.txt");
        File.WriteAllText(Path.Combine(Local, "a.txt"), "a");
        File.WriteAllText(Path.Combine(Local, "b.txt"), "b");
    }

    public string Uri
    {
        get { return new Uri(Collection).ToString(); }
    }

    public TfsServerPrjCollection Prj
    {
        get { return new TfsServerPrjCollection(TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(Uri))); }
    }

    public void WriteProject(params string[] names)
    {
        // The names come first, followed by two "$" lines; T12 expects names after the second "$"
        // to be ignored, so these markers close the list.
        File.WriteAllLines(ProjectFile, names.Concat(new[] { "$", "$" }));
    }

    // The project added to $/Proj and checked in.
    public TfsServerPrjCollection Added()
    {
        TfsServerPrjCollection prj = Prj;
        Assert.True(prj.AddIAProject(ProjectFile, "$/Proj", "", null));
        // Asserts changeset 1, so this must run once, on a fresh sandbox.
        Assert.Equal(1, prj.DoCheckIn(prj.GetPendingChanges(Local, null), "add", null));
        return prj;
    }

    public string[] Pending(TfsServerPrjCollection prj)
    {
        // Yields entries such as "Add $/Proj/a.txt", the form every test compares against.
        return prj.GetPendingChanges(Local, null).Select(c => c.ChangeType + " " + c.ServerItem).ToArray();
    }

    public void Dispose()
    {
        // Deletes the whole tree, including a Collection folder that a test may already have
        // removed.
        Directory.Delete(Root, true);
    }

    // Runs the action while a timer hands each open form to the handler; returns the forms' captions.
    public static List<string> WithForms(Action action, Action<Form> handler)
    {
        List<string> captions = new List<string>();
        // A Windows Forms timer only ticks while the message loop runs, so the handler sees forms
        // only while the action is pumping messages, for example while a modal form is up.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                // The forms are copied first because the handler may close them, which would
                // change Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // A form still open at the next tick is recorded again, so a handler that does
                    // not close forms can add duplicate captions.
                    captions.Add(form.Text);
                    handler(form);
                }
            };
            timer.Start();
            action();
        }
        return captions;
    }

    public static List<string> Boxes(Action action)
    {
        // Closes each form as soon as it is seen, so every shown form contributes its caption
        // once.
        return WithForms(action, form => form.Close());
    }
}
