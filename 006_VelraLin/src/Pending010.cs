// TEMPORARY, removed when 010 CalrebexCloudIfLib is merged: lets RFbusiness build before the updater is written.
namespace CalrebexCloudIfLib
{
    using System.Collections.Generic;

    public class SoftwareVerUpgradeRspParas
    {
        public Result result { get; set; }

        public class Result
        {
            public List<EldaVex.ItestdataFileInfo> fileList { get; set; }
        }
    }
}

namespace CalrebexRFupdate
{
    using System;
    using System.Collections.Generic;

    using CalrebexCloudIfLib;

    public class RFupdate
    {
        public void DownloadItestCustomPackage(string name) { throw new NotImplementedException(); }

        public List<SoftwareVerUpgradeRspParas> CheckVertion(string path, string caption) { throw new NotImplementedException(); }

        public void UpdateTask(List<SoftwareVerUpgradeRspParas> list) { throw new NotImplementedException(); }
    }
}
