// Stand-in for the C++/CLI runtime's part of a mixed-mode DLL (the <CrtImplementationDetails>
// that the Visual C++ compiler links into MFC11_TfsBase): module load and unload state, the
// exit lists and the module state object. In a C# build nothing starts this plumbing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct LanguageSupport { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct ErrorHandle { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct PostDllMain { }

public struct PostRawDllMain { }

internal class Progress
{
    internal enum State
    {
        NotStarted,
        Started,
        Completed
    }
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal class ThisModule { }

internal class ModuleLoadException : Exception
{
    public ModuleLoadException(string message) : base(message) { }

    public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    public Exception NestedException;

    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
    {
        NestedException = nestedException;
    }
}

internal class ModuleUninitializer
{
    internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
    private readonly List<EventHandler> handlers = new List<EventHandler>();

    private ModuleUninitializer()
    {
        AppDomain.CurrentDomain.DomainUnload += Uninitialize;
        AppDomain.CurrentDomain.ProcessExit += Uninitialize;
    }

    internal void AddHandler(EventHandler handler)
    {
        lock (handlers)
        {
            handlers.Add(handler);
        }
    }

    private void Uninitialize(object source, EventArgs arguments)
    {
        EventHandler[] toRun;
        lock (handlers)
        {
            toRun = handlers.ToArray();
            handlers.Clear();
        }
        for (int i = toRun.Length - 1; i >= 0; i--)
        {
            toRun[i](source, arguments);
        }
    }
}

partial class Module1
{
    internal static int domainCount;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static bool perProcessInitialized;
    internal static bool nativeInitialized;
    internal static bool nativeInitializedFromCctor;
    internal static bool domainEntered;
    internal static __enative_startup_state __native_startup_state;
    internal static unsafe delegate*<void>* exitListBegin;
    internal static unsafe delegate*<void>* exitListEnd;
    internal static uint exitListSize;

    internal static unsafe int _atexit_m(delegate*<void> func)
    {
        fixed (uint* size = &exitListSize)
        fixed (delegate*<void>** end = &exitListEnd)
        fixed (delegate*<void>** begin = &exitListBegin)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref exitListBegin, ref exitListEnd);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    private static unsafe void RunExitList(ref delegate*<void>* listBegin, ref delegate*<void>* listEnd)
    {
        delegate*<void>* begin;
        delegate*<void>* end;

        if (listBegin == null)
        {
            return;
        }
        begin = (delegate*<void>*)DecodePointer(listBegin);
        end = (delegate*<void>*)DecodePointer(listEnd);
        listBegin = null;
        listEnd = null;
        while (--end >= begin)
        {
            if (*end != null)
            {
                (*end)();
            }
        }
        Marshal.FreeHGlobal(new IntPtr(begin));
    }

    internal static object GetStateObject()
    {
        ValueType value = GetStateValue();
        return value == null ? null : ((GCHandle)value).Target;
    }

    internal static unsafe void StoreStateValue(object value)
    {
        stateHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe void ClearStateValue()
    {
        if (stateHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(stateHandle)).Free();
            stateHandle = null;
        }
    }

    internal static unsafe void InitializeModule(LanguageSupport* languageSupport)
    {
        OnAppDomainInitFailed(languageSupport);
        _initatexit_app_domain();
        RegisterUnloadEvents(languageSupport);
        unloadEnabled = 1;
    }

    internal static unsafe void InitializeDefaultDomain()
    {
        KeepAliveCookie(null);
    }

    internal static unsafe void UninitializeDefaultDomain()
    {
        RunExitCallbacks(null);
    }

    internal static bool HasPerProcessInit()
    {
        return false;
    }

    internal static bool HasNativeInit()
    {
        return false;
    }
}
