/*
 * Entry point for firmware upgrades over three kinds of link: a serial port with a normal and an
 * upgrade baud rate, an ip and port, or an ip and port plus an apName string. Each overload gets
 * an upgrader for the protocol type from UpgradeFactory, forwards this object's event subscribers
 * to it, then runs the matching UpgradeFirmware overload and returns its result. A null upgrader
 * gives UpgradeCode.NoFindUpgradeMethod with an empty message, and any exception gives
 * CommonCode.BurningAbnormal with the type and the exception text.
 */
using System;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Burn;
using Calrebex.BurnCollection.Model;
using Calrebex.BurnCollection.Upgrade;
using Calrebex.BurnCollection.Upgrade.BLL;

namespace Calrebex.BurnCollection
{
    public class UpgradeCollection
    {
        #region Event

        public event ProgressEventHandler UpgradeProgressEvent;
        public event MessageEventHandler UpgradeMessageEvent;
        public event LogEventHandler UpgradeLogEvent;

        #endregion

        public CommonResultModel Upgrade(ProtocolType type, string portName, int baudRate, int upgradeBaudRate, FirmwareInfoModel firmwareInfo)
        {
            try
            {
                var upgrade = UpgradeFactory.GetUpgradeInstance(type);
                if (upgrade == null)
                {
                    return FunctionHelper.ReturnResult(UpgradeCode.NoFindUpgradeMethod, false, "");
                }

                BindingEvents(upgrade);
                return upgrade.UpgradeFirmware(portName, baudRate, upgradeBaudRate, firmwareInfo);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type}升级失败，原因：{ex.ToString()}");
            }
        }

        public CommonResultModel Upgrade(ProtocolType type, string ip, int port, FirmwareInfoModel firmwareInfo)
        {
            try
            {
                var upgrade = UpgradeFactory.GetUpgradeInstance(type);
                if (upgrade == null)
                {
                    return FunctionHelper.ReturnResult(UpgradeCode.NoFindUpgradeMethod, false, "");
                }

                BindingEvents(upgrade);
                return upgrade.UpgradeFirmware(ip, port, firmwareInfo);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"{type}升级失败，原因：{ex.ToString()}");
            }
        }

        public CommonResultModel Upgrade(ProtocolType type, string ip, int port, string apName, FirmwareInfoModel firmwareInfo)
        {
            try
            {
                var upgrade = UpgradeFactory.GetUpgradeInstance(type);
                if (upgrade == null)
                {
                    return FunctionHelper.ReturnResult(UpgradeCode.NoFindUpgradeMethod, false, "");
                }

                BindingEvents(upgrade);
                return upgrade.UpgradeFirmware(ip, port, apName, firmwareInfo);
            }
            catch (Exception ex)
            {
                // Unlike the other two overloads, this failure message also includes apName next
                // to the type.
                return FunctionHelper.ReturnResult(CommonCode.BurningAbnormal, false, $"类型：{type}，热点名称：{apName}升级失败，原因：{ex.ToString()}");
            }
        }

        #region Event Functions

        /// <summary>
        /// Forwards only the subscribers present at the moment of the call, so handlers added to
        /// this collection later do not reach an upgrader that is already running. Removing before
        /// adding keeps a handler from being attached twice if the same upgrader object is bound
        /// again, and the removal does nothing when the handler is not yet attached.
        /// </summary>
        protected void BindingEvents(IUpgradeBase upgrade)
        {
            if (UpgradeProgressEvent != null)
            {
                upgrade.UpgradeProgressEvent -= UpgradeProgressEvent;
                upgrade.UpgradeProgressEvent += UpgradeProgressEvent;
            }

            if (UpgradeMessageEvent != null)
            {
                upgrade.UpgradeMessageEvent -= UpgradeMessageEvent;
                upgrade.UpgradeMessageEvent += UpgradeMessageEvent;
            }
            if (UpgradeLogEvent != null)
            {
                upgrade.UpgradeLogEvent -= UpgradeLogEvent;
                upgrade.UpgradeLogEvent += UpgradeLogEvent;
            }
        }

        #endregion
    }

}
