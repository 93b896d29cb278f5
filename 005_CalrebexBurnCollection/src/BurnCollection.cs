using System;
using System.Collections.Generic;
using Calrebex.BurnCollection.Burn;
using Calrebex.BurnCollection.Burn.SerialPort;
using Calrebex.BurnCollection.Burn.UsbPort;
using Calrebex.BurnCollection.Burn.JLink;
using Calrebex.BurnCollection.Burn.Evk;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection
{
	/// <summary>
	/// 烧录
	/// </summary>
	public class BurnCollection
	{
        #region Event

        /// <summary>
        /// The three events are never raised by this class directly. BindingEvents hands their
        /// subscribers to each programmer, so handlers run on whatever thread the programmer raises
        /// them from.
        /// </summary>
        public event ProgressEventHandler BurnProgressEvent;
        public event MessageEventHandler BurnMessageEvent;
        public event LogEventHandler BurnLogEvent;

        #endregion

        #region Serial Port

        /// <summary>
        /// EigenCOMM烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool EigenCOMMBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Every serial chip wrapper below just fixes the ChipProductType and defers to
            // BurnWithSerialPort. A new serial chip needs its own enum value and a matching
            // factory case.
            return this.BurnWithSerialPort(ChipProductType.EigenCOMM, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 信义烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool XinYiBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.XinYi, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 瑞昱8720烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool RTL8720Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.RTL8720, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 瑞昱8762C烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool RTL8762CBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.RTL8762C, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// BK7231N烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool BK7231NBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.BK7231N, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// BK7231S烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool BK7231SBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.BK7231S, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// BK3432烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool BK3432Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.BK3432, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// BL602烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool BL602Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.BL602, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// BL608烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool BL608Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.BL608, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// Unicore烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool UnicoreBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.Unicore, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 2625烧录
        /// </summary>
        /// <param name="chipType">2625中06D/06DP/06S芯片</param>
        /// <param name="portName">端口号</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool Mtk2625Burn(MtkChipType chipType, string portName, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // The plain MTK2625 product type covers every MtkChipType other than DPA and SC. A new
            // MtkChipType value therefore falls back to it silently unless another branch is added
            // here.
            ChipProductType type = ChipProductType.MTK2625;
            if (chipType == MtkChipType.MTK2625DPA)
            {
                type = ChipProductType.MTK2625DPA;
            }
            else if (chipType == MtkChipType.MTK2625SC)
            {
                type = ChipProductType.MTK2625SC;
            }
            // This chip family takes no baud rate from the caller, so 0 is passed and the
            // programmer has to choose or ignore the rate itself.
            return this.BurnWithSerialPort(type, portName, 0, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// T3烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool Xradiotech8xBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.Xradiotech8x, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// T2烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool Xradiotech806Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.Xradiotech806, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 5981系列烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool RDA5981Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.RDA5981, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// ESP烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool EspBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.ESP, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// NXP烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool NxpBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.NXP, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// TR6260烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TR6260Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.TR6260, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// MT7682M烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool MT7682MBurn(string portName, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // No baud rate is exposed for MT7682M, so 0 is passed in its place.
            return this.BurnWithSerialPort(ChipProductType.MT7682M, portName, 0, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// PHY6222烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool PHY6222Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.PHY6222, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 瑞昱8720CS烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool RTL8720CSBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.RTL8720CS, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// HS6221C烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool HS6221CBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.HS6221C, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// ECR6600烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool ECR6600Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.ECR6600, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// RTL8710BN烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool RTL8710BNBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.RTL8710BN, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// FR8016H烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool FR8016HBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.FR8016H, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// BK7271烧录
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool BK7271Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithSerialPort(ChipProductType.BK7271, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 串口烧录（串口烧录方式）
        /// </summary>
        /// <param name="type">芯片类型</param>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        private bool BurnWithSerialPort(ChipProductType type, string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Any exception from the factory, from binding, or from the programmer itself is
            // turned into a BurningAbnormal result with a false return. Callers therefore always
            // get a bool and a filled retMsg and never see an exception. The chip type comes first
            // in the text so the line can tell which chip failed.
            try
            {
                // The factory picks the serial-port programmer for the chip type. An unsupported
                // type is expected to surface as an exception, and the catch below reports it as a
                // burning failure.
                Burn.SerialPort.IBurnBase burn = BurnFactory.GetSerialPortBurnInstance(type);
                this.BindingEvents(burn);
                // retMsg is set by the programmer on the normal path and by the catch on failure,
                // so the out parameter is assigned either way.
                return burn.BurnFirmware(portName, baudRate, firmwareList, toolRootPath, out retMsg);
            }
            catch (Exception ex)
            {
                // The exception is formatted with its ToString, so retMsg carries the stack trace
                // as well as the message.
                return FunctionHelper.ReturnMessage(CommonCode.BurningAbnormal, out retMsg, false, string.Format("{0}烧录失败，原因：{1}", type.ToString(), ex));
            }
        }

        #endregion

        #region Usb Port

        /// <summary>
        /// 瑞芯微RK3308烧录（不区分芯片突发模式：rockusb,mask rom）
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool RockchipRK3308Burn(string portName, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // RK3308 burns over USB without a baud rate, so 0 is passed. Per the summary, the
            // caller does not need to pick between the rockusb and mask rom modes.
            return this.BurnWithUsbPort(ChipProductType.RockchipRK3308, portName, 0, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 展锐UIS8910DM烧录（不区分芯片突发模式：autosend,handshak）
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool UnisocUis8910DmBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Unlike RK3308, this USB path forwards the caller's baud rate.
            return this.BurnWithUsbPort(ChipProductType.UnisocUIS8910DM, portName, baudRate, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// Usb烧录（Usb烧录方式）
        /// </summary>
        /// <param name="type">芯片类型</param>
        /// <param name="portName">端口号</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        private bool BurnWithUsbPort(ChipProductType type, string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Same contract as the serial path: exceptions become a BurningAbnormal result and a
            // false return, never a throw.
            try
            {
                Burn.UsbPort.IBurnBase burn = BurnFactory.GetUsbPortBurnInstance(type);
                this.BindingEvents(burn);
                return burn.BurnFirmware(portName, baudRate, firmwareList, toolRootPath, out retMsg);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnMessage(CommonCode.BurningAbnormal, out retMsg, false, string.Format("{0}烧录失败，原因：{1}", type.ToString(), ex));
            }
        }

        #endregion

        #region JLink

        /// <summary>
        /// Jlink、Nrf烧录
        /// </summary>
        /// <param name="sn">SN（通过SN区分连接器）</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool JLinkBurn(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // The Default type covers generic JLink and Nrf targets. The sn value picks which
            // connected probe to use when several are attached.
            return this.BurnWithJLink(JLinkProductType.Default, sn, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// EFR32MG21烧录
        /// </summary>
        /// <param name="sn">SN（通过SN区分连接器）</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool JLinkEfr32mg21Burn(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithJLink(JLinkProductType.EFR32MG21, sn, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// EFR32烧录
        /// </summary>
        /// <param name="sn">SN（通过SN区分连接器）</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool JLinkEfr32Burn(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithJLink(JLinkProductType.EFR32, sn, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// NRF52系列烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool JLinkNrf5xBurn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // An empty serial number is passed, so this target does not pick a probe by SN. What
            // an empty SN means is left to the JLink programmer.
            return this.BurnWithJLink(JLinkProductType.NRF5X, "", firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// JLink烧录（JLink烧录方式）
        /// </summary>
        /// <param name="type">芯片类型</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        private bool BurnWithJLink(JLinkProductType type, string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Same contract as the other paths: failures are reported in retMsg with
            // BurningAbnormal rather than thrown.
            try
            {
                Burn.JLink.IBurnBase burn = BurnFactory.GetJLinkBurnInstance(type);
                this.BindingEvents(burn);
                return burn.BurnFirmware(sn, firmwareList, toolRootPath, out retMsg);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnMessage(CommonCode.BurningAbnormal, out retMsg, false, string.Format("{0}烧录失败，原因：{1}", type.ToString(), ex));
            }
        }

        #endregion

        #region Evk

        /// <summary>
        /// 8258烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8258Burn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // EVK chips come in two forms. This one takes a firmware list and a tool path; the
            // overload below burns by programmer port Id alone.
            return this.BurnWithEvk(EvkProductType.TLSR8258, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 8258烧录
        /// </summary>
        /// <param name="Id">端口号</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8258Burn(int Id, out BurnResultModel retMsg)
        {
            // Burns through the programmer at port Id using whatever that programmer already
            // holds, since no firmware list is passed.
            return this.BurnWithEvk(EvkProductType.TLSR8258, Id, out retMsg);
        }
        /// <summary>
        /// 8250烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8250Burn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8250, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 8250烧录
        /// </summary>
        /// <param name="Id">端口号</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8250Burn(int Id, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8250, Id, out retMsg);
        }
        /// <summary>
        /// 8266F512烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8266F512Burn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8266F512, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 8266F512烧录
        /// </summary>
        /// <param name="Id">端口号</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8266F512Burn(int Id, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8266F512, Id, out retMsg);
        }
        /// <summary>
        /// 8267烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8267Burn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8267, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 8267烧录
        /// </summary>
        /// <param name="Id">端口号</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8267Burn(int Id, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8267, Id, out retMsg);
        }
        /// <summary>
        /// 82532F512烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR82532F512Burn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR82532F512, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 82532F512烧录
        /// </summary>
        /// <param name="Id">端口号</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR82532F512Burn(int Id, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR82532F512, Id, out retMsg);
        }
        /// <summary>
        /// 8269烧录
        /// </summary>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8269Burn(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8269, firmwareList, toolRootPath, out retMsg);
        }
        /// <summary>
        /// 8269烧录
        /// </summary>
        /// <param name="Id">端口号</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        public bool TLSR8269Burn(int Id, out BurnResultModel retMsg)
        {
            return this.BurnWithEvk(EvkProductType.TLSR8269, Id, out retMsg);
        }
        /// <summary>
        /// Evk烧录（Evk烧录方式）
        /// </summary>
        /// <param name="type">芯片类型</param>
        /// <param name="firmwareList">固件集合</param>
        /// <param name="toolRootPath">工具根目录</param>
        /// <param name="retMsg">返回信息</param>
        /// <returns>True-成功.False-失败.</returns>
        private bool BurnWithEvk(EvkProductType type, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Same contract as the other paths: exceptions become a BurningAbnormal result and a
            // false return.
            try
            {
                Burn.Evk.IBurnBase burn = BurnFactory.GetEvkBurnInstance(type);
                this.BindingEvents(burn);
                return burn.BurnFirmware(firmwareList, toolRootPath, out retMsg);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnMessage(CommonCode.BurningAbnormal, out retMsg, false, string.Format("{0}烧录失败，原因：{1}", type.ToString(), ex));
            }
        }
        /// <summary>
        /// Port-Id variant of the EVK burn. It puts the Id in the failure text so a station with
        /// several programmers can tell which port failed.
        /// </summary>
        private bool BurnWithEvk(EvkProductType type, int Id, out BurnResultModel retMsg)
        {
            try
            {
                Burn.Evk.IBurnBase burn = BurnFactory.GetEvkBurnInstance(type);
                this.BindingEvents(burn);
                return burn.BurnFirmware(Id, out retMsg);
            }
            catch (Exception ex)
            {
                // The message carries both chip type and port Id, with the exception ToString
                // appended.
                return FunctionHelper.ReturnMessage(CommonCode.BurningAbnormal, out retMsg, false, string.Format("{0}对应烧录器端口[{1}]烧录失败，原因：{2}", type.ToString(), Id, ex));
            }
        }

        #endregion

        #region private method

        /// <summary>
        /// Forwards this collection's current progress, message and log subscribers to the
        /// programmer instance about to run. It must run before BurnFirmware, or the caller gets no
        /// events from that burn. It takes the common IBurn, so it serves the serial, USB, JLink
        /// and EVK paths alike.
        /// </summary>
        protected void BindingEvents(IBurn burn)
		{
            // Only events that have subscribers are forwarded. An event with no subscriber is
            // null, and subscribing null to the burn instance would add nothing. A subscriber
            // added to this class after a burn starts is not seen by that burn.
            if (this.BurnProgressEvent != null)
            {
                // Removing before adding keeps one handler per subscriber on this burn instance.
                // The same instance may come back from the factory on a later call, and a plain +=
                // would then fire each progress event once more for every earlier burn. Removing a
                // delegate that was never added is a no-op in C#, so the first call is unaffected.
                burn.BurnProgressEvent -= this.BurnProgressEvent;
                burn.BurnProgressEvent += this.BurnProgressEvent;
            }
            if (this.BurnMessageEvent != null)
            {
                // Same remove-then-add pairing as the progress event, so repeated burns on a
                // reused instance deliver each message once.
                burn.BurnMessageEvent -= this.BurnMessageEvent;
                burn.BurnMessageEvent += this.BurnMessageEvent;
            }
            if (this.BurnLogEvent != null)
            {
                // Same remove-then-add pairing as above, so each log line reaches a subscriber
                // once per burn, not once per earlier call.
                burn.BurnLogEvent -= this.BurnLogEvent;
                burn.BurnLogEvent += this.BurnLogEvent;
            }
        }
        /// <summary>
        /// Builds a result whose message comes from the description table for the given code, and
        /// returns ret, false by default. The burn paths in this class build their failure results
        /// through FunctionHelper.ReturnMessage instead.
        /// </summary>
        private bool ReturnMessage(int code, out BurnResultModel retMsg, bool ret = false)
		{
			retMsg = new BurnResultModel { Code = code, Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code) };
			return ret;
		}

        #endregion
    }
}
