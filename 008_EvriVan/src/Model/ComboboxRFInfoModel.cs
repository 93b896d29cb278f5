/*
 * Combo box item keyed by a TestObject, with display text.
 */
using EldaVex;

namespace EvriVan.Model
{
    public class ComboboxRFInfoModel
    {
        public TestObject Key { get; set; }

        public string Text { get; set; }
    }
}
