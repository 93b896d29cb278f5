// Stand-in for the tooling (pin) board, run by hand: `dotnet run --project stubs/PinBoard -- COM5` makes a pty pair
// with socat, links COM5 (what the program opens) in the working directory, and answers on the far end until
// Enter is pressed.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PinBoard
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string near = Path.GetFullPath(args.Length > 0 ? args[0] : "COM5");
            string far = near + ".far";
            using Process socat = Process.Start("socat", $"pty,raw,echo=0,link={near} pty,raw,echo=0,link={far}");
            for (int i = 0; i < 200 && !File.Exists(far); i++)
                Thread.Sleep(10);
            using (var board = new PinBoardDevice(far))
            {
                Console.WriteLine($"pin board on {near}; Enter ends");
                Console.ReadLine();
            }
            socat.Kill();
            return 0;
        }
    }
}
