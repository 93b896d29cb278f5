/*
 * Keeps one shared BartenderPrint for the current label file. SetBartenderPrint refreshes the
 * default printer name first. Then, under a lock, it reuses the cached instance or builds a new
 * one when the path changes or the last build failed. The private constructor checks the file and
 * the printer, starts a GetBtAppFormat, opens the file and publishes the parsed substring names in
 * the static btwParsDic. PrintBtw prints with the caller's values, or, when none are given, prints
 * the format's current values without dialogs. A setup error is kept and returned instead of
 * printing.
 */
using BarTender;
using System.Collections.Generic;

namespace BartenderPrintSdk
{
    public class BartenderPrint
    {
        static readonly object publock = new object();//定义一个标识确保线程同步
        private static BartenderPrint _BartenderPrint = null;
        private static string btwPath = "";
        private static string defaulPrinter = "";
        private string errmess = "";
        /// <summary>
        /// Shared by all instances and cleared on each rebuild. When parsing returned a dictionary,
        /// this is the same object as the GetBtAppFormat's keyValuePairs, so the blanking Print_Btw
        /// does after printing shows here too.
        /// </summary>
        public static Dictionary<string,string> btwParsDic= new Dictionary<string, string>();
        private GetBtAppFormat getBtAppFormat = null;
        public static BartenderPrint SetBartenderPrint(string btwFilePath)
         {
            GetDefaultPrinter.GetDefaultPrinterName();
            defaulPrinter = GetDefaultPrinter.DefaultPrinterName;
            lock(publock)
            {
                // Every failure path in the constructor empties btwPath. The next call, with any
                // path, then rebuilds and retries instead of reusing a broken instance.
                if (_BartenderPrint == null || string.IsNullOrEmpty(btwPath) || btwPath != btwFilePath)
                {
                    btwPath = btwFilePath;
                    btwParsDic.Clear();
                    _BartenderPrint = new BartenderPrint();
                }
                return _BartenderPrint;
            }
        }

        private BartenderPrint()
        {
            errmess = "";
            if (string.IsNullOrEmpty(btwPath) || !System.IO.File.Exists(btwPath))
            {
                errmess = "文件不存在:" + btwPath;
                btwPath = "";
                return;
            }

            if (string.IsNullOrEmpty(defaulPrinter))
            {
                errmess = "默认打印机:" + GetDefaultPrinter.printerError;
                btwPath = "";
                return;
            }

            getBtAppFormat = new GetBtAppFormat(defaulPrinter,btwPath);
            if (!string.IsNullOrEmpty(getBtAppFormat.errMessage))
            {
                errmess = getBtAppFormat.errMessage;
                btwPath = "";
                return;
            }
            // Open_BTW writes its failure reason straight into errmess through the ref argument.
            bool k= getBtAppFormat.Open_BTW(btwPath, ref errmess);
            if (!k)
            {
                btwPath = "";
                return;
            }

            btwParsDic = getBtAppFormat.keyValuePairs ?? new Dictionary<string, string>();
        }

        public bool PrintBtw(Dictionary<string,string> valuePairs, ref string errmessage)
        {
            // A construction error stays in errmess, so every print on this instance fails with it
            // until SetBartenderPrint rebuilds.
            if (!string.IsNullOrEmpty(errmess))
            {
                errmessage = errmess;
                return false;
            }
            if (getBtAppFormat == null)
            {
                errmessage = errmess;
                return false;
            }
            bool k = false;
            // With no values, the current substring values are printed as they stand, with no
            // status window or dialog.
            if (valuePairs == null || valuePairs.Count == 0)
            {
                k = getBtAppFormat.Print_Btw_Test_Noshow(defaulPrinter, ref errmessage);
            }
            else
            {
                k = getBtAppFormat.Print_Btw(defaulPrinter, valuePairs, ref errmessage);
            }
            errmess = "";
            return k;
        }
    }
}
