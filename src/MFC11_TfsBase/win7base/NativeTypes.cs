// The native classes of this DLL that Module1 names by pointer, and its own native members.
// Their code is native C++ (MFC dialogs, the timer and the data block kept for the IA program);
// here they are declared the way Module1 declares its native code.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Native;

namespace Native
{
    /// <summary>
    /// Size 92 fixes the block at 23 ints (23 * 4 = 92), so the tests can index it as int* up to
    /// fields[22], which is bytes 88 to 91.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 92)]
    public struct CIATfsData
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct tagSTATUSPARM { }
    }

    public struct CCheckinDlg { }

    public struct CAddPrjToTFSDlg { }

    public struct CDFTimer { }

    /// <summary>
    /// One int slot. The tests read it as zero after the handle is freed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct TfsServerHandle { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct PendingChangesHandle { }
}

partial class Module1
{
    /// <summary>
    /// Unmanaged marks a native body in this same assembly, with no DllImport.
    /// SuppressUnmanagedCodeSecurity skips the stack walk on each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SelectProjectItem(CAddPrjToTFSDlg* p0, _TREEITEM* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MSGMAP* GetAddProjectThisMessageMap();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MSGMAP* GetCheckinThisMessageMap();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void ExitObjectCallback();
}
