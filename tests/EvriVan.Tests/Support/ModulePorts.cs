using System;
using System.Collections.Generic;
using System.Linq;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer;
using Stubs.Modules;
using Xunit;

namespace EvriVan.Tests.Support
{
    /// <summary>
    /// Module stand-ins on socat pty pairs and the servers that talk to them; Dispose stops them all. The first
    /// request to a fresh stand-in gets <see cref="ColdStart"/> receive retries: on a cold run both ends are still
    /// being compiled.
    /// </summary>
    public sealed class ModulePorts : IDisposable
    {
        /// <summary>Receive retries (of 50 to 100 ms) for the first request to a freshly started stand-in.</summary>
        public const int ColdStart = 100;

        readonly List<IDisposable> open = new List<IDisposable>();

        /// <summary>A pty pair linked at <paramref name="port"/>, the module (if any) answering on its far end; returns the near path.</summary>
        public string Pty(string port, ModuleStandIn module)
        {
            var pty = new SocatPty(port);
            open.Add(pty);
            if (module != null)
            {
                module.OpenSerial(pty.Far);
                open.Add(module);
            }
            return pty.Near;
        }

        /// <summary>Builds the server as 008's Connect&lt;T&gt; does (serial port, baud rate) and starts it.</summary>
        public T Connect<T>(string port, ModuleStandIn module) where T : ComServerBase, new()
        {
            T server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = Pty(port, module), BaudRate = 115200 }).Build<T>();
            Assert.True(server.Start());
            open.Add(new Stop(server));
            return server;
        }

        sealed class Stop : IDisposable
        {
            readonly ICommunicationServer server;
            public Stop(ICommunicationServer server) { this.server = server; }
            public void Dispose() => server.Stop();
        }

        public void Dispose()
        {
            foreach (IDisposable d in Enumerable.Reverse(open))
                d.Dispose();
        }
    }
}
