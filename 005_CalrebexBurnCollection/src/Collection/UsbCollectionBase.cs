/*
 * Drives one USB-port burn tool for a product type set by a derived class. Create resolves the
 * tool through BurnFactory, hands it the port name and attaches the subscribed events; Burn then
 * runs it with the stored port, baud rate and firmware list. Both calls return a CommonResultModel
 * instead of throwing. Create must succeed before Burn, StartCheckPort or StopCheckPort do
 * anything; without a tool they report NoBurnMethod or false. The isBurning flag rejects Create
 * and Burn calls made while a burn is running.
 */
using System;
using System.Collections.Generic;
using Calrebex.BurnCollection.Burn;
using Calrebex.BurnCollection.Burn.UsbPort;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Collection
{
    /// <summary>
    /// USB端口烧录集合基类
    /// </summary>
    public class UsbCollectionBase : CollectionBase
    {
        #region =============类成员=============
        /// <summary>
        /// 产品类型
        /// </summary>
        protected ChipProductType prdType = ChipProductType.None;
        
        /// <summary>
        /// 端口名称
        /// </summary>
        protected string portName;

        /// <summary>
        /// 波特率
        /// </summary>
        protected int baudRate;

        /// <summary>
        /// 烧录状态
        /// </summary>
        private bool isBurning = false;

        /// <summary>
        /// 烧录工具类
        /// </summary>
        private Burn.UsbPort.IBurnBase burnTool = null;
        #endregion

        #region =============类事件============
        /// <summary>
        /// 端口信息事件
        /// </summary>
        public event PortEventHandler BurnPortEvent;        
        #endregion

        #region ==============类属性============

        /// <summary>
        /// 串口名称
        /// </summary>
        public string PortName
        {
            get { return portName; }
        }
        #endregion

        #region =============类方法============

        /// <summary>
        /// 创建烧录工具类
        /// </summary>
        /// <returns></returns>
        public CommonResultModel Create()
        {
            if (isBurning)
            {
                return FunctionHelper.ReturnResult(CommonCode.AtBurning, false, "");
            }

            // The tool is created once and reused; later Create calls return success without
            // rebinding events, so handlers subscribed after the first Create are not attached.
            if (burnTool != null)
            {
                return FunctionHelper.ReturnResult(CommonCode.CreateBurnMethodSuccess, true, "");
            }

            try
            {
                burnTool = BurnFactory.GetUsbPortBurnInstance(prdType);
                // Null covers both an unlisted product type, including the default
                // ChipProductType.None, and any failure inside the factory.
                if (burnTool == null)
                {
                    return FunctionHelper.ReturnResult(CommonCode.NoFindBurnMethod, false, "");
                }

                burnTool.PortName = portName;

                BindingEvents(burnTool);

                return FunctionHelper.ReturnResult(CommonCode.CreateBurnMethodSuccess, true, "");
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.CreateBurnMethodFailed, false, string.Format("平台[{0}]创建烧录工具类异常，原因：{1}", prdType, ex));
            }
        }

        /// <summary>
        /// 烧录
        /// </summary>
        public CommonResultModel Burn(IList<FirmwareInfoModel> firmwareList)
        {
            if (isBurning)
            {
                return FunctionHelper.ReturnResult(CommonCode.AtBurning, false, "");
            }

            if (burnTool == null)
            {
                return FunctionHelper.ReturnResult(CommonCode.NoBurnMethod, false, "");
            }
            
            // Set before the call and cleared in finally, so the flag resets whether BurnFirmware
            // returns normally or throws and the exception is turned into a BurningAbnormal
            // result.
            isBurning = true;
            try
            {
                return burnTool.BurnFirmware(portName, baudRate, firmwareList);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, string.Format("平台[{0}]烧录执行异常，原因：{1}", prdType, ex));
            }
            finally
            {
                isBurning = false;
            }
        }


        /// <summary>
        /// 开始端口检测
        /// </summary>
        /// <returns></returns>
        public bool StartCheckPort()
        {
            // Without a prior successful Create there is no tool, and false is returned rather
            // than a NullReferenceException.
            if (burnTool == null)
            {
                return false;
            }

            return burnTool.StartPortCheck();
        }

        /// <summary>
        /// 停止端口检测
        /// </summary>
        /// <returns></returns>
        public bool StopCheckPort()
        {
            if (burnTool == null)
            {
                return false;
            }

            return burnTool.StopPortCheck();
        }

        /// <summary>
        /// 绑定事件
        /// </summary>
        /// <param name="burn"></param>
        protected void BindingEvents(Burn.UsbPort.IBurnBase burn)
        {
            // The base call forwards the progress, message and log events; the port event is then
            // attached to the tool's PortInfoEvent with the same remove-then-add step to avoid
            // double registration.
            base.BindingEvents(burn);

            if (BurnPortEvent != null)
            {
                burn.PortInfoEvent -= BurnPortEvent;
                burn.PortInfoEvent += BurnPortEvent;
            }
        }
        #endregion
    }
}
