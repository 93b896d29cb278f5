/*
 * Combo box item that also carries a ModularTypeEnum value.
 */
namespace EvriVan.Model
{
    public class CmbModularTypeModel: ComboboxInfoModel
    {
        public ModularTypeEnum Enum { get; set; }
    }
}
