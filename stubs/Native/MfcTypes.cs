// Stand-in for the native MFC, ATL and Win32 types that Module1 names by pointer.
// They live in MFC 11, ATL and Windows, which do not run here; as a decompiler shows a
// native C++ class, each is an empty struct, so the managed code compiles up to the native calls.

namespace Native
{
    /// <summary>
    /// Empty here, unlike MFC's CWnd, so only pointers to it mean anything.
    /// </summary>
    public struct CWnd { }
    public struct CDialog { }
    public struct CDialogEx { }
    public struct CDialogImpl { }
    public struct CTreeCtrl { }
    public struct CListCtrl { }
    public struct CImageList { }
    public struct CStringList { }
    public struct CStringArray { }
    public struct CDataExchange { }
    public struct CGdiObject { }
    public struct CBitmap { }
    public struct CObject { }
    public struct CCmdTarget { }
    public struct CWinApp { }
    public struct CRuntimeClass { }
    public struct AFX_MSGMAP { }
    public struct AFX_MODULE_STATE { }
    public struct AFX_MAINTAIN_STATE2 { }
    public struct HWND__ { }
    public struct HINSTANCE__ { }
    public struct HBITMAP__ { }
    public struct _IMAGELIST { }
    public struct _TREEITEM { }
    public struct tagNMHDR { }
    public struct __POSITION { }
    public struct _GUID { }
    public struct _EXCEPTION_POINTERS { }
}

namespace ATL
{
    public struct NativeBlock { }
    public struct AtlStringBuffer { }
    public struct IAtlStringMgr { }
    public struct CAtlComModule { }
}
