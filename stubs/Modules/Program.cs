// Stand-in for a module, run by hand: `dotnet run --project stubs/Modules -- wifi COM20` makes a pty pair with
// socat, links COM20 (what the program opens) in the working directory and answers as a module of that family
// (wifi, android, linux, zigbee, ble) on the far end; `-- android tcp:47200` listens on 127.0.0.1:47200 instead.
// Enter ends.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Stubs.Modules
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string family = args.Length > 0 ? args[0] : "wifi";
            string where = args.Length > 1 ? args[1] : "COM20";
            using ModuleStandIn module = family == "zigbee" ? new ZigbeeModule()
                : family == "ble" ? new BleModule()
                : new WiFiModule { Family = family == "android" ? WiFiFamily.Android : family == "linux" ? WiFiFamily.Linux : WiFiFamily.WiFi };
            Process socat = null;
            if (where.StartsWith("tcp:"))
                module.ListenTcp(int.Parse(where.Substring(4)));
            else
            {
                string near = Path.GetFullPath(where), far = near + ".far";
                socat = Process.Start("socat", $"pty,raw,echo=0,link={near} pty,raw,echo=0,link={far}");
                for (int i = 0; i < 200 && !File.Exists(far); i++)
                    Thread.Sleep(10);
                module.OpenSerial(far);
            }
            Console.WriteLine($"{family} module on {where}; Enter ends");
            Console.ReadLine();
            socat?.Kill();
            return 0;
        }
    }
}
