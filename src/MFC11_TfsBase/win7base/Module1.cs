/*
 * Connects native MFC/ATL dialog and timer code to managed Team Foundation version-control
 * objects, and runs the module's load, unload and exit-callback bookkeeping. Most members are
 * imports of native string, window, list, tree, dialog and timer routines. The dialog handlers
 * reach their controls and counters through fixed byte offsets into the native dialog objects. A
 * native field can point at a managed object (a TfsServer, a PendingChange array or an error
 * message) by holding a GCHandle value in its first four bytes; paired Allocate, Set, Get and Free
 * helpers manage that slot. Load and unload run through RunModuleLoad and OnAppDomainUnload, with
 * a shared domain counter and an encoded, growable list of exit callbacks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading;

using Microsoft.TeamFoundation.VersionControl.Client;
using Native;

partial class Module1
{
    /// <summary>
    /// Set to 1 through Interlocked.Exchange by OnAppDomainUnload, so only the caller that finds it
    /// at 0 runs the exit work; ResetExitGuard sets it back to 0. FixedAddressValueType keeps each
    /// of these statics at one address for their whole lifetime, so native code can hold pointers
    /// to them.
    /// </summary>
    [FixedAddressValueType()]
    internal static int exitGuard;
    [FixedAddressValueType()]
    internal static Progress.State unloadState;
    [FixedAddressValueType()]
    internal static Progress.State startupState;
    [FixedAddressValueType()]
    internal static Progress.State registrationState;
    [FixedAddressValueType()]
    internal static Progress.State cleanupState;
    /// <summary>
    /// OnAppDomainUnload returns at once while this is 0, before it touches exitGuard or the domain
    /// count; ResetUnloadEnabled writes 0 here.
    /// </summary>
    [FixedAddressValueType()]
    internal static int unloadEnabled;
    [FixedAddressValueType()]
    internal static bool shutdownPending;
    /// <summary>
    /// Capacity of the per-domain exit list in 4-byte entries, not bytes; _initatexit_app_domain
    /// starts it at 32 for a 128-byte block, and _atexit_helper raises it whenever it grows the
    /// block.
    /// </summary>
    [FixedAddressValueType()]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Begin and end of the per-domain exit list are kept only in EncodePointer form, so every
    /// reader must run them through DecodePointer first; when the list is empty, begin equals end.
    /// </summary>
    [FixedAddressValueType()]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    [FixedAddressValueType()]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value for the shared lock object, or null when there is none; GetStateValue
    /// rebuilds a GCHandle from it, and SetStateValue nulls it before storing a new value.
    /// </summary>
    [FixedAddressValueType()]
    internal static unsafe void* stateHandle;
    /// <summary>
    /// Nesting count kept by EnterStateLock and ExitStateLock; when ExitStateLock brings it to 0,
    /// the lock object is cleared.
    /// </summary>
    [FixedAddressValueType()]
    internal static int stateLockDepth;

    /// <summary>
    /// The kernel32 pointer encoding pair. The exit-list pointers are stored encoded and decoded
    /// again before use, so a stored pointer is never dereferenced directly.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* Ptr);

    /// <summary>
    /// No DllImport here: MethodImplOptions.Unmanaged marks a body that exists as native code
    /// inside this module. The later declarations with the same attribute set work the same way.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseComModule(ATL.CAtlComModule* p0);

    /// <summary>
    /// ThisCall imports take the native object as p0, so p0 must point to a live object of that
    /// type; the remaining parameters follow the native member's own order.
    /// </summary>
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* GetStringBuffer(ATL.AtlStringBuffer* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetStringLength(ATL.AtlStringBuffer* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* CreateStringCopy(ATL.NativeBlock* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* CreateStringCopy(ATL.NativeBlock* p0, ATL.NativeBlock* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* CreateStringCopy(ATL.NativeBlock* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeStringCopy(ATL.NativeBlock* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* AssignString(ATL.NativeBlock* p0, ATL.NativeBlock* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* AssignString(ATL.NativeBlock* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* AssignStringBuffer(ATL.NativeBlock* p0, ATL.AtlStringBuffer* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* AssignStringBuffer(ATL.NativeBlock* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CompareString(ATL.NativeBlock* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CompareStringNoCase(ATL.NativeBlock* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindChar(ATL.NativeBlock* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* SubstringCopy(ATL.NativeBlock* p0, ATL.NativeBlock* p1, int p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* AppendSubstring(ATL.NativeBlock* p0, ATL.NativeBlock* p1, int p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.AtlStringBuffer* InitStringBuffer(ATL.AtlStringBuffer* p0, ATL.IAtlStringMgr* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseStringBuffer(ATL.AtlStringBuffer* p0);

    /// <summary>
    /// Cdecl and StdCall imports are free functions with no object argument; their char* parameters
    /// point to 16-bit characters, because C# char is UTF-16.
    /// </summary>
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetTextLength(char* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CopyTextRange(ATL.AtlStringBuffer* p0, char* p1, int p2, char* p3, int p4);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* CreateStringCopy(ATL.NativeBlock* p0, ATL.IAtlStringMgr* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.IAtlStringMgr* GetStringManager(ATL.NativeBlock* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowInvalidArgException();

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* GetWindowObject(CWnd* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* GetDlgItemObject(CWnd* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetWindowTextValue(CWnd* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetWindowTextString(CWnd* p0, ATL.NativeBlock* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* GetParentWindow(CWnd* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyWindowObject(CWnd* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* AfxFindResourceHandle(char* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DeleteGdiObject(CGdiObject* p0, void* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetGdiObjectType(CGdiObject* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateDialogFromTemplate(CDialog* p0, char* p1, CWnd* p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetDialogResult(CDialog* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetDialogResult(CDialog* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EndDialog(CDialog* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyDialog(CDialog* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseExceptionObject(void* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyDialogImpl(CDialogImpl* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ImageList_AddMasked(_IMAGELIST* p0, HBITMAP__* p1, uint p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int AfxMessageBox(uint p0, uint p1, uint p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AfxMessageBox(char* p0, uint p1, uint p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Control(CDataExchange* p0, int p1, CWnd* p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CStringList* AddStringListItem(CStringList* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe __POSITION* FindStringListPosition(CStringList* p0, ATL.NativeBlock* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe __POSITION* AddStringListTail(CStringList* p0, ATL.NativeBlock* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ClearStringList(CStringList* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HBITMAP__* LoadBitmapW(HINSTANCE__* p0, char* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.IAtlStringMgr* AfxGetStringManager();

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeMemory(void* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CRuntimeClass* GetRuntimeClass();

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDialogEx* CreateDialogEx(CDialogEx* p0, uint p1, CWnd* p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SendMessageW(HWND__* p0, uint p1, uint p2, int p3);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int EnableWindow(HWND__* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CImageList* GetImageListObject(CImageList* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateImageList(CImageList* p0, int p1, int p2, uint p3, int p4, int p5);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CImageList* WrapImageList(_IMAGELIST* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyImageList(CImageList* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.NativeBlock* GetTreeItemText(CTreeCtrl* p0, ATL.NativeBlock* p1, _TREEITEM* p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetTreeItemState(CTreeCtrl* p0, _TREEITEM* p1, uint p2, char* p3, int p4, int p5, uint p6, uint p7, int p8);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _TREEITEM* InsertTreeItem(CTreeCtrl* p0, uint p1, char* p2, int p3, int p4, uint p5, uint p6, int p7, _TREEITEM* p8, _TREEITEM* p9);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ClearTree(CTreeCtrl* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetWindowShowState(CWnd* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Text(CDataExchange* p0, int p1, ATL.NativeBlock* p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetWindowLongW(HWND__* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetWindowLongW(HWND__* p0, int p1, int p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InsertListItem(CListCtrl* p0, int p1, int p2, uint p3, char* p4, int p5, uint p6, uint p7, int p8);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetListItemText(CListCtrl* p0, int p1, int p2, char* p3);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetListItemData(CListCtrl* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int IsListItemSelected(CListCtrl* p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetListItemState(CListCtrl* p0, int p1, int p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ClearListItems(CListCtrl* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool IsStringBufferEmpty(ATL.AtlStringBuffer* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetStringLength(ATL.NativeBlock* p0, uint p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* AllocateMemory(uint p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AttachWindowHandle(CWnd* p0, HWND__* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* GetWindowHandle(CWnd* p0);

    /// <summary>
    /// The code here hands a tagSTATUSPARM pointer to StartTimer as its int argument and reads the
    /// same kind of pointer back from GetTimerState. StartTfsTimer, StopTfsTimer and
    /// RefreshTfsStatus all depend on that round trip, and on the pointer fitting in 32 bits.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDFTimer* CreateTimer(CDFTimer* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StopTimer(CDFTimer* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StartTimer(CDFTimer* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetTimerState(CDFTimer* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DisposeTimer(CDFTimer* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MODULE_STATE* AfxGetModuleState();

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MAINTAIN_STATE2* SwitchModuleState(AFX_MAINTAIN_STATE2* p0, AFX_MODULE_STATE* p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void RestoreModuleState(AFX_MAINTAIN_STATE2* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CStringArray* CreateStringArray(CStringArray* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void RemoveStringArrayRange(CStringArray* p0, int p1, int p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetStringArrayItem(CStringArray* p0, int p1, char* p2);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ClearStringArray(CStringArray* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetDialogItemCount(CDialog* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern uint SleepEx(uint p0, int p1);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* GetActiveWindow();

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MessageBoxW(HWND__* p0, char* p1, char* p2, uint p3);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ConstructCmdTarget(CCmdTarget* p0);

    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestructCmdTarget(CCmdTarget* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MODULE_STATE* AfxGetStaticModuleState();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InternalDllMain(HINSTANCE__* p0, uint p1, void* p2);
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int AfxIsModuleDll();
    [DllImport("mfc110u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* AfxGetInstanceHandleHelper();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RawDllMain(HINSTANCE__* p0, uint p1, void* p2);

    internal static int _AfxInitManaged()
    {
        return 0;
    }

    internal static unsafe void InitObject(CObject* obj)
    {
        return;
    }

    /// <summary>
    /// Puts ExitObjectCallback on the exit list through _atexit_m, so it runs during exit
    /// processing rather than at once.
    /// </summary>
    internal static unsafe void RegisterExitCallback()
    {
        _atexit_m(&ExitObjectCallback);
        return;
    }

    /// <summary>
    /// The resource ID is cut to 16 bits and passed as a pointer value, the Win32 integer-resource
    /// form, to find the resource module (type value 2) and then to load the bitmap from it. The
    /// loaded bitmap handle goes to DeleteGdiObject together with the CBitmap, and that call's
    /// result is returned.
    /// </summary>
    internal static unsafe int LoadBitmapResource(CBitmap* bitmap, uint nIDResource)
    {
        ushort resourceId;
        HINSTANCE__* resourceHandle;
        resourceId = (ushort)nIDResource;
        resourceHandle = AfxFindResourceHandle((char*)resourceId, (char*)2);
        return DeleteGdiObject((CGdiObject*)bitmap, LoadBitmapW(resourceHandle, (char*)resourceId));
    }

    internal static unsafe void DoDataExchange(CWnd* window, CDataExchange* pDX)
    {
        return;
    }

    /// <summary>
    /// The native window handle is read as a 32-bit value at byte offset 32 of the CWnd object;
    /// EnableWindowObject reads the same offset, so both depend on that object layout.
    /// </summary>
    internal static unsafe void DisableWindow(CWnd* window)
    {
        int* windowHandle;
        windowHandle = (int*)((nint)window + 32);
        EnableWindow((HWND__*)(*windowHandle), 0);
        return;
    }

    /// <summary>
    /// Same as DisableWindow, but passes 1 so the window accepts input again.
    /// </summary>
    internal static unsafe void EnableWindowObject(CWnd* window)
    {
        int* windowHandle;
        windowHandle = (int*)((nint)window + 32);
        EnableWindow((HWND__*)(*windowHandle), 1);
        return;
    }

    /// <summary>
    /// Turns an integer template ID into the pointer-valued form of the char* overload; IDs above
    /// 65535 are cut to their low 16 bits by the ushort cast.
    /// </summary>
    internal static unsafe int CreateDialogFromTemplate(CDialog* dialog, uint nIDTemplate, CWnd* pParentWnd)
    {
        ushort templateId;
        templateId = (ushort)nIDTemplate;
        return CreateDialogFromTemplate(dialog, (char*)templateId, pParentWnd);
    }

    /// <summary>
    /// Shorter InsertTreeItem overload that fixes the mask at 35 and passes 0 for state, state mask
    /// and item data, so callers supply only text, the two image indices and the position.
    /// </summary>
    internal static unsafe _TREEITEM* InsertTreeItem(CTreeCtrl* tree, char* lpszItem, int nImage, int nSelectedImage, _TREEITEM* hParent, _TREEITEM* hInsertAfter)
    {
        return InsertTreeItem(tree, 35, lpszItem, nImage, nSelectedImage, 0, 0, 0, hParent, hInsertAfter);
    }

    internal static unsafe CRuntimeClass* GetRuntimeClassInfo()
    {
        return GetRuntimeClass();
    }

    /// <summary>
    /// Binds dialog control 6003 to the tree-control member at byte offset 204 of the dialog;
    /// OnTreeItemChanged uses the same offset for its tree pointer.
    /// </summary>
    internal static unsafe void ExchangeAddProjectControls(CAddPrjToTFSDlg* dialog, CDataExchange* pDX)
    {
        CWnd* projectTree;
        projectTree = (CWnd*)((nint)dialog + 204);
        DDX_Control(pDX, 6003, projectTree);
        return;
    }

    internal static unsafe AFX_MSGMAP* GetAddProjectMessageMap(CAddPrjToTFSDlg* dialog)
    {
        return GetAddProjectThisMessageMap();
    }

    /// <summary>
    /// Handles a tree notification. The notification block supplies the item handle at offset 60
    /// and a flag word at offset 12. Bit 1 clears the item state and bit 2 sets it, both through
    /// mask 34. With flags 3, both calls run and the set call, which comes second, decides the
    /// final state.
    /// </summary>
    internal static unsafe void OnTreeItemChanged(CAddPrjToTFSDlg* dialog, tagNMHDR* pNMHDR, int* pResult)
    {
        uint changeFlags;
        _TREEITEM* item;
        CTreeCtrl* projectTree;
        item = (_TREEITEM*)(*(int*)((nint)pNMHDR + 60));
        changeFlags = (uint)(*(int*)((nint)pNMHDR + 12));
        projectTree = (CTreeCtrl*)((nint)dialog + 204);
        if ((changeFlags & 1) != 0)
        {
            SetTreeItemState(projectTree, item, 34, null, 0, 0, 0, 0, 0);
        }
        if ((changeFlags & 2) != 0)
        {
            SetTreeItemState(projectTree, item, 34, null, 1, 1, 0, 0, 0);
        }
        *pResult = 0;
        return;
    }

    /// <summary>
    /// Sets the result to 0 before SelectProjectItem runs, so the result is already written if that
    /// call changes dialog state.
    /// </summary>
    internal static unsafe void OnTreeItemSelected(CAddPrjToTFSDlg* dialog, tagNMHDR* pNMHDR, int* pResult)
    {
        _TREEITEM* item;
        item = (_TREEITEM*)(*(int*)((nint)pNMHDR + 60));
        *pResult = 0;
        SelectProjectItem(dialog, item);
        return;
    }

    /// <summary>
    /// Passes a null item to SelectProjectItem, the same call OnTreeItemSelected makes with a real
    /// item.
    /// </summary>
    internal static unsafe void ClearProjectSelection(CAddPrjToTFSDlg* dialog)
    {
        SelectProjectItem(dialog, null);
        return;
    }

    /// <summary>
    /// The slot's first four bytes hold a GCHandle as a 32-bit value; rebuilding the GCHandle and
    /// casting its target yields the TfsServer. The slot must already be allocated, otherwise the
    /// conversion has no valid handle to work with. GetTfsServerFromHandle does the same thing.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe TelnoRex.TfsServer GetTfsServer(TfsServerHandle* serverHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)serverHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (TelnoRex.TfsServer)handle.Target;
    }

    internal static unsafe CRuntimeClass* GetCheckinRuntimeClass()
    {
        return GetRuntimeClass();
    }

    /// <summary>
    /// Exchanges the comment text at offset 188 with control 6005 and binds the change list at
    /// offset 196 to control 6007. The checked count sits between them at offset 192 and is
    /// maintained by OnCheckinListChanged.
    /// </summary>
    internal static unsafe void ExchangeCheckinControls(CCheckinDlg* dialog, CDataExchange* pDX)
    {
        ATL.NativeBlock* commentText;
        CWnd* changeList;
        commentText = (ATL.NativeBlock*)((nint)dialog + 188);
        DDX_Text(pDX, 6005, commentText);
        changeList = (CWnd*)((nint)dialog + 196);
        DDX_Control(pDX, 6007, changeList);
        return;
    }

    internal static unsafe AFX_MSGMAP* GetCheckinMessageMap(CCheckinDlg* dialog)
    {
        return GetCheckinThisMessageMap();
    }

    /// <summary>
    /// Tracks how many list rows are checked. Only notifications with bit 8 set at offset 28 count.
    /// The new state at offset 20 is masked with 61440 (0xF000). A result of 4096 decrements the
    /// count at offset 192 and 8192 increments it; any other value leaves it alone. Example: a
    /// state of 0x2003 masks to 8192, so the count goes up by one.
    /// </summary>
    internal static unsafe void OnCheckinListChanged(CCheckinDlg* dialog, tagNMHDR* pNMHDR, int* pResult)
    {
        uint checkState;
        int* checkedCount;
        CWnd* okButton;
        checkedCount = (int*)((nint)dialog + 192);
        if ((*(int*)((nint)pNMHDR + 28) & 8) != 0)
        {
            checkState = (uint)(*(int*)((nint)pNMHDR + 20) & 61440);
            switch (checkState)
            {
                case 4096:
                {
                    *checkedCount = *checkedCount - 1;
                }
                break;
                case 8192:
                {
                    *checkedCount = *checkedCount + 1;
                }
                break;
            }
        }
        // Dialog item 1 is shown only while at least one row is checked. If the item is missing,
        // pResult is left unwritten.
        okButton = GetDlgItemObject((CWnd*)dialog, 1);
        if (okButton != null)
        {
            if (*checkedCount == 0)
            {
                SetWindowShowState(okButton, 0);
            }
            else
            {
                SetWindowShowState(okButton, 1);
            }
            *pResult = 0;
        }
        return;
    }

    /// <summary>
    /// Collects the checked rows into a new PendingChange array, sized by the checked count, and
    /// ends the dialog. When the list is empty or the stored array is null, the dialog stays open.
    /// </summary>
    internal static unsafe void RefreshPendingChanges(CCheckinDlg* dialog)
    {
        int itemCount;
        int checkedCount;
        int selectedIndex;
        int itemIndex;
        int itemId;
        int changeIndex;
        PendingChange[] pendingChanges;
        PendingChange[] selectedChanges;
        PendingChangesHandle* changesHandle;
        CListCtrl* changeList;
        // The window handle is read as a 32-bit value at offset 228, and the message's return
        // value is used as the row count.
        itemCount = SendMessageW((HWND__*)(*(int*)((nint)dialog + 228)), 4100, 0, 0);
        if (itemCount > 0)
        {
            checkedCount = *(int*)((nint)dialog + 192);
            changesHandle = (PendingChangesHandle*)((nint)dialog + 312);
            pendingChanges = GetPendingChanges(changesHandle);
            if (pendingChanges != null)
            {
                // Slots that no pending change matches stay null, for example when a row's item
                // data matches no ItemId.
                selectedChanges = new PendingChange[checkedCount];
                selectedIndex = 0;
                changeList = (CListCtrl*)((nint)dialog + 196);
                for (itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    // Each row's item data is compared with PendingChange.ItemId by a linear scan,
                    // so the cost is rows times changes; only the first match per row is taken.
                    if (IsListItemSelected(changeList, itemIndex) != 0)
                    {
                        itemId = (int)GetListItemData(changeList, itemIndex);
                        for (changeIndex = 0; changeIndex < pendingChanges.Length; changeIndex++)
                        {
                            if (pendingChanges[changeIndex].ItemId == itemId)
                            {
                                selectedChanges[selectedIndex] = pendingChanges[changeIndex];
                                selectedIndex = selectedIndex + 1;
                                break;
                            }
                        }
                        // Stops once as many matches as the checked count have been stored, which
                        // keeps selectedIndex within the array.
                        if (selectedIndex == checkedCount)
                        {
                            break;
                        }
                    }
                }
                // Replaces the target of the handle at offset 312 with the selection, so the
                // caller reads the chosen changes from that slot after the dialog ends.
                SetPendingChanges(changesHandle, selectedChanges);
                EndDialog((CDialog*)dialog);
            }
        }
        return;
    }

    /// <summary>
    /// Creates a GCHandle with no target and writes its value into the slot's first four bytes.
    /// SetPendingChanges and GetPendingChanges need this to have run first, and
    /// FreePendingChangesHandle must later release it.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe PendingChangesHandle* AllocatePendingChangesHandle(PendingChangesHandle* changesHandle)
    {
        IntPtr pointer;
        pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)changesHandle = (int)pointer;
        return changesHandle;
    }

    /// <summary>
    /// Frees the GCHandle and zeroes the slot. The zero marks the slot as released, and the handle
    /// must not be freed twice.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreePendingChangesHandle(PendingChangesHandle* changesHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)changesHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(int*)changesHandle = 0;
    }

    /// <summary>
    /// Swaps the handle's target without allocating a new handle, so the previous array becomes
    /// unreachable through this slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe PendingChangesHandle* SetPendingChanges(PendingChangesHandle* changesHandle, PendingChange[] changes)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)changesHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = changes;
        return changesHandle;
    }

    /// <summary>
    /// Returns null when the target was never set, which RefreshPendingChanges checks for before it
    /// builds the selection.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe PendingChange[] GetPendingChanges(PendingChangesHandle* changesHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)changesHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (PendingChange[])handle.Target;
    }

    /// <summary>
    /// The application object is read as a 32-bit pointer at offset 4 of the current module state.
    /// </summary>
    internal static unsafe CWinApp* AfxGetApp()
    {
        AFX_MODULE_STATE* moduleState;
        moduleState = AfxGetModuleState();
        return (CWinApp*)(*(int*)((nint)moduleState + 4));
    }

    /// <summary>
    /// Copies at most cchToCopy characters, stops early at a NUL in the source, and always writes a
    /// terminator. If the destination fills, the last copied character is replaced by the
    /// terminator and a negative error code is returned. Example: cchDest 4, source "abcdef",
    /// cchToCopy 10 gives "abc" with length 3 and the error code; cchDest 10 gives "abcdef", length
    /// 6, result 0.
    /// </summary>
    internal static unsafe int CopyStringSafe(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszSrc, uint cchToCopy)
    {
        uint copiedLength;
        uint remaining;
        ushort character;
        nint sourceOffset;
        int result;
        result = 0;
        copiedLength = 0;
        remaining = cchToCopy;
        // Stores the distance from destination to source once, so the source character can be read
        // as pszDest plus that offset while only pszDest advances.
        sourceOffset = (nint)pszSrc - (nint)pszDest;
        while (cchDest != 0 && remaining != 0)
        {
            character = *(ushort*)(sourceOffset + (nint)pszDest);
            if (character == 0)
            {
                break;
            }
            *(ushort*)pszDest = character;
            pszDest = (char*)((nint)pszDest + 2);
            cchDest = cchDest - 1;
            remaining = remaining - 1;
            copiedLength = copiedLength + 1;
        }
        // A count of 0 here means the loop ended because the buffer was full, not because of a NUL
        // or cchToCopy, so one character is given up to make room for the terminator.
        if (cchDest == 0)
        {
            pszDest = (char*)((nint)pszDest - 2);
            copiedLength = copiedLength - 1;
            result = -2147024774;
        }
        *(short*)pszDest = 0;
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = copiedLength;
        }
        return result;
    }

    /// <summary>
    /// Disconnects the server held in the slot at the start of the data block, then zeroes the
    /// authenticated flag (80), the pending flag (84), the pending count (88) and the field at
    /// offset 12.
    /// </summary>
    internal static unsafe void ResetTfsData(CIATfsData* data)
    {
        GetTfsServerFromHandle((TfsServerHandle*)data).Disconnect();
        *(int*)((nint)data + 80) = 0;
        *(int*)((nint)data + 84) = 0;
        *(int*)((nint)data + 88) = 0;
        *(int*)((nint)data + 12) = 0;
        return;
    }

    /// <summary>
    /// Timer callback. The status block holds the data pointer at offset 0 and a run flag at offset
    /// 4. The flag is cleared while the callback works, so a call that arrives meanwhile sees 0 and
    /// does nothing. After the update the flag is set back to 1.
    /// </summary>
    internal static unsafe void RefreshTfsStatus(CDFTimer* pTimer)
    {
        CIATfsData.tagSTATUSPARM* statusParam;
        CIATfsData* data;
        TelnoRex.TfsServer server;
        ATL.AtlStringBuffer* localPath;
        PendingChange[] pendingChanges;
        string pathText;

        statusParam = (CIATfsData.tagSTATUSPARM*)GetTimerState(pTimer);
        if (*(int*)((nint)statusParam + 4) != 0)
        {
            *(int*)((nint)statusParam + 4) = 0;
            data = (CIATfsData*)(*(int*)statusParam);
            if (data != null)
            {
                server = GetTfsServer((TfsServerHandle*)data);
                // When not authenticated, all three status fields are zeroed; otherwise offset 80
                // becomes 1 and the pending fields depend on the local path at offset 8.
                if (!server.HasAuthenticated())
                {
                    *(int*)((nint)data + 80) = 0;
                    *(int*)((nint)data + 84) = 0;
                    *(int*)((nint)data + 88) = 0;
                }
                else
                {
                    *(int*)((nint)data + 80) = 1;
                    localPath = (ATL.AtlStringBuffer*)((nint)data + 8);
                    if (IsStringBufferEmpty(localPath))
                    {
                        *(int*)((nint)data + 84) = 0;
                        *(int*)((nint)data + 88) = 0;
                    }
                    else
                    {
                        pathText = new string(GetStringBuffer(localPath));
                        // Queries pending changes for the local path through a new
                        // TfsServerPrjCollection wrapper around the server's collection, passing
                        // null as the second argument.
                        pendingChanges = new TelnoRex.TfsServerPrjCollection(server.tfsPrjCollection).GetPendingChanges(pathText, null);
                        // A null result stops the timer. A non-empty result sets the flag at 84
                        // and stores the count at 88; for example, 3 changes give 1 and 3. An
                        // empty array zeroes both.
                        if (pendingChanges == null)
                        {
                            StopTfsTimer(data);
                        }
                        else if (pendingChanges.Length > 0)
                        {
                            *(int*)((nint)data + 84) = 1;
                            *(int*)((nint)data + 88) = pendingChanges.Length;
                        }
                        else
                        {
                            *(int*)((nint)data + 84) = 0;
                            *(int*)((nint)data + 88) = 0;
                        }
                    }
                }
                *(int*)((nint)statusParam + 4) = 1;
            }
        }
        return;
    }

    /// <summary>
    /// Returns 0 without change if the timer already has state. Otherwise it allocates an 8-byte
    /// status block (data pointer, then run flag 1), starts the timer with it and returns 1. A
    /// failed allocation also returns 0.
    /// </summary>
    internal static unsafe int StartTfsTimer(CIATfsData* data)
    {
        CDFTimer* timer;
        CIATfsData.tagSTATUSPARM* statusParam;
        timer = (CDFTimer*)((nint)data + 40);
        if (GetTimerState(timer) != 0)
        {
            return 0;
        }
        statusParam = (CIATfsData.tagSTATUSPARM*)AllocateMemory(8);
        if (statusParam == null)
        {
            return 0;
        }
        *(int*)statusParam = (int)data;
        *(int*)((nint)statusParam + 4) = 1;
        StartTimer(timer, (int)statusParam);
        return 1;
    }

    /// <summary>
    /// Clears the run flag before stopping, so a callback already in progress skips its work.
    /// Returns 0 when the timer has no status block. The block itself is not freed here.
    /// </summary>
    internal static unsafe int StopTfsTimer(CIATfsData* data)
    {
        CIATfsData.tagSTATUSPARM* statusParam;
        CDFTimer* timer;
        int result;

        result = 1;
        timer = (CDFTimer*)((nint)data + 40);
        statusParam = (CIATfsData.tagSTATUSPARM*)GetTimerState(timer);
        if (statusParam != null)
        {
            *(int*)((nint)statusParam + 4) = 0;
            StopTimer(timer);
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Copies the native string array at offset 16 into a managed ArrayList and then removes the
    /// copied range from the native array. An element count of 0 at offset 24 returns null, not an
    /// empty list.
    /// </summary>
    internal static unsafe System.Collections.ArrayList GetStringArrayList(CIATfsData* data)
    {
        System.Collections.ArrayList list;
        int count;
        int index;
        string text;
        count = *(int*)((nint)data + 24);
        list = null;
        if (count == 0)
        {
            return list;
        }
        list = new System.Collections.ArrayList();
        for (index = 0; index < count; index++)
        {
            // Re-checks the index against the live count at offset 24 before each read and raises
            // the native invalid-argument exception if it is out of range.
            if (index >= *(int*)((nint)data + 16 + 8))
            {
                AfxThrowInvalidArgException();
                break;
            }
            // Element pointers are 4 bytes each, starting at the address stored at offset 20; each
            // CString's buffer is copied into a new managed string.
            text = new string(GetStringBuffer((ATL.AtlStringBuffer*)(index * 4 + *(int*)((nint)data + 16 + 4))));
            list.Add(text);
        }
        // The strings are already copied, so the list keeps no pointers into the native array when
        // the range is removed.
        RemoveStringArrayRange((CStringArray*)((nint)data + 16), 0, -1);
        return list;
    }

    /// <summary>
    /// Same slot pattern as the pending-changes handle: allocate a GCHandle with no target, then
    /// store the server with SetTfsServer and read it back with GetTfsServerFromHandle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe TfsServerHandle* AllocateTfsServerHandle(TfsServerHandle* serverHandle)
    {
        IntPtr pointer;
        pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)serverHandle = (int)pointer;
        return serverHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeTfsServerHandle(TfsServerHandle* serverHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)serverHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(int*)serverHandle = 0;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe TfsServerHandle* SetTfsServer(TfsServerHandle* serverHandle, TelnoRex.TfsServer server)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)serverHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = server;
        return serverHandle;
    }

    [SecuritySafeCritical]
    internal static unsafe TelnoRex.TfsServer GetTfsServerFromHandle(TfsServerHandle* serverHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)serverHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (TelnoRex.TfsServer)handle.Target;
    }

    /// <summary>
    /// Returns false only for reasons 0 and 1; uint.MaxValue, and every other value, gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainActive()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_dllmain_reason == 1 || __native_dllmain_reason == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Wraps both the failure that stopped the load and the one raised during cleanup, so neither
    /// is lost.
    /// </summary>
    internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to the shared uninitializer; RegisterUnloadEvents uses this to hook
    /// OnAppDomainUnload.
    /// </summary>
    internal static void RegisterUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native 16-byte GUID layout field by field: a 32-bit value at 0, 16-bit values at 4
    /// and 6, and single bytes at 8 through 15.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe System.Guid ConvertGuid(_GUID* guid)
    {
        return new System.Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }

    /// <summary>
    /// Ignores the cookie and always returns 0; the only other work is a GC.KeepAlive call on a
    /// boxed constant.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process initialization exists but has not run, or when native initialization
    /// exists, has not run and the native startup state is still uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunShutdown()
    {
        if ((HasPerProcessInit() && !perProcessInitialized) || (HasNativeInit() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            return true;
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsShutdownComplete()
    {
        return domainEntered;
    }

    /// <summary>
    /// With 0 here, OnAppDomainUnload returns before doing anything.
    /// </summary>
    internal static void ResetUnloadEnabled()
    {
        unloadEnabled = 0;
    }

    /// <summary>
    /// Puts the guard back to 0, so a later OnAppDomainUnload call may run the exit work again.
    /// </summary>
    internal static void ResetExitGuard()
    {
        exitGuard = 0;
    }

    internal static void ResetShutdownPending()
    {
        shutdownPending = false;
    }

    internal static void ResetRegistrationState()
    {
        registrationState = default(Progress.State);
    }

    internal static void ResetStartupState()
    {
        startupState = default(Progress.State);
    }

    internal static void ResetCleanupState()
    {
        cleanupState = default(Progress.State);
    }

    internal static void ResetUnloadState()
    {
        unloadState = default(Progress.State);
    }

    /// <summary>
    /// The error message is stored before the step runs, so if InitializeDefaultDomain throws,
    /// RunModuleLoad reports this stage's message.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void OnAppDomainInitFailed(LanguageSupport* languageSupport)
    {
        SetErrorMessage((ErrorHandle*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
        return;
    }

    /// <summary>
    /// As in OnAppDomainInitFailed, the message is set first, so a failure while registering is
    /// reported with this text.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(LanguageSupport* languageSupport)
    {
        SetErrorMessage((ErrorHandle*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializer(new EventHandler(OnAppDomainUnload));
        return;
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
        return;
    }

    /// <summary>
    /// Runs the exit callbacks and clears the per-process flag. Only when native startup came from
    /// the static constructor does it also call _cexit and reset the startup state and that flag.
    /// nativeInitialized is cleared in every case, and the return value is always 0.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int RunExitCallbacks(void* cookie)
    {
        _exit_callback();
        perProcessInitialized = false;
        if (nativeInitializedFromCctor != false)
        {
            _cexit();
            __native_startup_state = default(__enative_startup_state);
            nativeInitializedFromCctor = false;
        }
        nativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Unload handler. It runs its body at most once while exitGuard stays set, and only while
    /// unloadEnabled is nonzero.
    /// </summary>
    [PrePrepareMethod()]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnAppDomainUnload(object source, EventArgs arguments)
    {
        bool lastDomain;

        // Exchange returns the old guard value, so a second caller sees 1 and returns even if two
        // unload events race.
        if (unloadEnabled == 0 || Interlocked.Exchange(ref exitGuard, 1) != 0)
        {
            return;
        }
        // The domain count is decremented before the callbacks run; the call that brings it to 0
        // also uninitializes the default domain.
        lastDomain = Interlocked.Decrement(ref domainCount) == 0;
        RunAppExitCallback();
        if (lastDomain)
        {
            UninitializeDefaultDomain();
        }
        return;
    }

    /// <summary>
    /// Undoes the domain count taken by RunModuleLoad after a failed load. Any exception raised
    /// during this cleanup is rethrown as a nested load exception that also carries the original
    /// failure.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void HandleUnloadFailure(LanguageSupport* languageSupport, Exception innerException)
    {
        bool lastDomain;

        try
        {
            lastDomain = Interlocked.Decrement(ref domainCount) == 0;
            RunAppExitCallback();
            if (lastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedLoadException(innerException, nestedException);
        }
    }

    /// <summary>
    /// The language-support block starts with an error-message slot, so allocating it means
    /// allocating that GCHandle; FreeLanguageSupport releases it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* AllocateLanguageSupport(LanguageSupport* languageSupport)
    {
        AllocateErrorHandle((ErrorHandle*)languageSupport);
        return languageSupport;
    }

    [SecurityCritical]
    internal static unsafe void FreeLanguageSupport(LanguageSupport* languageSupport)
    {
        FreeErrorHandle((ErrorHandle*)languageSupport);
        return;
    }

    /// <summary>
    /// Loads the module and turns any failure into a ModuleLoadException that carries the last
    /// stored error message.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void RunModuleLoad(LanguageSupport* languageSupport)
    {
        bool counted;

        counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetErrorMessage((ErrorHandle*)languageSupport, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty constrained try, so a thread abort
            // cannot land between incrementing domainCount and setting counted.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref domainCount);
                counted = true;
            }
            InitializeModule(languageSupport);
        }
        catch (Exception ex)
        {
            // The count is undone only if it was taken, so a failure before the increment leaves
            // domainCount alone.
            if (counted)
            {
                HandleUnloadFailure(languageSupport, ex);
            }
            // Uses whatever message was last stored in the handle. Any step that updated it before
            // failing therefore names that step.
            ThrowModuleLoadExceptionWithInner(GetErrorMessage((ErrorHandle*)languageSupport), ex);
        }
        return;
    }

    /// <summary>
    /// Allocates a GCHandle with no target in the slot; SetErrorMessage and GetErrorMessage require
    /// this, and FreeErrorHandle must release it once.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe ErrorHandle* AllocateErrorHandle(ErrorHandle* errorHandle)
    {
        IntPtr pointer;
        pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)errorHandle = (int)pointer;
        return errorHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeErrorHandle(ErrorHandle* errorHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)errorHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(int*)errorHandle = 0;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ErrorHandle* SetErrorMessage(ErrorHandle* errorHandle, string message)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)errorHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = message;
        return errorHandle;
    }

    /// <summary>
    /// Returns null when no message was ever set.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetErrorMessage(ErrorHandle* errorHandle)
    {
        nint pointer;
        System.Runtime.InteropServices.GCHandle handle;
        pointer = new System.IntPtr(*(int*)errorHandle);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (string)handle.Target;
    }

    /// <summary>
    /// Returns the GCHandle boxed as a ValueType, or null when stateHandle is null.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetStateValue()
    {
        IntPtr pointer;

        if (stateHandle != null)
        {
            pointer = new System.IntPtr(stateHandle);
            return System.Runtime.InteropServices.GCHandle.FromIntPtr(pointer);
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetStateValue(object value)
    {
        stateHandle = null;
        StoreStateValue(value);
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasStateValue()
    {
        if (GetStateObject() == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The lock object is created only on the first entry, with the depth reset to 0. Every entry
    /// then adds one, so three entries need three ExitStateLock calls before the object is cleared.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterStateLock()
    {
        if (HasStateValue() == false)
        {
            SetStateValue(new Object());
            stateLockDepth = 0;
        }
        stateLockDepth = stateLockDepth + 1;
        return;
    }

    /// <summary>
    /// Decrements without a lower bound; an exit without a matching enter drives the count below 0,
    /// and the object is then not cleared at 0.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitStateLock()
    {
        stateLockDepth = stateLockDepth - 1;
        if (stateLockDepth == 0)
        {
            ClearStateValue();
        }
        return;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void MonitorEnterState()
    {
        Monitor.Enter(GetStateObject());
        return;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void MonitorExitState()
    {
        Monitor.Exit(GetStateObject());
        return;
    }

    /// <summary>
    /// Enters the monitor only when the lock object exists, and returns whether it did; the caller
    /// must call TryExitStateLock only after a true result.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterStateLock()
    {
        if (HasStateValue() != false)
        {
            MonitorEnterState();
            return true;
        }
        return false;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitStateLock()
    {
        if (HasStateValue() != false)
        {
            MonitorExitState();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes a nesting reference and reports whether the lock object now exists; the init functions
    /// below use this as their precondition.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureStateLock()
    {
        EnterStateLock();
        return HasStateValue();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseStateLock()
    {
        ExitStateLock();
        return;
    }

    /// <summary>
    /// Appends func to an exit list whose begin and end are stored encoded and whose capacity is in
    /// 4-byte entries. It returns 0 on success and -1 for a null func, when no lock object exists,
    /// or when even the fallback growth runs out of memory.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void>* listBegin;
        delegate*<void>* listEnd;
        delegate*<void> registered;
        int usedBytes;
        uint currentBytes;
        uint growBytes;
        uint currentSize;
        uint growCount;
        IntPtr newList;

        registered = null;
        if (func == null)
        {
            return -1;
        }
        if (TryEnterStateLock())
        {
            try
            {
                try
                {
                    listBegin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    listEnd = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    usedBytes = (int)((nint)listEnd - (nint)listBegin);
                    // Grows when the used entries reach the capacity. Example: capacity 32 and 32
                    // used give 31 < 32, so the list grows; with 31 used, 31 < 31 is false and the
                    // append still fits.
                    if (*__pexit_list_size - 1 < (uint)(usedBytes >> 2))
                    {
                        try
                        {
                            // Doubles while small and then adds a fixed step. 32 entries (128
                            // bytes) grow to 64 (256 bytes). From 512 entries (2048 bytes) on,
                            // each growth adds 2048 bytes and 512 entries.
                            currentBytes = *__pexit_list_size * 4;
                            if (currentBytes < 2048)
                            {
                                growBytes = currentBytes;
                            }
                            else
                            {
                                growBytes = 2048;
                            }
                            // The end pointer is rebuilt from the used byte count, because
                            // reallocation may move the block.
                            newList = Marshal.ReAllocHGlobal(new IntPtr(listBegin), new IntPtr((int)(currentBytes + growBytes)));
                            listEnd = (delegate*<void>*)((nint)newList.ToPointer() + usedBytes);
                            listBegin = (delegate*<void>*)newList.ToPointer();
                            currentSize = *__pexit_list_size;
                            if (512 < currentSize)
                            {
                                growCount = 512;
                            }
                            else
                            {
                                growCount = currentSize;
                            }
                            *__pexit_list_size = currentSize + growCount;
                        }
                        catch (OutOfMemoryException)
                        {
                            // Fallback when the larger request fails: adds only 16 bytes, that is
                            // 4 entries, and moves the end pointer by the block's shift.
                            newList = Marshal.ReAllocHGlobal(new IntPtr(listBegin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                            listEnd = (delegate*<void>*)((nint)newList.ToPointer() - (nint)listBegin + (nint)listEnd);
                            listBegin = (delegate*<void>*)newList.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }
                    *listEnd = func;
                    // Both pointers are encoded again only after the append, so an out-of-memory
                    // exception before this point leaves the stored list unchanged.
                    listEnd = listEnd + 1;
                    registered = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(listBegin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(listEnd);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                TryExitStateLock();
            }
            // registered is set only after a successful append, so a swallowed out-of-memory
            // exception falls through to -1.
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Starts the process exit list with 128 bytes, room for 32 entries, and sets begin equal to
    /// end because it is empty. Returns 1 only when the lock object exists; otherwise it allocates
    /// nothing and returns 0.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        IntPtr list;
        int result;

        result = 0;
        if (EnsureStateLock())
        {
            list = Marshal.AllocHGlobal(128);
            exitListBegin = (delegate*<void>*)EncodePointer(list.ToPointer());
            exitListEnd = exitListBegin;
            exitListSize = 32;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same start-up as _initatexit_m for the per-domain list, but it returns 1 even when the lock
    /// object is missing and nothing was allocated.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        IntPtr list;

        if (EnsureStateLock())
        {
            list = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(list.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static System.ModuleHandle GetModuleHandleInfo()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value as a metadata token, resolves it to a method in this module, and returns
    /// that method's native entry point.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        IntPtr pointer;
        System.RuntimeMethodHandle methodHandle;
        System.ModuleHandle moduleHandle;
        moduleHandle = GetModuleHandleInfo();
        methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        pointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }

    /// <summary>
    /// Stores whether the module is a DLL at offset 0 and the instance handle at offset 4. Only a
    /// DLL receives the InternalDllMain call with reason 1; PostDllMainEnd later uses the saved
    /// handle.
    /// </summary>
    internal static unsafe PostDllMain* PostDllMainStart(PostDllMain* postDllMain)
    {
        HINSTANCE__* instance;

        *(int*)postDllMain = 0;
        *(int*)postDllMain = AfxIsModuleDll();
        instance = AfxGetInstanceHandleHelper();
        *(int*)((nint)postDllMain + 4) = (int)instance;
        if (*(int*)postDllMain != 0)
        {
            InternalDllMain(instance, 1, null);
        }
        return postDllMain;
    }

    /// <summary>
    /// Makes the matching InternalDllMain call with reason 0, using the instance handle saved at
    /// start, and only when the start call found a DLL.
    /// </summary>
    internal static unsafe void PostDllMainEnd(PostDllMain* postDllMain)
    {
        if (*(int*)postDllMain != 0)
        {
            InternalDllMain((HINSTANCE__*)(*(int*)((nint)postDllMain + 4)), 0, null);
        }
        return;
    }

    /// <summary>
    /// Calls RawDllMain with reason 1 and a null instance. Nothing here makes a matching reason 0
    /// call for this start.
    /// </summary>
    internal static unsafe PostRawDllMain* PostRawDllMainStart(PostRawDllMain* postRawDllMain)
    {
        RawDllMain(null, 1, null);
        return postRawDllMain;
    }

    /// <summary>
    /// Pairs the reason 1 call with RawExitCallback on the exit list, which makes the reason 0 call
    /// when exit callbacks run.
    /// </summary>
    internal static unsafe void RegisterRawExitCallback()
    {
        RawDllMain(null, 1, null);
        _atexit_m(&RawExitCallback);
        return;
    }

    internal static unsafe void RawExitCallback()
    {
        RawDllMain(null, 0, null);
        return;
    }
}
