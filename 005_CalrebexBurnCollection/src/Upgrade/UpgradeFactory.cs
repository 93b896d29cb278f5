/*
 * Maps a ProtocolType to the full name of an upgrader class and creates it by reflection,
 * returning null when no upgrader can be made.
 */
using System;
using System.Collections.Generic;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Upgrade.BLL;

namespace Calrebex.BurnCollection.Upgrade
{
    public class UpgradeFactory
    {
        private static Dictionary<ProtocolType, string> upgradeDict = new Dictionary<ProtocolType, string>()
        {
            { ProtocolType.WiFi, "Calrebex.BurnCollection.Upgrade.BLL.WiFiUpgrade"},
            { ProtocolType.Linux, "Calrebex.BurnCollection.Upgrade.BLL.LinuxUpgrade"}
        };

        public static IUpgradeBase GetUpgradeInstance(ProtocolType type)
        {
            try
            {
                if (!upgradeDict.ContainsKey(type))
                {
                    return null;
                }

                // Type.GetType with true throws if the name cannot be resolved, and the catch
                // turns that into null. The as cast also yields null if the created object does
                // not implement IUpgradeBase.
                return Activator.CreateInstance(Type.GetType(upgradeDict[type], true)) as IUpgradeBase;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
