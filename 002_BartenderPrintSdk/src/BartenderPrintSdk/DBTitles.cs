/*
 * Loads a comma-separated header list from the first line of a fixed text file under the
 * application base directory. Each GetDBTitles call rereads the file into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BartenderPrintSdk
{
    public class DBTitles
    {
        public List<string> strandTitleList = new List<string>();
        public static DBTitles GetDBTitles()
        {
            return new DBTitles();
        }
        private DBTitles()
        {
            strandTitleList.Clear();
            string fileStr = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "headTitle\\标签绑定数据标准头.txt";
            var titleStr = System.IO.File.ReadLines(fileStr).FirstOrDefault();
            strandTitleList = titleStr.Split(',').ToList<string>();
        }
    }
}
