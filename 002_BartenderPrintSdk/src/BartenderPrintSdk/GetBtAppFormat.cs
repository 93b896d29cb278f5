/*
 * Drives one BarTender label format through COM. The constructor starts a BarTender application,
 * then Open_BTW opens a .btw file. Paser_Btw either reads the file's named substrings into
 * keyValuePairs, sorted by name, or, when the format has a database connection, makes sure the
 * linked data file exists. Print_Btw writes caller values into matching substrings, including
 * numbered and trimmed variants, then sets the printer, prints and blanks the values it wrote
 * under exact keys. The two test methods print the current values with or without dialogs. Calls
 * must go constructor, Open_BTW, then a print method, because only Open_BTW sets btFormat_all.
 */
using BarTender;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;



namespace BartenderPrintSdk
{
    public class GetBtAppFormat
    {
        /// <summary>
        /// COM application object started in the constructor; every format is opened through its
        /// Formats collection.
        /// </summary>
        private BarTender.Application btApp_all;
        /// <summary>
        /// Format opened by Open_BTW; parsing and all print methods act on it.
        /// </summary>
        private BarTender.Format btFormat_all;
        public string setBtwPath { get; private set; }
        public string printerName { get; set; }
        public string errMessage { get; private set; }
        /// <summary>
        /// Name of a label substring whose value, if present, becomes the separator that changeMAC
        /// inserts into MAC values.
        /// </summary>
        private string macsplitname = "macsplit";
        private string macSplitStr = "";
        /// <summary>
        /// Prefixes taken from substring names before the first '[' are collected here without
        /// duplicates.
        /// </summary>
        private List<string> FrontStr = new List<string>();
        private string DbFileDirPath = "";
        private bool IsDBConnect;
        /// <summary>
        /// Substring names and values parsed from the open format. Print_Btw only writes names
        /// found here. After a format with a database connection is opened, it holds null.
        /// </summary>
        public Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

        
        public GetBtAppFormat(string printername,string btwPath)
        {
            errMessage = "";
            setBtwPath = btwPath;

            printerName = printername;
            try
            {
                // 启动Bartender应用程序访问。 
                if (FrontStr == null || FrontStr.Count == 0)
                    FrontStr.Add("a");
                if (btApp_all == null)
                {
                    // 只启动一次Bartender应用程序
                    btApp_all = new BarTender.Application();
                }
                else
                {
                    if (btFormat_all != null)
                    {
                        btFormat_all.Close(BarTender.BtSaveOptions.btDoNotSaveChanges);
                    }
                    if (btApp_all != null)
                    {
                        btApp_all.Quit(BarTender.BtSaveOptions.btDoNotSaveChanges);
                    }
                    btApp_all = new BarTender.Application();

                }
            }
            catch (Exception k)
            {
                // A failed start leaves btApp_all null and puts the reason in errMessage, which
                // BartenderPrint checks before calling Open_BTW.
                errMessage = "新建bartender失败:" + k.Message;
            }
  
        }


