/*
 * Holds one static read-only list of module model names. The field reference cannot be replaced,
 * but the List itself stays mutable and is shared by every caller. Entries are exact strings, some
 * with full-width brackets or embedded spaces.
 */
using System.Collections.Generic;


namespace EvriVan.Model
{
    public class EspRfHtModel
    {
        public EspRfHtModel()
        {
        }

        public static readonly List<string> EspHighTemperature = new List<string>()
        {
                "TYWE2L","TYWE2L-KG","TYWE3L","TYWE3L-KG","TYWE3L-CM","TYWE3L-CM（3.5）","TYWE3L（NO Sulfur &Halogen）","TYLC4","TYLC4-KG","TYLC4-IPEX","TYLC5-KG","TYLC5","TYLC5S","TYLC5（NO Sulfur &Halogen）",
                "TYLC2V-05-KG","TYLC2V-NR","TYLC2V_2 Headers","TYLC2V-KG","TYLC2V-05","TYLC2V","TYLC2","TYWE5P",
                "TYLC6-Monopole","TYLC6-KG","TYLC6E-56 mm-KG","TYLC6E-56 mm","TYLC6E-ANT-KG","TYLC6E-ANT","TYLC6E-Monopole-KG","TYLC6E-Monopole","TYLC6E-KG","TYLC6E","TYLC6"
        };

    }
}
