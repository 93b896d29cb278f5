/*
 * Holds one BurnAuthorizeShowModel for binding and raises a change notice whenever the whole model
 * is replaced.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using EvriVan.Model;

namespace EvriVan.ViewModel
{
    public class BurnAuthorizeShowViewModel:ViewModelBase
    {
        private BurnAuthorizeShowModel burnAuthorizeModel;

        public BurnAuthorizeShowModel BurnAuthorizeModel
        {
            get => burnAuthorizeModel;
            set
            {
                burnAuthorizeModel = value;
                RaisePropertyChanged(() => BurnAuthorizeModel);
            }
        }
        
        public BurnAuthorizeShowViewModel()
        {
            // The port list starts empty, not null, so bindings to ComPortNameList have a
            // collection from the first moment.
            BurnAuthorizeModel =new BurnAuthorizeShowModel()
            {
                ComPortNameList = new List<ComboboxInfoModel>()
            };
        }
    }
}
