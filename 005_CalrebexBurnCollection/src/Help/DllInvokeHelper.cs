using System;
using System.Runtime.InteropServices;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// Loads a native library by path and binds its exports to delegates. The handle is released
    /// when the finalizer runs; a library from which a delegate was bound stays loaded for the process.
    /// </summary>
    public class DllInvokeHelper
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        [DllImport("kernel32.dll")]
        private static extern bool GetModuleHandleEx(uint flags, IntPtr address, out IntPtr module);

        private const uint GET_MODULE_HANDLE_EX_FLAG_PIN = 0x1;
        private const uint GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS = 0x4;

        private IntPtr hLib;

        public DllInvokeHelper(String dllPath)
        {
            hLib = LoadLibrary(dllPath);
        }

        ~DllInvokeHelper()
        {
            FreeLibrary(hLib);
        }
        /// <summary>
        /// t must be a delegate type whose signature matches the export named apiName.
        /// </summary>
        public Delegate Invoke(String apiName, Type t)
        {
             IntPtr proc = GetProcAddress(hLib, apiName);
             if (proc != IntPtr.Zero)
             {
                 IntPtr pinned;
                 GetModuleHandleEx(GET_MODULE_HANDLE_EX_FLAG_PIN | GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS, proc, out pinned);
             }
             return Marshal.GetDelegateForFunctionPointer(proc, t);
        }
    }
}
