/*
 * Looks up the local default print queue name through System.Printing. The name, or the failure
 * reason, is stored in static properties that BartenderPrint reads right after calling
 * GetDefaultPrinterName.
 */
using System;
using System.Collections.Generic;
using System.Printing;

namespace BartenderPrintSdk
{
    public class GetDefaultPrinter
    {
        
        public static string  DefaultPrinterName
        {
            get;set;
        }
        public static string  printerError
        {
            get;set;
        }

        public static void GetDefaultPrinterName()
        {
            try
            {
                // Both results are cleared first, so after a failure DefaultPrinterName is empty,
                // which BartenderPrint treats as having no printer.
                printerError = "";
                DefaultPrinterName = "";
                var server = new System.Printing.PrintServer();
                var queues = server.GetPrintQueues();
                List<string> printerlist = new List<string>();
                foreach (PrintQueue queue in queues)
                {
                    string mystr = queue.Name;
                    printerlist.Add(mystr);
                }

                PrintQueue pq = LocalPrintServer.GetDefaultPrintQueue();
                DefaultPrinterName = pq.Name;
            }
            catch (Exception ex)
            {
                printerError = "获取默认打印机列表失败:" + ex.Message;
            }
        }
    }
}
