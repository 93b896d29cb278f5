/*
 * Models a device check list. DeviceInfModel holds a bindable collection of DeviceInfItemModel
 * rows, and each row carries a device-side value, a cloud-side value, a result text and an
 * EnumState. Row setters raise PropertyChanged, so a control bound to the collection updates cell
 * by cell. Replacing the whole collection raises PropertyChanged for TestItemlistCollections.
 */
using GalaSoft.MvvmLight;
using EvriVan.Model.Enum;
using System.Collections.ObjectModel;

namespace EvriVan.Model
{
    /// <summary>
    /// 设备信息
    /// </summary>
    public class DeviceInfModel : ObservableObject
    {
        #region Private Member


        /// <summary>
        /// 来料检测内容
        /// </summary>
        private ObservableCollection<DeviceInfItemModel> testTimelistCollections;
        #endregion
        /// <summary>
        /// 模组检测项内容
        /// </summary>
        public ObservableCollection<DeviceInfItemModel> TestItemlistCollections
        {
            get { return testTimelistCollections; }
            set
            {
                // The field name differs from the property name, but only this getter and setter
                // touch it. The collection is null until it is assigned.
                testTimelistCollections = value;
                this.RaisePropertyChanged(() => TestItemlistCollections);
            }
        }
    }

    /// <summary>
    /// 设备信息Item
    /// </summary>
    public class DeviceInfItemModel : ObservableObject
    {
        #region Public Property

        /// <summary>
        /// IDName and TestName are plain auto-properties without change notification, so changing
        /// them after binding does not refresh the view.
        /// </summary>
        public string IDName { get; set; }
        public string TestName { get; set; }

        /// <summary>
        /// 设备内容
        /// </summary>
        private string testContent;

        /// <summary>
        /// 云端内容
        /// </summary>
        private string cloudtestContent;

        /// <summary>
        /// 检测结果
        /// </summary>
        private string testResult;

        private EnumState enum_State;

        public string TestContent
        {
            get { return testContent; }
            set
            {
                testContent = value;
                this.RaisePropertyChanged(() => TestContent);
            }
        }

        public string CloudtestContent
        {
            get { return cloudtestContent; }
            set
            {
                cloudtestContent = value;
                this.RaisePropertyChanged(() => CloudtestContent);
            }
        }

        public string TestResult
        {
            get { return testResult; }
            set
            {
                testResult = value;
                this.RaisePropertyChanged(() => TestResult);
            }
        }

        public EnumState Enum_State
        {
            get { return enum_State; }
            set
            {
                enum_State = value;
                this.RaisePropertyChanged(() => Enum_State);
            }
        }
        #endregion
    }

}
