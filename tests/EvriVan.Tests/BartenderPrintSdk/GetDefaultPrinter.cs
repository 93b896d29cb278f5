// Test stand-in for 002's GetDefaultPrinter.cs, which reads the Windows print queues through System.Printing
// (Windows only). The default printer is Printer; "" stands for no default printer.
namespace BartenderPrintSdk
{
    public class GetDefaultPrinter
    {
        public static string Printer = "Label printer";
        public static string DefaultPrinterName { get; set; }
        public static string printerError { get; set; }

        public static void GetDefaultPrinterName()
        {
            DefaultPrinterName = Printer;
            printerError = Printer == "" ? "no default printer" : "";
        }
    }
}
