/*
 * Sends the Bluetooth module's requests through the inherited SendData. Each method fixes one
 * command number and passes its own default retry counts and interval on to SendData. The
 * constructor sets the inherited Header to 66 AA. Every general config area operation goes out as
 * command 28, and the request's type property tells the module which operation it is. A
 * partitioned write goes as a start, then the data pieces, then a finish with a CRC32. The methods
 * are virtual, so a subclass can change one command and keep the rest.
 */
using Calrebex.IndependentAuthorize.ComServer.Base;
using Calrebex.IndependentAuthorize.ComServer.Model.Common;
using Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth;

namespace Calrebex.IndependentAuthorize.ComServer.Bluetooth
{
    //蓝牙协议模式：帧头 66 AA，指令与WiFi协议相同（0 测试模式，7/8 产测配置信息，10 复位，28 通用配置区），29 写HID
    public class CalrebexBluetoothComServer : ComServerBase
    {
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 200;//分区写数据包体的最大大小

        public CalrebexBluetoothComServer()
        {
            Header = new byte[] { 0x66, 0xaa };
        }

        //Test
        public virtual bool SwitchTestMode(out EnterTestModeRsp enterTestModeRsp, int sendRetryTimes = 200, int receiveRetryTimes = 5, int receiveRetryInterval = 10)
        {
            // Success needs SendData to return true and the reply to parse into a non-null object.
            // No request body is sent (null). The default of 200 send tries is far above that of
            // any other method here.
            return SendData<BaseReq, EnterTestModeRsp>(0, null, out enterTestModeRsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval) && enterTestModeRsp != null;
        }

        //复位，回复1个字节，00为成功
        public virtual bool ResetModel(out byte[] rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 1000)
        {
            // The reset reply is read as raw bytes, and only a first byte of 0x00 counts as
            // success. For example, {0x00} passes, while {0x01}, an empty array or null fails.
            return SendData<BaseReq, byte[]>(10, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval) && rsp != null && rsp.Length > 0 && rsp[0] == 0x00;
        }

        //产测配置信息
        public virtual bool SetConfigInfo(dynamic req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 100)
        {
            // Because req is dynamic, this SendData call is bound at run time, using the type of
            // the object passed as the request type. The result is only what SendData returns;
            // checking rsp.Ret is left to the caller.
            return SendData(7, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }
        public virtual bool GetConfigInfo(out ConfigInfoReqAndRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, ConfigInfoReqAndRsp>(8, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        //写HID
        public virtual bool WriteHid(WriteHidReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 100)
        {
            return SendData(29, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        #region 通用配置区

        public virtual bool GeneralConfigWriteOnce(GeneralConfigWriteOnceReq req, out GeneralConfigWriteOnceRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// By default the finish step waits through 10 receive tries rather than the 5 the other
        /// config operations use.
        /// </summary>
        public virtual bool GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq req, out BaseRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool GeneralConfigReadOnce(GeneralConfigReadOnceReq req, out GeneralConfigReadOnceRsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        public virtual bool GeneralConfigReadCRC32(GeneralConfigReadCRC32Req req, out GeneralConfigReadCRC32Rsp rsp, int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            return SendData(28, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        #endregion
    }
}
