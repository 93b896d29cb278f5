using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EvriVan.Tests.Support
{
    /// <summary>
    /// A pseudo-terminal pair made by socat: the code under test opens <see cref="Near"/> (e.g. "COM5" in the
    /// working directory), a device stand-in opens <see cref="Far"/>.
    /// </summary>
    public sealed class SocatPty : IDisposable
    {
        readonly Process process;
        public string Near { get; }
        public string Far { get; }

        public SocatPty(string near, string far = null)
        {
            Near = Path.GetFullPath(near);
            Far = Path.GetFullPath(far ?? near + ".far");
            File.Delete(Near);
            File.Delete(Far);
            process = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={Near} pty,raw,echo=0,link={Far}") { UseShellExecute = false });
            for (int i = 0; i < 200 && !(File.Exists(Near) && File.Exists(Far)); i++)
                Thread.Sleep(10);
            if (!File.Exists(Near) || !File.Exists(Far))
                throw new InvalidOperationException("socat made no pty pair");
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(2000); } catch (Exception) { }
            File.Delete(Near);
            File.Delete(Far);
        }
    }
}
