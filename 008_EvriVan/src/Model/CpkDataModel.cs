/*
 * Pairs a ReadDataResult with a test result string and a range string.
 */
namespace EvriVan.Model
{
    public class CpkDataModel
    {
        public ReadDataResult ReadResult { get; set; }
        public string TestResult { get; set; }
        public string NomalRange { get; set; }
    }
}
