/*
 * Groups Bluetooth settings keyed by FirmwareKey, namely test-mode timeouts and stacked-board
 * dirty-data entries. Timeout stays a string, and nothing here prevents duplicate FirmwareKey
 * entries.
 */
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class SwitchTestModeTimeout
    {
        public string FirmwareKey { get; set; }
        public string Timeout { get; set; }

    }

    public class DirtyDataKey
    {
        public string FirmwareKey { get; set; }
        public string Desc { get; set; }
    }



    public class BluetoothSpecialHanding {
        public List<SwitchTestModeTimeout> SwitchTestModeTimeouts { get; set; }
        public List<DirtyDataKey> StackedBoardDirtyDatas { get; set; }
    }
}
