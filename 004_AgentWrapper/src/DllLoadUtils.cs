/*
 * Two platform implementations of IDllLoadUtils load a native library, look up exported functions
 * and unload it, one through libdl's dlopen, dlsym and dlclose and the other through kernel32's
 * LoadLibrary, GetProcAddress and FreeLibrary. Their error handling differs: the Linux loader
 * returns a zero handle when loading fails but throws on symbol lookup errors, while the Windows
 * loader throws when loading fails and returns a zero address for a missing symbol.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace AgentWrapper
{
    class DllLoadUtilsLinux : IDllLoadUtils
    {
        /// <summary>
        /// dlopen flag that resolves all undefined symbols at load time, so a missing dependency
        /// fails the load rather than a later call.
        /// </summary>
        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(String fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, String symbol);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();

        public IntPtr LoadLibrary(string fileName)
        {
            return dlopen(fileName, RTLD_NOW);
        }

        public void FreeLibrary(IntPtr handle)
        {
            dlclose(handle);
        }

        public IntPtr GetProcAddress(IntPtr dllHandle, string name)
        {
            // clear previous errors if any
            IntPtr err = dlerror();
            IntPtr res = dlsym(dllHandle, name);
            err = dlerror();
            if (err != IntPtr.Zero)
            {
                throw new Exception(string.Format("dlsym raised error \"{0}\" when trying to load the function \n{1}\n", Marshal.PtrToStringAnsi(err), name));
            }
            return res;
        }
    }

    class DllLoadUtilsWindows: IDllLoadUtils
    {
        /// <summary>
        /// Extra hints appended to load errors, keyed by Win32 error code; code 193 gets the
        /// incompatible-format hint.
        /// </summary>
        private static readonly Dictionary<int, string> additionnalInfo = new Dictionary<int, string>()
        {
            {193, "Maybe you are trying to load an incompatible format (for example loading an x86 dll with x64 host application leads to this error)" }
        };

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after the call.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll")]
        private static extern int FreeLibrary(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr handle, string procedureName);

        void IDllLoadUtils.FreeLibrary(IntPtr handle)
        {
            FreeLibrary(handle);
        }

        IntPtr IDllLoadUtils.GetProcAddress(IntPtr dllHandle, string name)
        {
            return GetProcAddress(dllHandle, name);
        }

        IntPtr IDllLoadUtils.LoadLibrary(string fileName)
        {
            IntPtr res = LoadLibrary(fileName);
            // A zero handle means failure; the code is turned into its system message plus any
            // hint from the table and thrown as a Win32Exception.
            if (res == IntPtr.Zero)
            {
                int lastError = Marshal.GetLastWin32Error();
                string lastErrorMessage = new Win32Exception(lastError).Message;
                string additionnalErrorMessage = additionnalInfo.ContainsKey(lastError) ? additionnalInfo[lastError] : string.Empty;
                throw new Win32Exception(lastError, $"Could not load library {fileName}. Error {lastError}. {lastErrorMessage}. {additionnalErrorMessage}");
            }
            return res;
        }
    }
}
