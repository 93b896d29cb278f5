/*
 * Translates an integer result code into a CommonCode or SerialPortCode value: 1 maps to success,
 * each listed value from -1 through -20 maps to a specific failure, and anything else falls back
 * to a generic failure.
 */
using Calrebex.BurnCollection.Conf;

namespace Calrebex.BurnCollection.Burn
{
    /// <summary>
    /// 错误代码转码类
    /// </summary> 
    public class EscapeErrorCode
    {
        /// <summary>
        /// 获取BK错误码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static int GetBKCode(int code)
        {
            // Default for every code not listed below, including 0, 2 and any value below -20; for
            // example GetBKCode(0) returns CommonCode.BurningFailed.
            int result = CommonCode.BurningFailed;
            switch (code)
            {
                // Only 1 maps to success; other positive values fall through to the default
                // failure.
                case 1:
                    result = CommonCode.BurnedSuccessfully;
                    break;
                case -1:
                    result = CommonCode.ReadFlashError;                    
                    break;
                case -2:
                    result = CommonCode.UnProtectError;                    
                    break;
                case -3:
                    result = CommonCode.EraseFlashError;                    
                    break;
                case -4:
                    result = CommonCode.WriteFlashError;
                    break;
                case -5:
                    result = CommonCode.WriteCfgError;
                    break;
                case -6:
                    result = CommonCode.WriteSec0Error;
                    break;
                case -7:
                    result = CommonCode.VerifyError;
                    break;
                case -8:
                    result = CommonCode.ProtectError;
                    break;
                case -9:
                    result = CommonCode.CapBusError;
                    break;
                case -10:
                    // From -10 to -13 the mapping switches to SerialPortCode values; -13 yields
                    // SerialPortCode.OpenPortFailed, which is 100002.
                    result = SerialPortCode.SetBaudRateFailed;
                    break;
                case -11:
		            result = SerialPortCode.ReadBootVerError;
                    break;
                case -12:
		            result = SerialPortCode.BootVerMismatch;
                    break;
                case -13:
		            result = SerialPortCode.OpenPortFailed;
                    break;
                case -14:
		            // -14 to -16 map back to CommonCode values for file and parameter problems.
		            result = CommonCode.FileNotExit;
                    break;
                case -15:
		            result = CommonCode.FileTooLarge;
                    break;
                case -16:
		            result = CommonCode.ParamInvalid;
                    break;
                case -17:
		            result = SerialPortCode.WriteEFuseError;
                    break;
                case -18:
		            result = SerialPortCode.ReadFlashIdFailed;
                    break;
                // -18, -19 and -20 all collapse to SerialPortCode.ReadFlashIdFailed, so the result
                // cannot tell them apart.
                case -19:
		            result = SerialPortCode.ReadFlashIdFailed;
                    break;
                case -20:
		            result = SerialPortCode.ReadFlashIdFailed;
                    break;
            }

            return result;
        }
    }
}
