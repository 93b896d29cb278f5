/*
 * Wraps a native MTK download library through P/Invoke. The constructor passes the DA file and the
 * firmware file to the native init and keeps the returned handle, and every later native call
 * works on that handle. Connect uses the COM port name stored at construction. Format and Download
 * hand a progress callback to the native side. Dispose releases the handle.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Calrebex.BurnCollection.Core
{
    public class MtkDownload : IDisposable
    {    
        [DllImport(dllPath, EntryPoint = "init", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr init(string da,string file);

        [DllImport(dllPath, EntryPoint = "connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int connect(IntPtr process, string com);

        [DllImport(dllPath, EntryPoint = "format", CallingConvention = CallingConvention.Cdecl)]
        public static extern int format(IntPtr process, CALLBACK_UPDATE_PROGRESS progress);

        [DllImport(dllPath, EntryPoint = "download", CallingConvention = CallingConvention.Cdecl)]
        public static extern int download(IntPtr process, int addr, CALLBACK_UPDATE_PROGRESS progress);

        [DllImport(dllPath, EntryPoint = "dispose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int dispose(IntPtr process);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CALLBACK_UPDATE_PROGRESS(byte percent);
        private const string dllPath = @"ExternalTools\MtkDownload\Calrebex.MtkDownload.dll";
        private const string daPath = @"ExternalTools\MtkDownload\MTK_AllInOne_DA.bin";
        private readonly IntPtr process;
        private readonly string com;
        private bool isNeedDispose = true;

        public MtkDownload(string fileName, string com,string rootDir)
        {
            this.com = com;
            // The DA path is resolved against rootDir, while the firmware file name is passed as
            // given. The returned handle is the one that every later native call uses.
            this.process = init(System.IO.Path.Combine(rootDir,daPath), fileName);
        }

        /// <summary>
        /// 连接
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public bool Connect()
        {
            // Each wrapper treats a native return of 0 as success and any other value as failure.
            return connect(process, com) == 0;
        }

        /// <summary>
        /// 擦除
        /// </summary>
        public bool Format(CALLBACK_UPDATE_PROGRESS progress)
        {
            // Returns false once Dispose has released the handle.
            if (!isNeedDispose) return false;
            return format(this.process,progress) == 0;
        }

        /// <summary>
        /// 下载
        /// </summary>
        public bool Download(CALLBACK_UPDATE_PROGRESS progress,int beginAddress)
        {
            return download(this.process, beginAddress,progress) == 0;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The flag keeps native dispose to one call, whatever the number of
                // Dispose calls.
                if (isNeedDispose)
                {
                    dispose(this.process);
                    isNeedDispose = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
