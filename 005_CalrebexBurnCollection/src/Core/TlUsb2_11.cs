using System;
using System.Runtime.InteropServices;
using System.Threading;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;

namespace Calrebex.BurnCollection.Core
{
    /// <summary>
    /// C#   stdcall脚本
    /// </summary>
    public class TlUsb2_11
    {

        /// <summary>
        /// tl_usb2.11 windows dll路径
        /// </summary>
        private const string dllPath = @"ExternalTools\EvkMonitor\tl_usb2.11.dll";

        //
        // Function: tl_get_evk_handle
        //   It is a function to get the handle,  for more information pls check the dementation  in other platform.
        //
        [DllImport(dllPath, EntryPoint = "tl_get_evk_handle", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern uint GetEvkHandle(Int32 id);

        //
        // Function: tl_start
        //   It is a function to start the testing on the board, and download the script to board 
        // tl_start 必须是有一个返回值的， 不然会报错，但是不影响测试 
        //
        [DllImport(dllPath, EntryPoint = "tl_start", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern byte StartTest(uint handle);

        //第一个参数  GetEvkHandle  获取值
        //第二个参数 请求测试结果
        //第三个参数 忙碌标志，0 表示测试完成
        //第四个参数 EVK编号
        [DllImport(dllPath, EntryPoint = "tl_read_buffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetTestResult(uint handle, byte[] ptr, ref byte busy, ref byte evkId);




        // 错误信息
        private string _errorMessage;
 
        //错误信息
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TlUsb2_11()
        {
            _errorMessage = "";
        }


        
        /// <summary>
        /// 启动测试并轮询测试结果
        /// </summary>
        /// <param name="progressHandler"></param>
        /// <param name="errCode"></param>
        /// <param name="id"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public Boolean Test(Action<int> progressHandler,ref int errCode, int id = 0, int timeout = 30)
        {
            var progress = 10;
            // The handle is not validated; StartTest reports the failure instead.
            var handle = GetEvkHandle(id);

            // Any nonzero byte from tl_start counts as a failed start.
            if (StartTest(handle) != 0)
            {
                errCode = EvkCode.SetStartTestFailed;
                return false;
            }
            progressHandler(progress);

            var result = new byte[256];
            byte busy = 0;
            byte evkId = 0;
            // Only the low byte of id is passed as the board number.
            evkId = FunctionHelper.IntToBytes(id)[0];
            //轮询时间
            timeout = 30;

            while (timeout-- > 0)
            {
                Thread.Sleep(1000);
                if (GetTestResult(handle, result, ref busy, ref evkId)== -1)
                {
                    errCode = EvkCode.GetTestInfoFailed;
                    return false;
                }

                // Progress climbs by 3 from 10 and is held below 100 until a final result.
                progress = progress + 3;
                if(progress >= 100)
                {
                    progress = progress - 3;
                }
                progressHandler(progress);

                //状态标示
                if (busy == 0)
                {
                    // Byte 250 of the result buffer is the pass flag; 1 means pass and any other
                    // value is kept as the error text.
                    if (result[250] == 1)
                    {
                        progressHandler(100);
                        return true;
                    }
                    else
                    {
                        _errorMessage = result[250].ToString();
                        errCode = CommonCode.BurningFailed;
                        return false;
                    }
                }

   
            }

            errCode = EvkCode.GetTestInfoTimeOut;
            return false;
        }

        public static uint GetEvk(int id = 0)
        {
            return GetEvkHandle(id);
        }
    }
}
