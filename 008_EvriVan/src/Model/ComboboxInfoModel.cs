/*
 * Base combo box item: an integer key paired with display text.
 */
namespace EvriVan.Model
{
    public class ComboboxInfoModel
    {
        public int Key { get; set; }

        public string Text { get; set; }
    }
}
