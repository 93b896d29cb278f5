/*
 * Tracks per-SN local test tallies for display: each LocalDataItem holds success and total counts,
 * a station and a preformatted pass rate, and LocalData exposes the items as an observable
 * collection. LocalDataState records one SN's pass flag, and its SnId is left out of JSON.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace EvriVan.Model
{
    public class LocalDataState
    {
        public string SN { get; set; }
        public bool IsPass { get; set; }
        [JsonIgnore]
        public string SnId { get; set; }
    }
    public class LocalDataItem : ObservableObject
    {
        /// <summary>
        /// Counts and rate are stored separately; setting SuccessNum or AllNum does not recompute
        /// PassingRate, so callers must update it as well.
        /// </summary>
        private int _successNum;
        private int _allNum;
        private string _passingRate;

        public string SN { get; set; }
        public int SuccessNum
        {
            get { return _successNum; }
            set
            {
                _successNum = value;
                RaisePropertyChanged(()=>SuccessNum);
            }
        }

        public int AllNum
        {
            get { return _allNum; }
            set
            {
                _allNum = value;
                RaisePropertyChanged(()=>AllNum);
            }
        }
        public StationInfo Station { get; set; }
        public string PassingRate
        {
            get { return _passingRate; }
            set
            {
                _passingRate = value;
                RaisePropertyChanged(() => PassingRate);
            }
        }
    }
    public class LocalData : ObservableObject
    {
        private ObservableCollection<LocalDataItem> localDataCollections;

        public ObservableCollection<LocalDataItem> LocalDataCollections
        {
            get { return localDataCollections; }
            set
            {
                // Replacing the whole collection raises a notification here; adding or removing
                // items is signalled by the collection itself.
                localDataCollections = value;
                RaisePropertyChanged(()=>LocalDataCollections);
            }
        }
    }
}
