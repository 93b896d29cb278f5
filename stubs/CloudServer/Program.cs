// Starts the cloud stand-in (see CloudServer.cs): dotnet run --project stubs/CloudServer -- [--port N] [--seed file.json]
using System;
using System.IO;

namespace CloudStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 0;
            using var server = new CloudServer();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--seed")
                    server.Seed(File.ReadAllText(args[i + 1]));
            }
            server.Start(port);
            Console.WriteLine("CALREBEX_CLOUD_URL=" + server.Url);
            server.WaitForShutdown();
        }
    }
}
