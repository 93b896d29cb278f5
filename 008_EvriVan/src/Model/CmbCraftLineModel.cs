/*
 * Combo box item that also carries the StationInfo it represents.
 */
namespace EvriVan.Model
{
    public  class CmbCraftLineModel:ComboboxInfoModel
    {
        public StationInfo StationInfo { get; set; }
    }
}
