/*
 * Contract for native library loading; Wrapper picks a Linux or Windows implementation.
 */
using System;

namespace AgentWrapper
{
    public interface IDllLoadUtils
    {
        IntPtr LoadLibrary(String fileName);
        void FreeLibrary(IntPtr handle);
        IntPtr GetProcAddress(IntPtr dllHandle, String name);
    }
}
