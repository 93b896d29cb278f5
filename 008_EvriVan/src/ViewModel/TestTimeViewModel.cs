/*
 * Holds a test-time model whose collection starts empty. Any ObservableCollection<TestTimeModel>
 * sent through the default messenger with the token "TestTimeInfo" replaces that collection.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Model;
using System.Collections.ObjectModel;

namespace EvriVan.ViewModel
{
    public class TestTimeViewModel : ViewModelBase
    {
        private ObservableTestTimeModel testTime;
        public ObservableTestTimeModel TestTime
        {
            get => testTime;
            set
            {
                testTime = value;
                RaisePropertyChanged(() => TestTime);
            }
        }

        public TestTimeViewModel()
        {
            TestTime = new ObservableTestTimeModel();
            TestTime.TestTimelistCollections = new ObservableCollection<TestTimeModel>();

            Messenger.Default.Register<ObservableCollection<TestTimeModel>>(this, "TestTimeInfo", msg =>
            {
                // This replaces the collection reference inside the existing model and does not
                // call the TestTime setter. Any refresh of the view therefore depends on
                // ObservableTestTimeModel's own notification.
                TestTime.TestTimelistCollections = msg;
            });
        }
    }
}
