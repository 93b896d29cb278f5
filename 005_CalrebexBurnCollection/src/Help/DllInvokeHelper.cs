using System;
using System.Runtime.InteropServices;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// Loads a native library by path and binds its exports to delegates. The library is freed only
    /// when the finalizer runs.
    /// </summary>
    public class DllInvokeHelper
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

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
             return Marshal.GetDelegateForFunctionPointer(GetProcAddress(hLib, apiName), t);
        }
    }
}