        // 定义打印格式文件，该文件是格式可以自动在程序需要时进行打印，更改内容，保存 
        public bool Open_BTW(string btwPath,ref string errorMess)
        {
            try
            {
                // Refuses to open while BarTender reports a job in progress, and hands the caller
                // a retry message.
                if(btApp_all.IsPrinting)
                {
                    errorMess = "正在打印中，请稍后重试...";
                    return false;
                }

                DbFileDirPath = "";
                errorMess = "";

                // 定义打印格式文件，该文件是格式可以自动在程序需要时进行打印，更改内容，保存 
                btFormat_all = this.btApp_all.Formats.Open(btwPath, true, "");

                // CloseOutFirstFormat is passed as true, so the previously open format is closed.
                // A null result skips parsing but still returns true.
                if (this.btFormat_all != null)
                {
                    bool parsered =false;
                    // Paser_Btw reports success through parsered and leaves its reason in
                    // errorMess. For a database-connected format it returns null, which is stored
                    // as is.
                    keyValuePairs= Paser_Btw(ref errorMess,ref parsered);
                    if (parsered == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only COM errors are caught here; other exceptions reach the caller.
                errorMess = string.Format("btw文件打开失败: {0}\r\n原因: {1}", btwPath, ex.Message);
                return false;
            }
        }
        private Dictionary<string, string> Paser_Btw(ref string errorMess,ref bool  result)
        { // 用来存储具体名称，以及具体数据

            var pairs = new Dictionary<string, string>();
            pairs.Clear();
            // Resets per-file state so that a second Open_BTW does not keep the separator or
            // database flag of the previous file.
            IsDBConnect = false;
            macSplitStr = "";
            result = false;
            if (btFormat_all != null)
            {
                // Serializes parsing on the shared format object.
                lock (btFormat_all)
                {
                    try
                    {
                        // 定义用来存储具体名称的列表
                        List<string> tempItem = new List<string>();
                        // 返回具名字符串的集合，比如：文本对象  
                        NamedSubStrings nodeNameStr = btFormat_all.NamedSubStrings;
                        // 具名数据源，比如数据连接对象之类的，具名数据库
                        Databases databseStr = btFormat_all.Databases;
                        // 得到 databases 的长度
                        int dataBaseCount = databseStr.Count;
                        // 得到 subString 集合的长度
                        int nameStringLen = nodeNameStr.Count;
                        // 判断是否是数据库连接 
                        if (dataBaseCount != 0)
                        {
                            // A format with any database connection is treated as data-driven:
                            // result is true, no substring dictionary is built and null is
                            // returned.
                            IsDBConnect = true;
                            result = true;
                            //获得所连接的数据集路径
                           var  configStr = databseStr.Configuration;
                            Console.WriteLine(configStr);
                            var document = new XmlDocument();
                            document.LoadXml(configStr);
                            var patten = "pathname";
                            Regex regex = new Regex(patten);
                            // Finds the first "pathname" in the XML text and takes what follows up
                            // to the next ';'. For text like pathname = "x.csv"; the steps give =
                            // "x.csv", then "x.csv" after the '=' split and trim, and the quote
                            // split below yields x.csv.
                            var k = regex.Match(document.InnerText).Index;
                            var paths = document.InnerText.Substring(k + patten.Length).Split(';')[0].TrimStart();
                            var paths2 = paths.Split('=')[1].TrimStart();
                            string dbFilePath = paths2;
                            if (paths2.Contains("\""))
                            {
                                dbFilePath = paths2.Split('"')[1].Split('"')[0];
                            }
                            Console.WriteLine(dbFilePath);
                            // When the data file is missing, its folder is created if needed. The
                            // file is then written with one header line, the DBTitles list joined
                            // by commas, in the system default encoding.
                            if (File.Exists(dbFilePath))
                            {
                            }
                            else
                            {
                                Console.WriteLine("本地没有标准头文件，新建：");
                                var dir2 = Path.GetDirectoryName(dbFilePath);

                                if (!Directory.Exists(dir2)) //看文件夹是否存在
                                {
                                    Directory.CreateDirectory(dir2); //不存在则创建文件夹
                                }
                                string name2 = Path.GetFileName(dbFilePath);
                                StreamWriter sw = new StreamWriter(dbFilePath, false, Encoding.Default);
                                sw.WriteLine(string.Join(",", DBTitles.GetDBTitles().strandTitleList.ToArray()));
                                sw.Close();
                            }
                           DbFileDirPath = dbFilePath;
                            //获取具名数据中的macsplit
                            if (nameStringLen != 0)
                            {
                                // COM collection items are indexed from 1 to Count and passed by
                                // reference as boxed objects.
                                for (int i = 1; i <= nameStringLen; i++)
                                {
                                    object num = i;
                                    string subNameString = nodeNameStr.Item(ref num).Name;

                                    // In the database case only the separator is read from the
                                    // substrings; no other substring value is kept.
                                    if (subNameString == macsplitname)
                                    {
                                        macSplitStr = nodeNameStr.Item(ref num).Value;
                                    }
                                }
                            }

                            return null;
                        }
                        // 没有数据连接的默认逻辑
                        else if (nameStringLen != 0)
                        {

                            for (int i = 1; i <= nameStringLen; i++)
                            {
                                object num = i;
                                string subNameString = nodeNameStr.Item(ref num).Name;
                                string subvalue = nodeNameStr.Item(ref num).Value;
                                var subType = nodeNameStr.Item(ref num).Type;
                                if (subNameString.Contains("["))
                                {
                                    if (!FrontStr.Contains(subNameString.Split('[')[0]))
                                        FrontStr.Add(subNameString.Split('[')[0]);
                                }
                                // Dictionary.Add throws on a repeated name, and the catch below
                                // turns that into a parse failure.
                                pairs.Add(subNameString, subvalue);
                                if (subNameString == macsplitname)
                                {
                                    macSplitStr = nodeNameStr.Item(ref num).Value;
                                }
                            }
                            // The returned copy is ordered by key, so callers see the names
                            // alphabetically.
                            var sortedPairs = pairs.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
                            result = true;
                            return sortedPairs;
                        }
                        else
                        {
                            // A format with neither a database nor named substrings fails with a
                            // message.
                            result = false;
                            errorMess = "没有可用的具名数据源或者可连接的数据库设置";
                        }
                    }
                    catch (Exception k)
                    {
                        result = false;
                        errorMess = "文件解析失败：" + k.Message;
                    }
                }

            }
            // Reached only on failure paths, returning an empty or partly filled dictionary with
            // result false.
            return pairs;
        }

        // 命名的部件和数据值

        public bool Print_Btw(string printer, Dictionary<string, string> jsonDic,ref string errorMess)
        {


            try
             {

                foreach (KeyValuePair<string, string> pair in jsonDic)
                {
                    // An exact name gets the first comma-separated part of the value, reformatted
                    // by changeMAC when the key contains "mac" in any case; for example "aa,bb"
                    // writes "aa".
                    if (keyValuePairs.ContainsKey(pair.Key))
                    {
                        var myvalue = pair.Value;
                        if(pair.Value.Contains(","))
                        {
                            myvalue = pair.Value.Split(',')[0];
                        }
                        if(pair.Key.ToLower().Contains("mac"))
                        {
                            myvalue = changeMAC(myvalue);
                        }
                        btFormat_all.SetNamedSubStringValue(pair.Key, myvalue);
                    }
                    // Every other parsed name that starts with the key is a derived field, and its
                    // remainder after the key decides the value. With key sn and value
                    // "abc123,def456", sn1 gets abc123 and sn2 gets def456.
                    var matchKeys = keyValuePairs.Keys.Where(k => k.StartsWith(pair.Key) && k != pair.Key).ToList();
                    if (matchKeys!=null && matchKeys.Count>0)
                    {
                        foreach(var ss in matchKeys)
                        {
                            var myitem = ss.Replace(pair.Key, "");
                            var len = 0;
                            var issuccess = int.TryParse(myitem, out len);
                            // A positive number n picks the n-th comma-separated part. If there
                            // are fewer parts, the whole value is kept.
                            if (issuccess && len>0)
                            {
                                var myvalue = pair.Value;
                                if (pair.Value.Contains(","))
                                {
                                    var myvalues = pair.Value.Split(',');
                                    if (myvalues != null && myvalues.Length >= len)
                                        myvalue = myvalues[len - 1];
                                }
                                if (pair.Key.ToLower().Contains("mac"))
                                {
                                    myvalue = changeMAC(myvalue);
                                }
                                btFormat_all.SetNamedSubStringValue(ss, myvalue);
                            }
                            else
                            {
                                // Other suffixes work on the first part, uppercased, and are split
                                // on '_', so the first split part is empty.
                                var myvalue = pair.Value.Contains(",") ? pair.Value.Split(',')[0].ToUpper() : pair.Value.ToUpper();
                                var trimmy = myitem.Split('_');
                                if(trimmy!=null)
                                {
                                    
                                    // Two parts mean _R<n> keeps the last n characters and _L<n>
                                    // the first n; for example sn_R4 on ABC123 gives C123. Any
                                    // other two-part suffix, or an n beyond the length, writes the
                                    // uppercased value unchanged.
                                    if (trimmy.Length == 2)
                                    {
                                        if (trimmy[1].StartsWith("R"))
                                        {
                                            var subst = trimmy[1].Split('R')[1];
                                            int sublen = 0;
                                            issuccess = int.TryParse(subst, out sublen);
                                            if (issuccess && sublen!=0 && sublen<=myvalue.Length)
                                            {
                                                myvalue = myvalue.Substring(myvalue.Length - sublen, sublen);
                                            }
                                        }
                                        else if (trimmy[1].StartsWith("L"))
                                        {
                                            var subst = trimmy[1].Split('L')[1];
                                            int sublen = 0;
                                            issuccess = int.TryParse(subst, out sublen);
                                            if (issuccess && sublen != 0 && sublen <= myvalue.Length)
                                            {
                                                myvalue = myvalue.Substring(0, sublen);
                                            }
                                        }
                                        btFormat_all.SetNamedSubStringValue(ss, myvalue);
                                    }
                                    else if (trimmy.Length == 3)
                                    {
                                        // Three parts are _start_end, a zero-based start and an
                                        // exclusive end: sn_2_6 on ABC123 gives C123. An invalid
                                        // range writes nothing.
                                        int start = 0, end = 0;
                                        var success1 = int.TryParse(trimmy[1], out start);
                                        var success2 = int.TryParse(trimmy[2], out end);
                                        if (success1 & success2 && start < end && end <= myvalue.Length)
                                        {
                                            myvalue = myvalue.Substring(start, end - start);
                                            btFormat_all.SetNamedSubStringValue(ss, myvalue);
                                        }
                                    }

                                    
                                }
                            }
                        }
                    }
                 }
                 try
                 {

                    printerName = printer;
                    // The printer is assigned on every call, just before printing.
                    btFormat_all.Printer = printerName;


                    // Success is decided only by whether PrintOut throws; its integer result is
                    // not checked.
                    int printResult = btFormat_all.PrintOut(false, false);
                    errorMess = "";
                    // After printing, each exactly matching key is blanked in both the format and
                    // keyValuePairs so its value does not carry into the next print. Derived
                    // fields keep their values, and errors while blanking are ignored.
                    foreach (KeyValuePair<string, string> pair in jsonDic)
                    {
                        try
                        {
                            if (keyValuePairs.ContainsKey(pair.Key))
                            {
                                keyValuePairs[pair.Key] = "";
                                btFormat_all.SetNamedSubStringValue(pair.Key, "");
                            }
                        }
                        catch(Exception)
                        { }
                    }
                    return true;

                 }
                catch (Exception bf)
                {
                    // A failed print does the same blanking and returns the exception message.
                    errorMess = bf.Message;
                    foreach (KeyValuePair<string, string> pair in jsonDic)
                    {
                        try
                        {
                            if (keyValuePairs.ContainsKey(pair.Key))
                            {
                                keyValuePairs[pair.Key] = "";
                                btFormat_all.SetNamedSubStringValue(pair.Key, "");
                            }
                        }
                        catch (Exception)
                        { }
                    }
                    return false;
                }

             }
            catch (Exception er)
            {
                // Errors while setting values land here; the same blanking runs before returning
                // false.
                errorMess = "打印异常：" + jsonDic + "\r\n" + er.Message;
                foreach (KeyValuePair<string, string> pair in jsonDic)
                {
                    try
                    {
                        if (keyValuePairs.ContainsKey(pair.Key))
                        {
                            keyValuePairs[pair.Key] = "";
                            btFormat_all.SetNamedSubStringValue(pair.Key, "");
                        }
                    }
                    catch (Exception)
                    { }
                }
                return false;
            }
        }

        /// <summary>
        /// Prints the current substring values with BarTender's status window and the system print
        /// dialog shown.
        /// </summary>
        public bool Print_Btw_Test(string printer, ref string retstr)
        {
            try
            {

                printerName = printer;
                btFormat_all.Printer = printerName;


                btFormat_all.PrintOut(true, true);
                retstr = "";
                return true;
            }
            catch (Exception bf)
            {
                retstr = bf.Message;
                return false;
            }
        }

        /// <summary>
        /// Prints the current values with no window. BartenderPrint uses this method when no values
        /// are given.
        /// </summary>
        public bool Print_Btw_Test_Noshow(string printer,ref string retstr)
        {


            try
            {

                printerName = printer;
                btFormat_all.Printer = printerName;
                // AutoPrintAgain is set on both the format and its print setup, and stays set for
                // later prints on this format.
                btFormat_all.AutoPrintAgain = true;
                btFormat_all.PrintSetup.AutoPrintAgain = true;
                btFormat_all.PrintOut(false, false);
                retstr = "";
                return true;
            }
            catch (Exception bf)
            {
                retstr = bf.Message;
                return false;
            }
        }

        /// <summary>
        /// When a separator is known, it is inserted after every two characters, stepping 3 for a
        /// one-character separator, and the result is uppercased. With ":" the value aabbccddeeff
        /// gives AA:BB:CC:DD:EE:FF; without a separator only the case changes.
        /// </summary>
        private string changeMAC(string mac)
        {
            if(macSplitStr!="")
            {
                for(int i=2;i< mac.Length;i= i+3)
                {
                    mac = mac.Insert(i,macSplitStr);
                }
            }
            return mac.ToUpper();
        }

    }
}
