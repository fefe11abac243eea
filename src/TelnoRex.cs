/*
 * Wraps Team Foundation Server version control for a desktop tool that keeps a local "IA" project
 * folder in sync with a server team project. TfsServer picks or finds a project collection, either
 * through the picker dialog or by testing each registered collection for the project file. Its
 * tfsPrjCollection is then handed to TfsServerPrjCollection, which maps workspaces and queues
 * adds, deletes, edits and check-ins. Helper reads the project file's list of member file names
 * and compares MD5 hashes, so that UpdateProjectItems can tell which files are new, removed or
 * changed. Most failures are shown in a message box or turned into false, -1 or null rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.IO;
using System.Security.Cryptography;
using System.Collections;

namespace TelnoRex
{    
    /// <summary>
    /// Adapts a raw native window handle to IWin32Window, so it can be passed as the owner of the
    /// picker dialog and the message boxes below.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public virtual IntPtr Handle
        {
            get
            {
                return this._hwnd;
            }
        }
    }
    public class Helper
    {
        public Helper()
        { }

        /// <summary>
        /// Returns true only when both arrays have the same length and every byte matches. The loop
        /// stops at the first differing byte, so reaching the full length means they are equal; two
        /// empty arrays count as equal. A null b1 throws, and a null b2 with a non-null b1 throws
        /// too.
        /// </summary>
        public static bool CompareByteArray(byte[] b1,byte[] b2)
        {
            int i;
            bool rt = false;

            int nLength = b1.Length;
            if (nLength == b2.Length)
            {
                for (i = 0; (i < nLength) && (b1[i] == b2[i]); i++);
                rt = (i == nLength);
            }
            return rt;
        }

        /// <summary>
        /// Linear search using ordinal, case-sensitive string equality. A null collection or search
        /// string gives false. An element that is not a string makes the cast throw, and that
        /// exception is swallowed, so the method returns false.
        /// </summary>
        public static bool Find(ArrayList collection, string sfind)
        {
            bool rt = false;
            try
            {
                if ((collection != null) && (sfind != null))
                {
                    if (collection.Count > 0)
                    {
                        IEnumerator myEnumerator = collection.GetEnumerator();
                        while (myEnumerator.MoveNext())
                        {
                            if (( string )myEnumerator.Current == sfind)
                            {
                                rt = true;
                                break;
                            }
                            
                        }
                    }
                }

            }
            catch (Exception ex)
            { }
            return rt;
        }

        /// <summary>
        /// Reads the project file line by line and returns its member file names. A line that is
        /// exactly "$" counts as a section marker, and reading stops once the second marker has
        /// been seen. Each non-empty line without a backslash is kept. For example, the lines
        /// "a.txt", "$", "b.txt", "sub\c.txt", "$", "d.txt" give [a.txt, b.txt]. If the file cannot
        /// be opened the result is null, and callers treat null as failure.
        /// </summary>
        public static ArrayList GetIAProjectFiles(string sIaProjectFile)
        {
            ArrayList results = null;
            try
            {
                int nCount = 0;
                string itemLine = string.Empty;
                StreamReader sr = new StreamReader(sIaProjectFile);
                results = new ArrayList();
                while (((itemLine = sr.ReadLine()) != null) && (nCount < 2))
                {

                    if (itemLine.Equals("$"))
                    { 
                        nCount++;
                        continue;
                    }

                    if (itemLine.Length > 0)
                    {
                        if (itemLine.IndexOf(@"\") == -1)
                        {
                            results.Add(itemLine);
                        }
                    }
                }
                sr.Close();
            }
            catch (Exception ex)
            { 
            }
            return results;
        }

        /// <summary>
        /// Hashes the file on disk with MD5 and reports true when the digest differs from the given
        /// hash, for example the server item's HashValue. If the file cannot be opened or read, the
        /// exception is swallowed and false is returned, so the file counts as unchanged.
        /// </summary>
        public static bool IsFileHashChanged(string sFilepath,byte[] hash)
        {
            bool rt = false;
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                FileStream fs = File.OpenRead(sFilepath);
                try
                {
                    rt = !Helper.CompareByteArray(md5.ComputeHash(fs), hash);
                  
                }
                finally
                {
                    fs.Close();
                }

            }
            catch (Exception ex)
            {
            }
            return rt;
        }
    }

    /// <summary>
    /// Holds the currently selected project collection and its URL. Connect,
    /// ConnectToProjectCollection or TryConnectToProjectCollection fills both fields, and
    /// Disconnect clears them.
    /// </summary>
    public class TfsServer : IDisposable
    {
        public Microsoft.TeamFoundation.Client.TfsTeamProjectCollection tfsPrjCollection;
        public Uri tfsPrjCollectionUrl;

        /// <summary>
        /// Shows the Team Foundation project picker in NoProject mode, so only a collection is
        /// chosen, with the given window as its owner. The fields are set only when the user
        /// confirms with OK. Cancelling returns false and leaves any earlier connection in place.
        /// </summary>
        public bool Connect(IWin32Window WindowHandle)
        {
            bool rt = false;
            try
            {                
                TeamProjectPicker tpp = new TeamProjectPicker(TeamProjectPickerMode.NoProject, false);
                if (tpp.ShowDialog(WindowHandle) == System.Windows.Forms.DialogResult.OK)
                {
                    tfsPrjCollectionUrl = new Uri(tpp.SelectedTeamProjectCollection.Uri.ToString());
                    tfsPrjCollection = tpp.SelectedTeamProjectCollection;
                    rt = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
            }
            return rt;
        }

        public Uri GetSelectedTeamProjectCollection()
        {
            return tfsPrjCollectionUrl;
        }

        /// <summary>
        /// Returns false when no collection is set, because the null dereference is caught.
        /// </summary>
        public bool HasAuthenticated()
        {
            bool rt = false;
            try
            {
                rt = tfsPrjCollection.HasAuthenticated;
            }
            catch (Exception ex)
            {
            }
            return rt;
        }
        
        /// <summary>
        /// Connects to the collection at the given URL and succeeds only if that collection knows
        /// the project file. The path is first tried as a server path. If that fails, it is treated
        /// as a local path: the workspace that maps its folder is fetched with Get, and the file
        /// must translate to a server item. The fields change only on success. Failures in the
        /// lookup stage return false silently, while connection or URL errors are shown to the
        /// user.
        /// </summary>
        public bool ConnectToProjectCollection(string sIaPrjFile,string sTfsProjectCollectionURL,IWin32Window WindowHandle)
        {
            bool rt = false;
            try
            {
                Uri prjConnectionUrl = new Uri(sTfsProjectCollectionURL);
                Microsoft.TeamFoundation.Client.TfsTeamProjectCollection prjServerCollection = Microsoft.TeamFoundation.Client.TfsTeamProjectCollectionFactory.GetTeamProjectCollection(prjConnectionUrl);
                prjServerCollection.EnsureAuthenticated();
                Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer vcServer = prjServerCollection.GetService<Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer>();
                // Refreshes the local workspace cache for this user so that the GetWorkspace
                // lookups by local path below can resolve.
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                try
                {               
                    rt = vcServer.ServerItemExists(sIaPrjFile, ItemType.File);
                    if (rt == false)
                    {
                        string iaPrjFilePath = Path.GetDirectoryName(sIaPrjFile);
                        Microsoft.TeamFoundation.VersionControl.Client.Workspace wrkSpace = vcServer.GetWorkspace(iaPrjFilePath);
                        wrkSpace.Get();
                        string itemForLocal = wrkSpace.TryGetServerItemForLocalItem(sIaPrjFile);
                        if ((itemForLocal != null) && (itemForLocal.Length > 0))
                            rt = true;
                    }
                    if (rt)
                    {
                        tfsPrjCollection = prjServerCollection;
                        tfsPrjCollectionUrl = prjServerCollection.Uri;
                    }
                }
                catch (Exception ex)
                { 
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
            }
            return rt;
        }

        /// <summary>
        /// Tries each collection registered on this machine in order, using the same
        /// server-then-local test as ConnectToProjectCollection, but accepting any item type. It
        /// stops at the first collection that recognizes the file and stores it. An error with one
        /// collection is swallowed and the next one is tried, so false means no registered
        /// collection matched.
        /// </summary>
        public bool TryConnectToProjectCollection(string sIaPrjFile)
        {
            bool rt = false;
            try
            {
                Microsoft.TeamFoundation.Client.RegisteredProjectCollection[] tfsRegPrjCollection;
                tfsRegPrjCollection = Microsoft.TeamFoundation.Client.RegisteredTfsConnections.GetProjectCollections();
                for (int i = 0; i < tfsRegPrjCollection.Length; i++)
                {
                    try
                    {
                        Microsoft.TeamFoundation.Client.TfsTeamProjectCollection prjServerCollection = Microsoft.TeamFoundation.Client.TfsTeamProjectCollectionFactory.GetTeamProjectCollection(tfsRegPrjCollection[i]);
                        prjServerCollection.EnsureAuthenticated();
                        Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer vcServer = prjServerCollection.GetService<Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer>();
                        Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                        rt = vcServer.ServerItemExists(sIaPrjFile, ItemType.Any);
                        if (rt == false)
                        {
                            string iaPrjFilePath = Path.GetDirectoryName(sIaPrjFile);
                            Microsoft.TeamFoundation.VersionControl.Client.Workspace wrkSpace = vcServer.GetWorkspace(iaPrjFilePath);
                            wrkSpace.Get();
                            string itemForLocal = wrkSpace.TryGetServerItemForLocalItem(sIaPrjFile);
                            if ((itemForLocal != null) && (itemForLocal.Length > 0))
                                rt = true;
                        }
                        if (rt)
                        {
                            tfsPrjCollection = prjServerCollection;
                            tfsPrjCollectionUrl = prjServerCollection.Uri;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(null, ex.Message, "SyteTor");
            }
            return rt;
        }

        /// <summary>
        /// Disposes the held collection, if any, and clears both fields, so HasAuthenticated
        /// returns false afterward.
        /// </summary>
        public void Disconnect()
        {
            if (tfsPrjCollection != null)
            {
                tfsPrjCollection.Dispose();
            }
            tfsPrjCollection = null;
            tfsPrjCollectionUrl = null;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Disposal goes through the virtual Dispose(bool) overload, which a subclass can override.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// Performs version-control operations against one project collection, usually the one chosen
    /// through TfsServer. Most methods look up the workspace owned by this machine name and the
    /// authenticated user.
    /// </summary>
    public class TfsServerPrjCollection
    {
	    private TfsTeamProjectCollection m_tfsPrjCollection;

        public TfsServerPrjCollection(TfsTeamProjectCollection tfsProjectCollection)
        {
            m_tfsPrjCollection = tfsProjectCollection;
        }

        /// <summary>
        /// Puts a local project under version control. It maps the server path, with an optional
        /// solution folder appended, onto the project file's directory, fetches it, and then queues
        /// adds for the project file and each file it lists. For example, "$/Proj" with folder
        /// "Sub" maps "$/Proj/Sub". Failing to add any single file is ignored. The method returns
        /// false only when the file list cannot be read or an earlier step throws, and a null
        /// solution folder throws here.
        /// </summary>
        public bool AddIAProject(string sIaPrjFile, string sServerPath, string sSolutionFolder, IWin32Window WindowHandle)
        {
            bool rt = false;
            try
            {
                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                // The workspace is resolved through the team project that owns sServerPath, keyed
                // by this machine and the signed-in user.
                Workspace wsProject = vcServer.GetTeamProjectForServerPath(sServerPath).VersionControlServer.GetWorkspace(System.Environment.MachineName, vcServer.AuthenticatedUser);
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);                
                string iaProjectDir = Path.GetDirectoryName(sIaPrjFile);                                

                string pathToMap = sServerPath;
                if (sSolutionFolder.Length > 0)
                {
                    pathToMap = sServerPath + @"/" + sSolutionFolder;
                }
                
                wsProject.Map(pathToMap, iaProjectDir);
                wsProject.Get();

                ArrayList iaPrjFiles = Helper.GetIAProjectFiles(sIaPrjFile);
                if (iaPrjFiles == null)
                {
                    return rt;
                }

                //add the project file
                int pendAdd = 0;
                try
                {
                    pendAdd = wsProject.PendAdd(sIaPrjFile, false);
                }
                catch (Exception ex)
                { 
                }
                // An empty member list still counts as success, because the project file itself
                // has already been queued.
                if (iaPrjFiles.Count == 0)
                {
                    return true;
                }
                //Start iterate project files
                string localItemPath;                
                foreach (string iaFile in iaPrjFiles)
                {
                    try
                    {
                        localItemPath = iaProjectDir + "\\" + iaFile;
                        pendAdd = wsProject.PendAdd(localItemPath, false);
                    }
                    catch (Exception ex)
                    { }                    
                }

                rt = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
            }
            return rt;
        }

        /// <summary>
        /// Fetches the workspace that maps sIaPrjPath, then queues an add for the item relative to
        /// that folder. It returns the number of changes PendAdd reports, or -1 after showing any
        /// error.
        /// </summary>
        public int AddItem(string sIaPrjPath, string sItemToAdd, IWin32Window WindowHandle)
        {
            int pendAdd = 0;
            try
            {
                m_tfsPrjCollection.EnsureAuthenticated();            
                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                Workspace wsProject = vcServer.GetWorkspace(sIaPrjPath);
                wsProject.Get();
                string sItemToAddPath = sIaPrjPath + @"\" + sItemToAdd;
                pendAdd = wsProject.PendAdd(sItemToAddPath, false);
            }
            catch (Exception ex)
            {
                pendAdd = -1;
                System.Windows.Forms.MessageBox.Show(WindowHandle , ex.Message, "SyteTor");
            }
            return pendAdd;
        }

        /// <summary>
        /// Same flow as AddItem but queues a delete. OneLevel recursion also covers a folder's
        /// direct children. Returns -1 after showing an error.
        /// </summary>
        public int DeleteItem(string sIaPrjPath, string sItemToDelete, IWin32Window WindowHandle)
        {
            int pendDelete = 0;
            try
            {
                m_tfsPrjCollection.EnsureAuthenticated();
                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                Workspace wsProject = vcServer.GetWorkspace(sIaPrjPath);
                wsProject.Get();
                string sItemToAddPath = sIaPrjPath + @"\" + sItemToDelete;
                pendDelete = wsProject.PendDelete(sItemToAddPath, RecursionType.OneLevel);
            }
            catch (Exception ex)
            {
                pendDelete = -1;
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
            }
            return pendDelete;
        }                

        /// <summary>
        /// Checks in the given pending changes with the given comment in this machine's workspace.
        /// Returns the value from CheckIn, which is the changeset number, or -1 on error.
        /// </summary>
        public int DoCheckIn(PendingChange[] pendingChanges,string sCheckInNotes, IWin32Window WindowHandle)
        {
            int pendAdd = 0;
            try
            {
                m_tfsPrjCollection.EnsureAuthenticated();

                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                Workspace wsproject = vcServer.GetWorkspace(System.Environment.MachineName, vcServer.AuthenticatedUser);
                pendAdd = wsproject.CheckIn(pendingChanges, sCheckInNotes);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
                pendAdd = -1;
            }
            return pendAdd;
        }

        /// <summary>
        /// Queues edits for the path and everything under it. It returns the count of changes, and
        /// 0 also on error, because unlike the methods above it does not set -1.
        /// </summary>
        public int DoCheckOut(string sIaPrjPath, IWin32Window WindowHandle)
        {
            int pendAdd = 0;
            try
            {
                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                Workspace wsProject = vcServer.GetWorkspace(System.Environment.MachineName, vcServer.AuthenticatedUser);
                pendAdd = wsProject.PendEdit(sIaPrjPath, RecursionType.Full);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
            }
            return pendAdd;
        }

        /// <summary>
        /// Returns the pending changes under the path, searched recursively, or null on failure.
        /// Passing a null window suppresses the error message, so callers can poll quietly.
        /// </summary>
        public PendingChange[] GetPendingChanges(string sIaPrjPath, IWin32Window WindowHandle)
        {
            PendingChange[] pendingChnages = null;
            try
            {
                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Workspace wsProject = vcServer.GetWorkspace(System.Environment.MachineName, vcServer.AuthenticatedUser);
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                pendingChnages = wsProject.GetPendingChanges(sIaPrjPath, RecursionType.Full, false);
            }
            catch (Exception ex)
            {
                if (WindowHandle != null)
                {
                    System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
                }
            }
            return pendingChnages;
        }

        public void IterateItems(string path, List<string> result, ItemType type, IWin32Window WindowHandle)
        {
            try
            {
                Item[] items = null;

                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                items = vcServer.GetItems(path, RecursionType.OneLevel).Items;
                foreach (Item item in items)
                {
                    // A OneLevel query returns the queried item itself first, so it is skipped to
                    // avoid re-listing the parent and recursing forever.
                    if (item == items[0])
                        continue;

                    if ((item.ItemType == ItemType.File) && (type == ItemType.Folder))
                        continue;

                    if ((item.ItemType == ItemType.Folder) && (type == ItemType.File))
                        continue;


                    string[] separator = new string[] { @"/" };
                    string[] pathSplit = item.ServerItem.Split(separator, StringSplitOptions.None);
                    result.Add(pathSplit[pathSplit.Length - 1]);                    

                    IterateItems(item.ServerItem, result, type,WindowHandle);

                    result.Add(@"/*");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle,ex.Message, "SyteTor");
            }
        }

        /// <summary>
        /// Makes the workspace's pending changes match the project's member list. Mapped server
        /// files in the project directory that are missing from the list get a pending delete.
        /// Listed files whose content differs from the server hash get a pending edit. Listed files
        /// that have no server counterpart get a pending add. A caller-supplied list overrides
        /// reading the project file. Failures on single files are ignored, so true only means the
        /// pass finished.
        /// </summary>
        public bool UpdateProjectItems(string sIaPrjFile, ArrayList iaPrjFilesCollection, IWin32Window WindowHandle)
        {            
            bool rt = false;       
            try
            {
                m_tfsPrjCollection.EnsureAuthenticated();
                VersionControlServer vcServer = m_tfsPrjCollection.GetService<VersionControlServer>();
                Workspace wsProject = vcServer.GetWorkspace(System.Environment.MachineName, vcServer.AuthenticatedUser);
                TeamProject tfsPrj = wsProject.GetTeamProjectForLocalPath(sIaPrjFile);
                Microsoft.TeamFoundation.VersionControl.Client.Workstation.Current.EnsureUpdateWorkspaceInfoCache(vcServer, vcServer.AuthenticatedUser);
                ArrayList iaPrjFiles = null;
                if (iaPrjFilesCollection == null)
                {
                    iaPrjFiles = Helper.GetIAProjectFiles(sIaPrjFile);
                }
                else
                {
                    iaPrjFiles = iaPrjFilesCollection;
                }
                if (iaPrjFiles == null)
                {
                    return rt;
                }                
                string iaProjectDir = Path.GetDirectoryName(sIaPrjFile);
                ArrayList iaPrjFilesFromLocal = new ArrayList();
                string localItemPath;
                // Lists every item in the owning team project recursively; only files mapped into
                // the project directory are acted on below.
                Item[] serverItems = vcServer.GetItems("$\\" + tfsPrj.Name, RecursionType.Full).Items;            
                for (int item = 0; item < serverItems.Length; item++)
                {
                    Item itemToGet = serverItems[item];
                    if (itemToGet.ItemType != ItemType.File)
                        continue;
                    
                    localItemPath = wsProject.TryGetLocalItemForServerItem(itemToGet.ServerItem);

                    if (localItemPath == null)
                        continue;

                    //Check item parent dir
                    if (String.Compare(Path.GetDirectoryName(localItemPath), iaProjectDir, true) != 0)
                        continue;
                    //Maintain a list of "local" project locations
                    string localFilename = Path.GetFileName(localItemPath);
                    iaPrjFilesFromLocal.Add(localFilename);
                    //Checks if local files is in the server workspace
                    if ((String.Compare(localItemPath, sIaPrjFile, true) != 0) && (Helper.Find(iaPrjFiles, localFilename) != true))
                    {
                        try
                        {
                            int pendDelete = wsProject.PendDelete(localItemPath, RecursionType.OneLevel);
                        }
                        catch (Exception ex)
                        { 
                        }
                        continue;
                    }

                    //item has change ?
                    if (Helper.IsFileHashChanged(localItemPath, itemToGet.HashValue) == true)
                    {
                        try
                        {
                            int pendEdit = wsProject.PendEdit(localItemPath, RecursionType.OneLevel);
                        }
                        catch (Exception ex)
                        { }
                    }
                }
                //Iterate files in local folder (Project folder) check for new ones
                if (iaPrjFiles.Count == 0)
                {
                    return true;
                }
                foreach (string iaFile in iaPrjFiles)
                {
                    // A listed file that had no mapped server item in the folder above is new, so
                    // it is queued as an add relative to the project directory.
                    if (Helper.Find(iaPrjFilesFromLocal, iaFile) != true)
                    {
                        try
                        {
                            string localItemScriptPath = iaProjectDir + "\\" + iaFile;
                            int pendAdd = wsProject.PendAdd(localItemScriptPath, false);
                        }
                        catch (Exception ex)
                        { }
                    }
                }
                rt = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(WindowHandle, ex.Message, "SyteTor");
            }
            return rt;
        }
    }
}
