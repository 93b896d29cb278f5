/*
 * Edits the automatic pinboard settings and turns the four per-channel COM port fields into the
 * ListPinboard2COM list. The constructor registers for "AutoPinboardSetInfo", so an instance must
 * exist before that message is sent. The received SettingModel is assigned without copying, so
 * every edit here changes the sender's object directly. SaveSet only updates that list in memory
 * and writes nothing to disk.
 */
namespace EvriVan.ViewModel
{
    using Automatic_transfer_board.Helper;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using EvriVan.Model;
    using System.Collections.Generic;

    public class PinboardSetViewModel : ViewModelBase
    {
        // Fields
        private SettingModel setting;
        private RelayCommand saveSetCommand;
        private RelayCommand cancelCommand;

        // Methods
        public PinboardSetViewModel()
        {
            this.Setting = new SettingModel();
            Messenger.Default.Register<SettingModel>(this, "AutoPinboardSetInfo", delegate (SettingModel msg)
            {
                // Same reference as the sender's object, not a clone; changing this to a copy
                // would stop edits from reaching the sender.
                this.Setting = msg;
            });
        }

        /// <summary>
        /// Cancel has no body, so edits already made to the shared Setting stay in place.
        /// </summary>
        private void Cancel()
        {
        }

        private void SaveSet()
        {
            // When AutopinboardEnable is off, the existing list is left as it was.
            if (this.Setting.AutopinboardEnable)
            {
                // The list is rebuilt on every save, and each channel number is fixed by its
                // field, so skipped channels leave gaps: COM3 on channel 1, an empty channel 2 and
                // COM5 on channel 3 give the entries (1, COM3) and (3, COM5).
                this.Setting.ListPinboard2COM = new List<PinboradChannel2COM>();

                if (!string.IsNullOrEmpty(this.Setting.PinboardChannel1COM))
                {
                    this.Setting.ListPinboard2COM.Add(new PinboradChannel2COM { Channelnum = 1, COMname = this.Setting.PinboardChannel1COM });
                }
                if (!string.IsNullOrEmpty(this.Setting.PinboardChannel2COM))
                {
                    this.Setting.ListPinboard2COM.Add(new PinboradChannel2COM { Channelnum = 2, COMname = this.Setting.PinboardChannel2COM });
                }
                if (!string.IsNullOrEmpty(this.Setting.PinboardChannel3COM))
                {
                    this.Setting.ListPinboard2COM.Add(new PinboradChannel2COM { Channelnum = 3, COMname = this.Setting.PinboardChannel3COM });
                }
                if (!string.IsNullOrEmpty(this.Setting.PinboardChannel4COM))
                {
                    this.Setting.ListPinboard2COM.Add(new PinboradChannel2COM { Channelnum = 4, COMname = this.Setting.PinboardChannel4COM });
                }
            }
        }

        // Properties
        public SettingModel Setting
        {
            get
            {
                return this.setting;
            }
            set
            {
                this.setting = value;
                base.RaisePropertyChanged<SettingModel>(() => this.Setting);
            }
        }

        public RelayCommand SaveSetCommand
        {
            get
            {
                // When no command was assigned through the setter, each read builds a new
                // RelayCommand; CancelCommand below works the same way.
                return (this.saveSetCommand ?? new RelayCommand(delegate {
                    this.SaveSet();
                }, false));
            }
            set
            {
                this.saveSetCommand = value;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return (this.cancelCommand ?? new RelayCommand(delegate {
                    this.Cancel();
                }, false));
            }
            set
            {
                this.cancelCommand = value;
            }
        }
    }
}
