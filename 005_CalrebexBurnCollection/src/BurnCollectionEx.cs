/*
 * Offers one public method per chip or programmer model that burns a firmware list onto a device,
 * grouped by connection kind: serial port, USB, J-Link serial number and EVK. Every public method
 * only fixes a product type value and hands its arguments to one of five private helpers. Each
 * helper asks BurnFactory for a burner of that type, calls the inherited BindingEvents on it, then
 * runs the burner's BurnFirmware and returns that result. Any exception thrown along the way
 * becomes a failed result with CommonCode.BurningAbnormal instead of leaving the helper, so
 * callers check the returned model rather than catching.
 */
using System;
using System.Collections.Generic;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Burn;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;
using Calrebex.BurnCollection.Enums;

namespace Calrebex.BurnCollection
{
    /// <summary>
    /// Extends BurnCollection, whose BindingEvents every helper here uses; a burner is requested
    /// from the factory on each call and no reference to it is kept in this class.
    /// </summary>
    public class BurnCollectionEx : BurnCollection
    {
        #region 串口烧录

        #region EigenCOMM

        /// <summary>
        /// Like most serial wrappers below, this fixes only the chip type and passes portName,
        /// baudRate and firmwareList to BurnWithSerialPort unchanged. No argument is checked here,
        /// so empty or null inputs reach the burner as given.
        /// </summary>
        public CommonResultModel EigenCOMMBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.EigenCOMM, portName, baudRate, firmwareList);
        }

        #endregion

        #region XinYi

        public CommonResultModel XinYiBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.XinYi, portName, baudRate, firmwareList);
        }

        #endregion

        #region RTL8720

        public CommonResultModel RTL8720Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.RTL8720, portName, baudRate, firmwareList);
        }

        #endregion

        #region RTL8762C

        public CommonResultModel RTL8762CBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.RTL8762C, portName, baudRate, firmwareList);
        }

        #endregion

        #region BK7231N

        public CommonResultModel BK7231NBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.BK7231N, portName, baudRate, firmwareList);
        }

        #endregion

        #region BK7231S

        public CommonResultModel BK7231SBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.BK7231S, portName, baudRate, firmwareList);
        }

        #endregion

        #region BK3432

        public CommonResultModel BK3432Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.BK3432, portName, baudRate, firmwareList);
        }

        #endregion

        #region BL602

        public CommonResultModel BL602Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.BL602, portName, baudRate, firmwareList);
        }

        #endregion

        #region BL608

        public CommonResultModel BL608Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.BL608, portName, baudRate, firmwareList);
        }

        #endregion

        #region Unicore

        public CommonResultModel UnicoreBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.Unicore, portName, baudRate, firmwareList);
        }

        #endregion

        #region Mtk2625

        /// <summary>
        /// Unlike the other serial methods, this takes an MtkChipType instead of a baud rate and
        /// picks the product type from it.
        /// </summary>
        public CommonResultModel Mtk2625Burn(MtkChipType chipType, string portName, IList<FirmwareInfoModel> firmwareList)
        {
            // This is the default for every MtkChipType value other than the two checked below.
            // For example, MTK2625SC selects ChipProductType.MTK2625SC, while any other value
            // keeps MTK2625.
            ChipProductType uartType = ChipProductType.MTK2625;
            if (chipType == MtkChipType.MTK2625DPA)
            {
                uartType = ChipProductType.MTK2625DPA;
            }
            else if (chipType == MtkChipType.MTK2625SC)
            {
                uartType = ChipProductType.MTK2625SC;
            }

            // All three MTK variants share this call, so they differ only in the type given to the
            // factory.
            return BurnWithSerialPort(uartType, portName, 0, firmwareList);    // Mtk2625没有波特率概念
        }

        #endregion

        #region Xradiotech8x

        public CommonResultModel Xradiotech8xBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.Xradiotech8x, portName, baudRate, firmwareList);
        }

        #endregion

        #region Xradiotech806

        public CommonResultModel Xradiotech806Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.Xradiotech806, portName, baudRate, firmwareList);
        }

        #endregion

        #region RDA5981

        public CommonResultModel RDA5981Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.RDA5981, portName, baudRate, firmwareList);
        }

        #endregion

        #region ESP

        public CommonResultModel EspBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.ESP, portName, baudRate, firmwareList);
        }

        #endregion

        #region NXP

        public CommonResultModel NxpBurn(string portName, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.NXP, portName, 0, firmwareList);  // NXP没有波特率概念
        }

        #endregion

        #region TR6260

        public CommonResultModel TR6260Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.TR6260, portName, baudRate, firmwareList);
        }

        #endregion

        #region MT7682M

        public CommonResultModel MT7682MBurn(string portName, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.MT7682M, portName, 0, firmwareList); // MT7682M没有波特率概念
        }

        #endregion

        #region PHY6222

        public CommonResultModel PHY6222Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.PHY6222, portName, baudRate, firmwareList);
        }

        #endregion

        #region RTL8720CS

        public CommonResultModel RTL8720CSBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.RTL8720CS, portName, baudRate, firmwareList);
        }

        #endregion

        #region HS6221C

        public CommonResultModel HS6221CBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.HS6221C, portName, baudRate, firmwareList);
        }

        #endregion

        #region ECR6600

        public CommonResultModel ECR6600Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.ECR6600, portName, baudRate, firmwareList);
        }

        #endregion

        #region RTL8710BN

        public CommonResultModel RTL8710BNBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.RTL8710BN, portName, baudRate, firmwareList);
        }

        #endregion

        #region FR8016H

        public CommonResultModel FR8016HBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.FR8016H, portName, baudRate, firmwareList);
        }
        #endregion

        #region BK7271

        public CommonResultModel BK7271Burn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithSerialPort(ChipProductType.BK7271, portName, baudRate, firmwareList);
        }
        #endregion

        /// <summary>
        /// Every serial method above goes through this helper. The order matters: the burner must
        /// exist before BindingEvents can attach to it, and binding comes before BurnFirmware so
        /// that anything attached is in place while the burn runs.
        /// </summary>
        private CommonResultModel BurnWithSerialPort(ChipProductType type, string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            try
            {
                var burn = BurnFactory.GetSerialPortBurnInstance(type);
                BindingEvents(burn);
                return burn.BurnFirmware(portName, baudRate, firmwareList);
            }
            catch (Exception ex)
            {
                // This catches failures from the factory, the binding and the burn alike. The
                // result is marked CommonCode.BurningAbnormal and false, and its message holds the
                // chip type name and ex.ToString(), which includes the exception type, message and
                // stack trace.
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type.ToString()}烧录失败，原因：{ex.ToString()}");
            }
        }

        #endregion

        #region USB烧录

        #region RockchipRK3308

        /// <summary>
        /// Goes through the USB path like UnisocUis8910DmBurn but takes no baud rate; 0 is passed
        /// on.
        /// </summary>
        public CommonResultModel RockchipRK3308Burn(string portName, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithUsbPort(ChipProductType.RockchipRK3308, portName, 0, firmwareList);  // RockchipRK3308没有波特率概念
        }

        #endregion

        #region UnisocUis8910Dm

        /// <summary>
        /// This is the one USB method that takes a baud rate, and it is forwarded unchanged even
        /// though the burner is chosen by GetUsbPortBurnInstance.
        /// </summary>
        public CommonResultModel UnisocUis8910DmBurn(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithUsbPort(ChipProductType.UnisocUIS8910DM, portName, baudRate, firmwareList);
        }

        #endregion

        /// <summary>
        /// Same steps and failure handling as BurnWithSerialPort, but the burner comes from
        /// GetUsbPortBurnInstance; baudRate still passes through to BurnFirmware.
        /// </summary>
        private CommonResultModel BurnWithUsbPort(ChipProductType type, string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            try
            {
                var burn = BurnFactory.GetUsbPortBurnInstance(type);
                BindingEvents(burn);
                return burn.BurnFirmware(portName, baudRate, firmwareList);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type.ToString()}烧录失败，原因：{ex.ToString()}");
            }
        }

        #endregion

        #region JLink烧录

        /// <summary>
        /// J-Link methods pick the burner by JLinkProductType and identify the probe only by the sn
        /// string, with no port or baud rate; JLinkBurn uses the Default type.
        /// </summary>
        public CommonResultModel JLinkBurn(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithJLink(JLinkProductType.Default, sn, firmwareList);
        }

        public CommonResultModel JLinkEfr32mg21Burn(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithJLink(JLinkProductType.EFR32MG21, sn, firmwareList);
        }

        public CommonResultModel JLinkEfr32Burn(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithJLink(JLinkProductType.EFR32, sn, firmwareList);
        }

        /// <summary>
        /// Takes no serial number; the call below passes an empty string as sn.
        /// </summary>
        public CommonResultModel JLinkNrf5xBurn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithJLink(JLinkProductType.NRF5X, "", firmwareList);
        }

        /// <summary>
        /// Same pattern as the serial helper, but with the J-Link factory and a two-argument
        /// BurnFirmware(sn, firmwareList). An exception yields BurningAbnormal with the
        /// JLinkProductType name in the message.
        /// </summary>
        private CommonResultModel BurnWithJLink(JLinkProductType type, string sn, IList<FirmwareInfoModel> firmwareList)
        {
            try
            {
                var burn = BurnFactory.GetJLinkBurnInstance(type);
                BindingEvents(burn);
                return burn.BurnFirmware(sn, firmwareList);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type.ToString()}烧录失败，原因：{ex.ToString()}");
            }
        }

        #endregion

        #region Evk烧录 

        /// <summary>
        /// Each EVK chip has two overloads: one burns the given firmware list, and the other passes
        /// only an integer Id, which the failure message reports as the burner port.
        /// </summary>
        public CommonResultModel TLSR8258Burn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithEvk(EvkProductType.TLSR8258, firmwareList);
        }

        public CommonResultModel TLSR8258Burn(int Id)
        {
            return BurnWithEvk(EvkProductType.TLSR8258, Id);
        }

        public CommonResultModel TLSR8250Burn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithEvk(EvkProductType.TLSR8250, firmwareList);
        }

        public CommonResultModel TLSR8250Burn(int Id)
        {
            return BurnWithEvk(EvkProductType.TLSR8250, Id);
        }

        public CommonResultModel TLSR8266F512Burn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithEvk(EvkProductType.TLSR8266F512, firmwareList);
        }

        public CommonResultModel TLSR8266F512Burn(int Id)
        {
            return BurnWithEvk(EvkProductType.TLSR8266F512, Id);
        }

        public CommonResultModel TLSR8267Burn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithEvk(EvkProductType.TLSR8267, firmwareList);
        }

        public CommonResultModel TLSR8267Burn(int Id)
        {
            return BurnWithEvk(EvkProductType.TLSR8267, Id);
        }

        public CommonResultModel TLSR82532F512Burn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithEvk(EvkProductType.TLSR82532F512, firmwareList);
        }

        public CommonResultModel TLSR82532F512Burn(int Id)
        {
            return BurnWithEvk(EvkProductType.TLSR82532F512, Id);
        }

        public CommonResultModel TLSR8269Burn(IList<FirmwareInfoModel> firmwareList)
        {
            return BurnWithEvk(EvkProductType.TLSR8269, firmwareList);
        }

        public CommonResultModel TLSR8269Burn(int Id)
        {
            return BurnWithEvk(EvkProductType.TLSR8269, Id);
        }

        /// <summary>
        /// List overload: the EVK burner gets neither a port nor a baud rate, only the firmware
        /// list.
        /// </summary>
        private CommonResultModel BurnWithEvk(EvkProductType type, IList<FirmwareInfoModel> firmwareList)
        {
            try
            {
                var burn = BurnFactory.GetEvkBurnInstance(type);
                BindingEvents(burn);
                return burn.BurnFirmware(firmwareList);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type.ToString()}烧录失败，原因：{ex.ToString()}");
            }
        }

        /// <summary>
        /// Id overload: same factory and binding steps, but BurnFirmware receives only Id.
        /// </summary>
        private CommonResultModel BurnWithEvk(EvkProductType type, int Id)
        {
            try
            {
                var burn = BurnFactory.GetEvkBurnInstance(type);
                BindingEvents(burn);
                return burn.BurnFirmware(Id);
            }
            catch (Exception ex)
            {
                // The failure message puts the Id in square brackets after the product type, so an
                // Id of 3 for TLSR8258 reads as TLSR8258 with port [3], followed by the exception
                // text.
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type.ToString()}对应烧录器端口[{Id}]烧录失败，原因：{ex.ToString()}");
            }
        }

        #endregion
    }
}
