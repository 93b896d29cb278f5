/*
 * Combo box item keyed by an AutomationTypeEnum value, with display text.
 */
using EvriVan.Model.Enum;

namespace EvriVan.Model
{
    public class ComboboxAutomationTypeInfoModel
    {
       public AutomationTypeEnum Key { get; set; }

        public string Text { get; set; }
    }
}
