/*
 * Response shape carrying a string result with a success flag and error message.
 */
namespace EvriVan.Model
{
    public class CraftFileRrlGetModel
    {
        public string result { get; set; }
        public int t { get; set; }
        public bool success { get; set; }
        public string errorMsg { get; set; }
    }
}
