/*
 * Holds one platform name and its Test flag, listed under TestJsonModel.NewPlatformName.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class NewPlatformNameItem
    {
        public string Name { get; set; }
        public bool Test { get; set; }
    }
}
