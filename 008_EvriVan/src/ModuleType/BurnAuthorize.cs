/*
 * Declares the abstract contract for a burn-and-authorize module type. It covers station and
 * serial checks, download, authorization, double checks, station status and cloud log submission,
 * plus the serial, port, id, test log, station and settings properties. It holds no code or state,
 * so all behaviour comes from subclasses.
 */
using EvriVan.Log;
using EvriVan.Model;

namespace EvriVan.ModuleType
{
    public abstract class BurnAuthorize
    {
        public abstract bool JointStationCheck();
        public abstract bool CheckSn();
        public abstract bool Do_download();
        /// <summary>
        /// The ref string parameters let an implementation pass error text back to the caller
        /// alongside the bool or int result.
        /// </summary>
        public abstract bool Authorize(ref string ErrorMsg);
        public abstract int GetStackedBoard(ref string error);
        public abstract bool DoubleCheck(ref string ErrorMsg);
        public abstract bool TestLogToCloud(EnumStationStatus enumStation);
        public abstract bool Stationstatus(EnumStationStatus enumStation);
        public abstract ErrorMsgInfoModel GetErrorMsgInfo();
        public abstract string Sn { get; set; }
        public abstract string PortName { get; set; }
        public abstract string Id { get; set; }
        public abstract IProductionTestLogAtopServiceModle testLog { get; set; }
        public abstract StationInfo CurStationInfo { get; set; }        
        public abstract SettingModel _setModel { get; set; }
        public abstract bool ReplacementInfoCheck();
        public abstract bool IndependentAuthorize();
        public abstract bool IndependentDoubleCheck();
        public abstract bool Test();
        public abstract bool PanelBurn();


    }
}
