/*
 * Resolves a chip, JLink or EVK product type to a burn tool instance by looking up a fully
 * qualified class name in one of four static tables and creating that class through reflection.
 * The serial and USB tables are both keyed by ChipProductType, so the same enum value resolves
 * only through the getter whose table lists it. Every getter returns a new instance per call and
 * reports each failure as null: an unlisted type, a class name that cannot be resolved, a missing
 * parameterless constructor, or a class not implementing the expected interface.
 */
using System;
using System.Collections.Generic;
using Calrebex.BurnCollection.Enums;

namespace Calrebex.BurnCollection.Burn
{
    /// <summary>
    /// 烧录工厂
    /// </summary>
    public class BurnFactory
    {
        /// <summary>
        /// 串口烧录类字典
        /// </summary>
        private static Dictionary<ChipProductType, string> serialPortBurnDict = new Dictionary<ChipProductType, string>()
        {
            { ChipProductType.EigenCOMM,          "Calrebex.BurnCollection.Burn.SerialPort.ECBurn" },
            { ChipProductType.XinYi,              "Calrebex.BurnCollection.Burn.SerialPort.XinYiBurn" },
            { ChipProductType.RTL8720,            "Calrebex.BurnCollection.Burn.SerialPort.RTL8720Burn" },
            { ChipProductType.BK7231N,            "Calrebex.BurnCollection.Burn.SerialPort.BK7231NBurn" },
            { ChipProductType.RTL8762C,           "Calrebex.BurnCollection.Burn.SerialPort.RTL8762CBurn" },            
            { ChipProductType.BL602,              "Calrebex.BurnCollection.Burn.SerialPort.BL602Burn" },                    
            { ChipProductType.BL608,              "Calrebex.BurnCollection.Burn.SerialPort.BL608Burn" },                    
            { ChipProductType.Unicore,            "Calrebex.BurnCollection.Burn.SerialPort.UnicoreBurn" },
            { ChipProductType.MTK2625,            "Calrebex.BurnCollection.Burn.SerialPort.Mtk2625Burn" },
            { ChipProductType.MTK2625DPA,         "Calrebex.BurnCollection.Burn.SerialPort.Mkt2625DpaBurn" },
            { ChipProductType.MTK2625SC,          "Calrebex.BurnCollection.Burn.SerialPort.Mkt2625ScBurn" },
            { ChipProductType.Xradiotech8x,       "Calrebex.BurnCollection.Burn.SerialPort.Xradiotech8xBurn" },
            { ChipProductType.RDA5981,            "Calrebex.BurnCollection.Burn.SerialPort.Rda5981Burn" },
            { ChipProductType.ESP,                "Calrebex.BurnCollection.Burn.SerialPort.EspBurn" },
            { ChipProductType.NXP,                "Calrebex.BurnCollection.Burn.SerialPort.NxpBurn" },
            { ChipProductType.BK7231S,            "Calrebex.BurnCollection.Burn.SerialPort.BK7231SBurn" },
            { ChipProductType.TR6260,             "Calrebex.BurnCollection.Burn.SerialPort.TR6260Burn" },
            { ChipProductType.BK3432,             "Calrebex.BurnCollection.Burn.SerialPort.BK3432Burn" },
            { ChipProductType.MT7682M,            "Calrebex.BurnCollection.Burn.SerialPort.MT7682MBurn" },
            { ChipProductType.Xradiotech806,      "Calrebex.BurnCollection.Burn.SerialPort.Xradiotech806Burn" },
            { ChipProductType.RTL8720CS,          "Calrebex.BurnCollection.Burn.SerialPort.RTL8720CSBurn" },
            { ChipProductType.PHY6222,            "Calrebex.BurnCollection.Burn.SerialPort.PHY6222Burn" },
            { ChipProductType.HS6221C,            "Calrebex.BurnCollection.Burn.SerialPort.HS6221CBurn" },
            { ChipProductType.ECR6600,            "Calrebex.BurnCollection.Burn.SerialPort.ECR6600Burn" },
            { ChipProductType.RTL8710BN,          "Calrebex.BurnCollection.Burn.SerialPort.RTL8710BNBurn" },
            { ChipProductType.FR8016H,            "Calrebex.BurnCollection.Burn.SerialPort.FR8016HBurn" },
            { ChipProductType.BK7271,             "Calrebex.BurnCollection.Burn.SerialPort.BK7271Burn" }
        };

        /// <summary>
        /// JLink烧录工具类字典
        /// </summary>
        private static Dictionary<JLinkProductType, string> jlinkPortBurnDict = new Dictionary<JLinkProductType, string>()
        {
            { JLinkProductType.Default,           "Calrebex.BurnCollection.Burn.JLink.JLinkBurn" },
            { JLinkProductType.EFR32,            "Calrebex.BurnCollection.Burn.JLink.Efr32Burn" },
            { JLinkProductType.EFR32MG21,            "Calrebex.BurnCollection.Burn.JLink.Efr32mg21Burn" },
            { JLinkProductType.NRF5X,            "Calrebex.BurnCollection.Burn.JLink.Nrf5xBurn" }
        };

