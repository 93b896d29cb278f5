/*
 * Sends a module's serial number to a remote cloud service to be packaged, and reports whether it
 * succeeded. The constructor subscribes to MVVM Light messenger broadcasts and caches the latest
 * token, settings, work order and station objects. Both packing methods read these cached objects,
 * so the matching messages must arrive before either method is called. Packing reports its outcome
 * through the injected setContent callback. NewPacking instead returns errors through a ref
 * string, and on success updates the cached work order and broadcasts it again.
 */
using System;
using System.Collections.Generic;
using EvriVan.Help;
using EvriVan.Style;
using EvriVan.Model;
using System.Drawing;

namespace EvriVan.ModuleType
{
    public class Pack
    {
        public string Sn { set; get; }
        

        
        public string Id { set; get; }

        private WorkOrderInfoModel WorkOrderInfo;

        private StationInfo CurStationInfo;

        /// <summary>
        /// Display callback that takes a message, a number (0 in both calls here) and a colour.
        /// </summary>
        Action<string, double, Color> setContent;

        private SettingModel setModel;
        private TokenInfoModel tokenInfo;
        private PackRsp packRsp;
        public Pack(Action<string, double, Color> a, string _id)
        {
            setContent = a;
            Id = _id;

            // Each handler replaces its cached field with the newest message sent under that
            // token; this instance is the registered recipient.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", (TokenInfoModel msg) =>
            {
                tokenInfo = msg;
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<SettingModel>(this, "SettingModel", (SettingModel msg) =>
            {
                this.setModel = msg;
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", (WorkOrderInfoModel msg) =>
            {
                this.WorkOrderInfo = msg;
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<StationInfo>(this, "BllCurStationInfo", (StationInfo msg) =>
            {
                this.CurStationInfo = msg;
            });


        }


        /// <summary>
        /// Builds a package whose only child is Sn, typed "module". tokenInfo must already have
        /// arrived under "BllTokenInfo" because its result Id is read directly.
        /// </summary>
        public bool Packing(string packageCode="")
        {
            PackageModel packageInfo = new PackageModel();
            packageInfo.tokenId = tokenInfo.result.Id;
            packageInfo.children = new List<string>();
            packageInfo.children.Add(Sn);
            packageInfo.packageCode = packageCode;
            packageInfo.isDoubleCheck = false;
            packageInfo.packageType = "module";
            
            // The response is kept in the packRsp field, so it holds the most recent call's
            // result.
            packRsp = CalrebexCloudHelp.CallRemoteInterface<object, PackRsp>(packageInfo, "s.pt.dev.package.add", "2.0");
            if (packRsp.success)
            {
                setContent("包装成功", 0, BackgroundColor.DarkOrangeColor);


                return true;
            }
            else
            {
                setContent(packRsp.errorMsg, 0, BackgroundColor.RedColor);

                return false;
            }
        }



        /// <summary>
        /// Needs WorkOrderInfo and CurStationInfo to have been delivered first. Any exception in
        /// the body, including a missing cached object, falls to the catch below.
        /// </summary>
        public bool NewPacking(ref string ErrorMsg)
        {
            try
            {
                NewPackModel newPackModel = new NewPackModel();
                newPackModel.OrderCode = WorkOrderInfo.result.OrderCode;
                newPackModel.PackageCode = WorkOrderInfo.result.PackageCode;
                newPackModel.PackageType = PackageTypeEnum.tape;
                newPackModel.Sn = Sn;
                newPackModel.StationCode = CurStationInfo.Code;

                PackNumInfoRsp packNumInfo = CalrebexCloudHelp.Packing(newPackModel);
                // A null response is reported as a network problem, using the localized theme
                // string.
                if (packNumInfo == null)
                {
                    ErrorMsg = Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork");

                    return false;
                }

                if (packNumInfo.success)
                {
                    // PassAmount stores the all-time packed total as a string, while packageNum
                    // holds the count for the current package.
                    WorkOrderInfo.result.PassAmount = packNumInfo.result.allPackNum.ToString();
                    WorkOrderInfo.PackInfo.packageNum = packNumInfo.result.thisPackNum;

                    // Sent under "WorkOrderInfo", not the "BllWorkOrderInfo" token this class
                    // listens on, so this instance's own handler does not receive it.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");

                    return true;
                }
                else
                {
                    ErrorMsg = packNumInfo.errorMsg;
                    return false;
                }
            }
            catch (Exception exp)
            {
                // The exception is only written to the console, and ErrorMsg keeps whatever value
                // the caller passed in.
                Console.WriteLine(exp);
                return false;
            }
        }
    }
}
