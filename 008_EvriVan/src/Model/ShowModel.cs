/*
 * Bindable display state for a test screen: message text, progress bar value, background, a timer
 * label, a description label and an image description. Each value lives in a private field and is
 * announced through MvvmLight's RaisePropertyChanged when set, even when the new value equals the
 * old one.
 */
namespace EvriVan.Model
{
  public class ShowModel : GalaSoft.MvvmLight.ObservableObject
    {
        private string _msg;
        private double _progressBarValue;
        private string _background;
        private string labelTimer;
        private string labelDsr;
        private string imageDsr;

        public string Msg
        {
            get => _msg;
            set
            {
                _msg = value;
                RaisePropertyChanged(() => Msg);
            }
        }
        /// <summary>
        /// The value is stored as given with no range check, so callers must keep it within the
        /// bound progress bar's limits.
        /// </summary>
        public double ProgressBarValue
        {
            get => _progressBarValue;
            set
            {
                _progressBarValue = value;
                RaisePropertyChanged(() => ProgressBarValue);
            }
        }
        /// <summary>
        /// Bindings must use the spelling GridBackround; the value is stored in _background.
        /// </summary>
        public string GridBackround
        {
            get => _background;
            set
            {
                _background = value;
                RaisePropertyChanged(() => GridBackround);
            }
        }
        public string LabelTimer
        {
            get => labelTimer;
            set
            {
                labelTimer = value;
                RaisePropertyChanged(() => LabelTimer);
            }
        }

        public string LabelDsr
        {
            get => labelDsr;
            set
            {
                labelDsr = value;
                RaisePropertyChanged(() => LabelDsr);
            }
        }

        public string ImageDsr
        {
            get => imageDsr;
            set
            {
                imageDsr = value;
                RaisePropertyChanged(() => ImageDsr);
            }
        }

    }
}
