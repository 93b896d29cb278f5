/*
 * Describes a test sequence read from JSON: its name, protocol, platform names and ordered
 * TestItems, each with Name, Text and Paras. Paras holds a Test flag, an RSSI range and a position
 * flag, and nothing checks that RssiMin is below RssiMax.
 */
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class TestJsonModel
    {
        public string SequenceName { get; set; }

        public string ProtocolType { get; set; }
        public string PlatformName { get; set; }
        public List<NewPlatformNameItem> NewPlatformName { get; set; }
        public List<TestItemsItem> TestItems { get; set; }
    }

    public class Paras
    {
        public bool Test { get; set; }
        public int RssiMin { get; set; }
        public int RssiMax { get; set; }
        public bool position { get; set; }
    }

    public class TestItemsItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Paras Paras { get; set; }
    }
}
