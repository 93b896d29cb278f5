/*
 * Bindable pack state for the UI. Each setter stores its value and raises PropertyChanged through
 * MvvmLight's ObservableObject so that bound views refresh.
 */
using GalaSoft.MvvmLight;

namespace EvriVan.Model
{
    /// <summary>
    /// 包号：包装数量、包号、提示信息
    /// </summary>
    public class PackingCodeModel : ObservableObject
    {
        private int packNum;
        private string packCode;
        private string msgShow;

        public int PackNum
        {
            get { return packNum; }
            set
            {
                // The event fires on every assignment, even when the value is unchanged, because
                // there is no equality check.
                packNum = value;
                RaisePropertyChanged(() => PackNum);
            }
        }

        public string PackCode
        {
            get { return packCode; }
            set
            {
                packCode = value;
                RaisePropertyChanged(() => PackCode);
            }
        }

        public string MsgShow
        {
            get { return msgShow; }
            set
            {
                msgShow = value;
                RaisePropertyChanged(() => MsgShow);
            }
        }
    }
}