        /// <summary>
        /// usb端口烧录工具类字典
        /// </summary>
        private static Dictionary<ChipProductType, string> usbPortBurnDict = new Dictionary<ChipProductType, string>()
        {
            { ChipProductType.RockchipRK3308,      "Calrebex.BurnCollection.Burn.UsbPort.RK3308Burn" },
            { ChipProductType.UnisocUIS8910DM,     "Calrebex.BurnCollection.Burn.UsbPort.UnisocLZ201Burn" }
        };

        /// <summary>
        /// evk烧录工具类字典
        /// </summary>
        private static Dictionary<EvkProductType, string> evkBurnDict = new Dictionary<EvkProductType, string>()
        {
            { EvkProductType.TLSR8258,      "Calrebex.BurnCollection.Burn.Evk.Tlsr8258Burn" },
            { EvkProductType.TLSR8250,      "Calrebex.BurnCollection.Burn.Evk.Tlsr8250Burn" },

            { EvkProductType.TLSR8266F512,      "Calrebex.BurnCollection.Burn.Evk.Tlsr8266f512Burn" },
            { EvkProductType.TLSR8267,      "Calrebex.BurnCollection.Burn.Evk.Tlsr8267Burn" },
            { EvkProductType.TLSR82532F512,      "Calrebex.BurnCollection.Burn.Evk.Tlsr82532f512Burn" },
            { EvkProductType.TLSR8269,      "Calrebex.BurnCollection.Burn.Evk.Tlsr8269Burn" }
        };

        /// <summary>
        /// 获取串口烧录工具类
        /// </summary>
        /// <param name="type">产品类型</param>
        /// <returns></returns>
        public static SerialPort.IBurnBase GetSerialPortBurnInstance(ChipProductType type)
        {
            try
            {
                // A missing key returns null directly instead of letting the indexer below throw
                // KeyNotFoundException.
                if (!serialPortBurnDict.ContainsKey(type))
                {
                    return null;
                }

                // Type.GetType with throwOnError true raises an exception when the name cannot be
                // resolved; a name with no assembly part is searched for in the calling assembly
                // and mscorlib. Activator.CreateInstance needs a public parameterless constructor,
                // and the as cast turns an object of the wrong type into null rather than an
                // exception. For example, ChipProductType.BK7231N resolves to the
                // SerialPort.BK7231NBurn class and a fresh object of it is returned.
                return Activator.CreateInstance(Type.GetType(serialPortBurnDict[type], true)) as SerialPort.IBurnBase;
            }
            catch (Exception)
            {

            }
            // Reached only when an exception was swallowed above; the caller sees the same null as
            // for an unlisted type, so the cause is not reported.
            return null;
        }

        /// <summary>
        /// 获取Jlink烧录工具类
        /// </summary>
        /// <param name="type">产品类型</param>
        /// <returns></returns>
        public static JLink.IBurnBase GetJLinkBurnInstance(JLinkProductType type)
        {
            // The try covers both the lookup and the construction, so any exception they raise
            // becomes the null return below.
            try
            {
                if (!jlinkPortBurnDict.ContainsKey(type))
                {
                    return null;
                }

                // Same resolution as the serial getter but keyed by JLinkProductType;
                // JLinkProductType.Default has its own entry, mapping to the JLink.JLinkBurn
                // class.
                return Activator.CreateInstance(Type.GetType(jlinkPortBurnDict[type], true)) as JLink.IBurnBase;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// 获取USB端口烧录工具类
        /// </summary>
        /// <param name="type">产品类型</param>
        /// <returns></returns>
        public static UsbPort.IBurnBase GetUsbPortBurnInstance(ChipProductType type)
        {
            try
            {
                // ChipProductType values from the serial table, such as BK7231N, are not in this
                // table and return null here even though the serial getter resolves them.
                if (!usbPortBurnDict.ContainsKey(type))
                {
                    return null;
                }
                // For example, ChipProductType.UnisocUIS8910DM resolves to
                // UsbPort.UnisocLZ201Burn, so the class name does not follow the enum name.
                return Activator.CreateInstance(Type.GetType(usbPortBurnDict[type], true)) as UsbPort.IBurnBase;
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// 获取evk烧录工具类
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Evk.IBurnBase GetEvkBurnInstance(EvkProductType type)
        {
            try
            {
                if(!evkBurnDict.ContainsKey(type))
                {
                    return null;
                }

                // EVK tools are keyed by EvkProductType; the created object must implement
                // Evk.IBurnBase or the cast returns null.
                return Activator.CreateInstance(Type.GetType(evkBurnDict[type], true)) as Evk.IBurnBase;
            }
            catch (Exception)
            {

            }
            // Exceptions from name resolution or construction end here as null.
            return null;
        }
    }
}
