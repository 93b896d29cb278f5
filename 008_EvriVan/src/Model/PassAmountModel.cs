/*
 * Response shape whose result is an integer, with a success flag and error message.
 */
namespace EvriVan.Model
{
    public class PassAmountModel
    {
        public int result { get; set; }
        public int t { get; set; }
        public bool success { get; set; }
        public string errorMsg { get; set; }
    }
}
