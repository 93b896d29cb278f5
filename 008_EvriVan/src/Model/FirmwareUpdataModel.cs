/*
 * Bindable state for a firmware upgrade screen: a package code, a status message, a progress
 * value, button and download flags, three separate lists of CmbCraftLineModel choices each paired
 * with a selected item, two tab-selection flags and an SN-check flag. Each setter stores the value
 * and raises PropertyChanged through ObservableObject without an equality check, so every
 * assignment notifies bindings.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace EvriVan.Model
{
    /// <summary>
    /// 固件升级
    /// </summary>
    public class FirmwareUpdataModel:ObservableObject
    {
        #region Private Member

        private string packageCode;
        /// <summary>
        /// 判断读取包号txt文件后是否要展示txt
        /// </summary>
        private bool showPackageTxt;
        /// <summary>
        /// 显示信息
        /// </summary>
        private string showMsg;

        private bool butState2;

        private int progressValue;
        private bool butState;
        private bool downloadFirmware;
        private ObservableCollection<CmbCraftLineModel> _cmbCraftLineList;
        /// <summary>
        /// This backing field and the other public underscore fields below can be set directly.
        /// Doing so bypasses RaisePropertyChanged, and bound controls keep showing the old value
        /// until the property itself is set.
        /// </summary>
        public CmbCraftLineModel _cmbCraftLine;
        public bool _autoRoute;

        /// <summary>
        /// The token lists and their selections form two independent pairs: TokenCmbCraftLineList
        /// with TokenCmbCraftLine, and the matching "2" variants. Nothing here ties a selection to
        /// membership in its list, so a selected item may be any CmbCraftLineModel or null.
        /// </summary>
        private ObservableCollection<CmbCraftLineModel> _tokenCmbCraftLineList;
        public CmbCraftLineModel _tokencmbCraftLine;

        private ObservableCollection<CmbCraftLineModel> _tokenCmbCraftLineList2;
        public CmbCraftLineModel _tokencmbCraftLine2;

        /// <summary>
        /// DefalueTabItemWorkOrder and DefalueTabItemTokenID are independent booleans. Setting one
        /// does not clear the other, so keeping only one of them true is left to the caller.
        /// </summary>
        public bool _defalueTabItemWorkOrder;
        public bool _defalueTabItemTokenID;

        public bool _checkSN;

        #endregion

        #region Public Property

        /// <summary>
        /// 包号
        /// </summary>
        public string PackageCode
        {
            get { return packageCode; }
            set
            {
                packageCode = value;

                this.RaisePropertyChanged(() => PackageCode);
            }
        }
        /// <summary>
        /// Only stores and announces the flag; nothing in this class reads the package text.
        /// </summary>
        public bool ShowPackageTxt
        {
            get { return showPackageTxt; }
            set
            {
                showPackageTxt = value;

                this.RaisePropertyChanged(() => ShowPackageTxt);
            }
        }
        public string ShowMsg
        {
            get { return showMsg; }
            set
            {
                showMsg = value;
                this.RaisePropertyChanged(() => ShowMsg);
            }
        }

        public bool ButState2
        {
            get { return butState2; }
            set
            {
                butState2 = value;
                this.RaisePropertyChanged(() => ButState2);
            }
        }
        /// <summary>
        /// No clamping is applied, so values outside a bound control's range are passed through as
        /// given.
        /// </summary>
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                this.RaisePropertyChanged(() => ProgressValue);
            }
        }

        public bool ButState
        {
            get { return butState; }
            set
            {
                butState = value;
                this.RaisePropertyChanged(() => ButState);
            }
        }

        /// <summary>
        /// DownloadFirmware, ButState and ButState2 are separate flags with no link between them.
        /// Each setter raises a change only for its own property.
        /// </summary>
        public bool DownloadFirmware
        {
            get { return downloadFirmware; }
            set
            {
                downloadFirmware = value;
                this.RaisePropertyChanged(() => DownloadFirmware);
            }
        }

        public ObservableCollection<CmbCraftLineModel> CmbCraftLineList
        {
            get { return _cmbCraftLineList; }
            set
            {
                _cmbCraftLineList = value;
                this.RaisePropertyChanged(() => CmbCraftLineList);
            }
        }
        /// <summary>
        /// The selection is held apart from CmbCraftLineList. Replacing the list therefore leaves
        /// this selection pointing at the old object until it is set again.
        /// </summary>
        public CmbCraftLineModel CmbCraftLine
        {
            get { return _cmbCraftLine; }
            set
            {
                _cmbCraftLine = value;
                this.RaisePropertyChanged(() => CmbCraftLine);
            }
        }
        public bool AutoRoute
        {
            get { return _autoRoute; }
            set
            {
                _autoRoute = value;
                this.RaisePropertyChanged(() => AutoRoute);
            }
        }
        public ObservableCollection<CmbCraftLineModel> TokenCmbCraftLineList
        {
            get { return _tokenCmbCraftLineList; }
            set
            {
                _tokenCmbCraftLineList = value;
                this.RaisePropertyChanged(() => TokenCmbCraftLineList);
            }
        }
        public CmbCraftLineModel TokenCmbCraftLine
        {
            get { return _tokencmbCraftLine; }
            set
            {
                _tokencmbCraftLine = value;
                this.RaisePropertyChanged(() => TokenCmbCraftLine);
            }
        }
        public ObservableCollection<CmbCraftLineModel> TokenCmbCraftLineList2
        {
            get { return _tokenCmbCraftLineList2; }
            set
            {
                _tokenCmbCraftLineList2 = value;
                this.RaisePropertyChanged(() => TokenCmbCraftLineList2);
            }
        }
        public CmbCraftLineModel TokenCmbCraftLine2
        {
            get { return _tokencmbCraftLine2; }
            set
            {
                _tokencmbCraftLine2 = value;
                this.RaisePropertyChanged(() => TokenCmbCraftLine2);
            }
        }
        public bool DefalueTabItemWorkOrder
        {
            get { return _defalueTabItemWorkOrder; }
            set
            {
                _defalueTabItemWorkOrder = value;
                this.RaisePropertyChanged(() => DefalueTabItemWorkOrder);
            }
        }
        public bool DefalueTabItemTokenID
        {
            get { return _defalueTabItemTokenID; }
            set
            {
                _defalueTabItemTokenID = value;
                this.RaisePropertyChanged(() => DefalueTabItemTokenID);
            }
        }

        public bool CheckSN
        {
            get { return _checkSN; }
            set
            {
                _checkSN = value;
                this.RaisePropertyChanged(() => CheckSN);
            }
        }
        #endregion
    }
}
