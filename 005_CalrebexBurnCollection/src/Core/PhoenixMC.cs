/*
 * Drives the phoenixMC native library to flash a firmware file over a serial port. The constructor
 * stores the file path, port number and baud rate; ParseFile opens a parser handle and a
 * connection handle; GetFileInfo reads the bin headers and sets the image length and the OTA
 * address and size; UpdateFirm uses all of these to write the image, then a 4K OTA block, then the
 * ETF data that follows the image in the file; Dispose releases whichever handles were opened. The
 * calls must go in that order, since each one reads fields set by the one before. Results are
 * integer codes, with CommonCode.BurnedSuccessfully (0) meaning success.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Core
{
    /// <summary>
    /// phoenixMC 动态库调用封装
    /// </summary>
    public class PhoenixMc : IDisposable
    {
        /// <summary>
        /// phoenixMC windows dll路径
        /// </summary>
        private const string dllPath = @"ExternalTools\PhoenixMC\phoenixMC.dll";

        /// <summary>
        /// 传输数据包大小，目前设置64k大小
        /// </summary>
        private const int BufSize = 0x10000;

        /// <summary>
        /// filePath, com and baudRate are fixed by the constructor; headers, imageLength, otaAddr
        /// and otaSize are filled by GetFileInfo and read by UpdateFirm.
        /// </summary>
        private readonly string filePath;
        private readonly int com;
        private readonly int baudRate;
        private ImageBinHeader[] headers;
        private int imageLength;
        private int otaAddr;
        private int otaSize;

        [DllImport(dllPath, EntryPoint = "PMC_GetVersion")]
        private static extern IntPtr PMC_GetVersion();

        [DllImport(dllPath, EntryPoint = "PMC_GetMsg")]
        private static extern IntPtr PMC_GetMsg();

        [DllImport(dllPath, EntryPoint = "PMC_GetMsgByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PMC_GetMsgByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_InitHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_InitHandle(uint com, uint baudrate);

        [DllImport(dllPath, EntryPoint = "PMC_DeinitByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PMC_DeinitByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_EraseFlashByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_EraseFlashByHandle(int handle, uint addr, uint length);

        [DllImport(dllPath, EntryPoint = "PMC_EraseFlashBy4KByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_EraseFlashBy4KByHandle(int handle, uint addr, uint length);

        [DllImport(dllPath, EntryPoint = "PMC_ReadFlashByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_ReadFlashByHandle(int handle, uint addr, byte[] data, uint length);

        [DllImport(dllPath, EntryPoint = "PMC_WriteFlashByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_WriteFlashByHandle(int handle, uint addr, byte[] data, uint length);

        /// <summary>
        /// Imports without an explicit CallingConvention use the DllImport default, Winapi.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "PMC_FwParserInitHandle")]
        private static extern int PMC_FwParserInitHandle();

        [DllImport(dllPath, EntryPoint = "PMC_FwParserDeinitByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PMC_FwParserDeinitByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserSetFilePathByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_FwParserSetFilePathByHandle(int handle, string filePath);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserGetFilePathByHandle")]
        private static extern string PMC_FwParserGetFilePathByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserFileParseByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_FwParserFileParseByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserGetBinCntByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_FwParserGetBinCntByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserGetFileInfoByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PMC_FwParserGetFileInfoByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserGetOtaAddrByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_FwParserGetOtaAddrByHandle(int handle);

        [DllImport(dllPath, EntryPoint = "PMC_FwParserGetOtaSizeByHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_FwParserGetOtaSizeByHandle(int handle);

        /// <summary>
        /// Fills data with len bytes of OTA information for an OTA area of ota_size bytes; the
        /// caller treats any nonzero return as failure.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "PMC_GerateOTABuf", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PMC_GerateOTABuf(byte[] data, uint len, uint ota_size);

        /// <summary>
        /// The native library returns a pointer to an ANSI string, which is copied here into a
        /// managed string.
        /// </summary>
        private string getErrorMessage(int handle)
        {
            return Marshal.PtrToStringAnsi(PMC_GetMsgByHandle(handle));
        }

        /// <summary>
        /// A single 64K buffer is reused for every packet read from the file or from flash, so
        /// packets are handled strictly one at a time.
        /// </summary>
        private byte[] packageBuff = new byte[BufSize];

        /// <summary>
        /// -1 marks a handle that was never opened, and Dispose relies on this to skip it.
        /// </summary>
        private int parseHandle = -1;
        private int handle = -1;


        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="com">串口</param>
        /// <param name="baudRate">波特率</param>
        public PhoenixMc(string filePath, string com, int baudRate)
        {
            this.filePath = filePath;
            // A value such as "com3" becomes 3; if anything other than digits remains after
            // removing "COM", Convert.ToInt32 throws a FormatException.
            this.com = Convert.ToInt32(com.ToUpper().Replace("COM", ""));
            this.baudRate = baudRate;
        }

        /// <summary>
        /// 解析文件
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public int ParseFile(out string errMsg)
        {
            errMsg = "";

            parseHandle = PMC_FwParserInitHandle();
            if (parseHandle == -1)
            {
                return CommonCode.InitializationFailed;
            }
            // An early return leaves parseHandle open, and Dispose is what releases it.
            if (PMC_FwParserSetFilePathByHandle(parseHandle, filePath) != 0)
            {
                return CommonCode.FileParseFailed;
            }
            if (PMC_FwParserFileParseByHandle(parseHandle) != 0)
            {
                return SerialPortCode.ImgFileParseFailed;
            }

            //初始化连接，为之后串口的读写做准备
            handle = PMC_InitHandle((uint)com, (uint)baudRate);
            if (handle == -1)
            {
                errMsg = getErrorMessage(handle);
                PMC_DeinitByHandle(handle);
                return CommonCode.InitializationFailed;
            }
            // Success here means both the parser handle and the connection handle are open.
            return CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// Must run after a successful ParseFile. The native info call returns an array of
        /// pointers, each pointing to an ImageBinHeader, so each pointer-sized slot is read before
        /// its header is marshalled. At least two headers are needed, because the length is
        /// computed from the last two.
        /// </summary>
        public int GetFileInfo()
        {
            //获取固件包含的bin个数及信息
            int n = PMC_FwParserGetBinCntByHandle(parseHandle);
            headers = new ImageBinHeader[n];
            IntPtr ptr = PMC_FwParserGetFileInfoByHandle(parseHandle);
            for (int i = 0; i < n; i++)
            {
                IntPtr p = (IntPtr)Marshal.PtrToStructure(ptr + Marshal.SizeOf(typeof(IntPtr)) * i, typeof(IntPtr));
                headers[i] = (ImageBinHeader)Marshal.PtrToStructure(p, typeof(ImageBinHeader));
            }

            // Ends the image after the last bin: e.g. if the next_section_addr of the
            // second-to-last header is 0x30000 and the last dsize is 0x1200, the length is 0x31200
            // plus one header size.
            imageLength = (int)headers[n - 2].next_section_addr + (int)headers[n - 1].dsize + Marshal.SizeOf(typeof(ImageBinHeader));
            otaAddr = PMC_FwParserGetOtaAddrByHandle(parseHandle);
            // The library signals an invalid OTA address or size by returning int.MaxValue.
            if (otaAddr == int.MaxValue)
            {
                return SerialPortCode.OtaAddressError;
            }
            otaSize = PMC_FwParserGetOtaSizeByHandle(parseHandle);
            if (otaSize == int.MaxValue)
            {
                return SerialPortCode.OtaSizeError;
            }

            return CommonCode.BurnedSuccessfully;
        }


        /// <summary>
        /// Stage one writes imageLength bytes of the file from flash address 0; stage two writes
        /// the OTA block at otaAddr; stage three writes the ETF data starting at otaAddr + otaSize.
        /// Progress runs from 0 to 50 in stage one and from 50 to 100 in stage three.
        /// </summary>
        public int UpdateFirm(Action<int> progress, out string errMsg)
        {
            errMsg = "";
            // For imageLength 0x25000 this gives count1 = 2 full packets and mod = 0x5000.
            int count1 = imageLength / BufSize;
            int mod = imageLength % BufSize;
            using (FileStream fs = File.OpenRead(filePath))
            {
                uint addr = 0;
                //第一步 按包擦除、写入镜像数据
                for (int i = 0; i < count1; i++)
                {
                    // With count1 = 2 this reports 25 and then 50; if count1 is 0 the loop body
                    // never runs, so there is no division by zero.
                    progress.Invoke((i + 1) * 50 / count1); //进度从0%到50%
                    if (PMC_EraseFlashByHandle(handle, addr, BufSize) != 0)
                    {
                        errMsg = $"升级中擦除第{i + 1}包数据失败";
                        return CommonCode.EraseFailed;
                    }
                    // The file and the flash advance together, so packet i comes from file offset
                    // i*64K and goes to the same flash address.
                    fs.Read(packageBuff, 0, BufSize);
                    if (PMC_WriteFlashByHandle(handle, addr, packageBuff, BufSize) != 0)
                    {
                        errMsg = $"升级中写入第{i + 1}包数据失败";
                        return CommonCode.WriteFailed;
                    }
                    addr += BufSize;
                }
                // The leftover bytes are erased and written at exactly their own length, at the
                // address where the full packets ended.
                if (mod > 0)
                {
                    progress.Invoke(50); //进度50%
                    if (PMC_EraseFlashByHandle(handle, addr, (uint)mod) != 0)
                    {
                        errMsg = $"升级中擦除第{count1}包数据失败";
                        return CommonCode.EraseFailed;
                    }
                    fs.Read(packageBuff, 0, mod);
                    if (PMC_WriteFlashByHandle(handle, addr, packageBuff, (uint)mod) != 0)
                    {
                        errMsg = $"升级中写入第{count1}包数据失败";
                        return CommonCode.WriteFailed;
                    }
                }

                // The OTA record is a single 4K block, erased with the 4K erase call before it is
                // written at otaAddr.
                int len = 0x1000;
                var otaData = new byte[len];
                if (PMC_GerateOTABuf(otaData, (uint)len, (uint)otaSize) != 0)
                {
                    return SerialPortCode.SpecifyOtaFailed;
                }
                if (PMC_EraseFlashBy4KByHandle(handle, (uint)otaAddr, (uint)len) != 0)
                {
                    return SerialPortCode.EraseOtaFailed;
                }
                if (PMC_WriteFlashByHandle(handle, (uint)otaAddr, otaData, (uint)len) != 0)
                {
                    return SerialPortCode.WriteOtaFailed;
                }

                // addr is the flash address where ETF data begins, and etfAddr is its offset in
                // the file. After this step imageLength holds the whole file size, so it no longer
                // matches the value set by GetFileInfo.
                addr = (uint)(otaAddr + otaSize);
                var etfAddr = headers[0].next_section_addr + (uint)imageLength;
                imageLength = (int)(new FileInfo(filePath).Length);

                // addr may fall inside a 64K block. The bytes of that block that come before addr
                // are read back from flash so they survive the 64K erase. For addr 0x12345,
                // flashAddr is 0x10000, startIndex is 0x2345 and readLen is 0xDCBB.
                uint flashAddr = addr & 0xffff0000;
                uint startIndex = addr & 0x0000ffff;
                uint readLen = 0x10000 - startIndex;
                //第二步 擦除、升级addr地址所在64k块的数据
                if (PMC_ReadFlashByHandle(handle, flashAddr, packageBuff, startIndex) != 0)
                {
                    errMsg = "读取flash失败：" + this.getErrorMessage(handle);
                    return CommonCode.ReadFlashFailed;
                }
                //从文件中读取ETF数据补满该64k块
                fs.Seek(etfAddr, SeekOrigin.Begin);
                // The rest of the buffer, from startIndex onward, is filled with ETF bytes from
                // the file, so the block written back is the original flash bytes followed by ETF
                // data.
                fs.Read(packageBuff, (int)startIndex, (int)readLen);
                //先擦除数据，大小为64k
                if (PMC_EraseFlashByHandle(handle, flashAddr, BufSize) != 0)
                {
                    return SerialPortCode.EraseEtfFailed;
                }
                //后写入数据，大小为64k
                if (PMC_WriteFlashByHandle(handle, flashAddr, packageBuff, BufSize) != 0)
                {
                    return SerialPortCode.WriteEtfFailed;
                }

                // addr is now at the next 64K boundary, and the file position is readLen bytes
                // past etfAddr.
                addr += readLen;

                // Counts the file bytes still left after the ETF part already written. For a file
                // of 0x80000 bytes, etfAddr 0x40000 and readLen 0xDCBB, len1 is 0x32345, giving
                // count2 = 3 and mod1 = 0x2345.
                int len1 = imageLength - (int)etfAddr - (int)readLen;
                int count2 = len1 / BufSize;
                int mod1 = len1 % BufSize;
                //第三步 继续循环擦除、升级固件数据
                for (int i = 0; i < count2; i++)
                {
                    // With count2 = 3 this reports 66, 83 and 100.
                    progress.Invoke((i + 1) * 50 / count2 + 50); //从50%到100%
                    //先擦除数据，大小为BufSize
                    if (PMC_EraseFlashByHandle(handle, addr, BufSize) != 0)
                    {
                        errMsg = $"ETF升级第{i + 1}包数据擦除失败";
                        return SerialPortCode.EraseEtfFailed;
                    }

                    //后从读取的文件写入到FLASH 指定位置，大小为BufSize
                    fs.Read(packageBuff, 0, BufSize);
                    if (PMC_WriteFlashByHandle(handle, addr, packageBuff, BufSize) != 0)
                    {
                        errMsg = $"ETF升级第{i + 1}包数据写入失败";
                        return SerialPortCode.WriteEtfFailed;
                    }
                    addr += BufSize;
                }
                if (mod1 > 0)
                {
                    progress.Invoke(100); //进度100%
                    if (PMC_EraseFlashByHandle(handle, addr, (uint)mod1) != 0)
                    {
                        errMsg = $"ETF数据第{count2}包数据擦除失败";
                        return SerialPortCode.EraseEtfFailed;
                    }
                    fs.Read(packageBuff, 0, mod1);
                    if (PMC_WriteFlashByHandle(handle, addr, packageBuff, (uint)mod1) != 0)
                    {
                        errMsg = $"ETF数据第{count2}包数据写入失败";
                        return SerialPortCode.WriteEtfFailed;
                    }
                }

            }
            return CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// Releases the parser handle and then the connection handle, each only if it was opened.
        /// Exceptions from the native calls are swallowed, so Dispose can be called after any
        /// failed step.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (parseHandle != -1)
                {
                    PMC_FwParserDeinitByHandle(parseHandle);
                }
                if (handle != -1)
                {
                    PMC_DeinitByHandle(handle);
                }
            }
            catch (Exception)
            { }
        }
    }
}
