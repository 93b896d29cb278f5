/*
 * Bindable state for choosing a serial port: the selected ComboboxInfoModel and the list it is
 * chosen from. Each setter raises a property-changed notification through MvvmLight's
 * ObservableObject so bound controls refresh. Adding or removing items in the existing list raises
 * nothing.
 */
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class BurnAuthorizeShowModel: GalaSoft.MvvmLight.ObservableObject
    {
        private ComboboxInfoModel _comPortName;
        private List<ComboboxInfoModel> _comPortNameList;

        public ComboboxInfoModel ComPortName
        {
            get => _comPortName;
            set
            {
                _comPortName = value;
                RaisePropertyChanged(() => ComPortName);
            }
        }
        public List<ComboboxInfoModel> ComPortNameList
        {
            get => _comPortNameList;
            set
            {
                _comPortNameList = value;
                RaisePropertyChanged(() => ComPortNameList);
            }
        }
    }
}
