/*
 * Records per-test timings for an sn and exposes them as a bindable collection.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace EvriVan.Model
{
    public class TestTimeModel
    {
        public string Sn { get; set; }

        public string TestName { get; set; }

        public int StandardTime { get; set; }

        public int TestTime { get; set; }

        public int LongestTime { get; set; }
    }

    public class ObservableTestTimeModel : ObservableObject
    {
        private ObservableCollection<TestTimeModel> testTimelistCollections;

        public ObservableCollection<TestTimeModel> TestTimelistCollections
        {
            get { return testTimelistCollections; }
            // Raises PropertyChanged only when the whole collection is replaced. Adds and removes
            // signal through the collection itself, and edits to a TestTimeModel's fields notify
            // nobody.
            set
            {
                testTimelistCollections = value;
                RaisePropertyChanged(() => TestTimelistCollections);
            }
        }

    }
}
