// Stand-in for a WiFi or Linux module being upgraded (005 UpgradeCollection): the device side of the frame protocol
// 55 AA | version | cmd | length(2) | data | sum, on the far end of a pty pair or on 127.0.0.1. It keeps the upgrade
// state: the parameters of cmd 14, the chunks of cmd 16, and on cmd 17 checks size and CRC32 before taking the image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Checksum;
using Newtonsoft.Json.Linq;

namespace UpgradeModule
{
    public enum ModuleKind { WiFi, Linux, OldLinux }

    public sealed class UpgradeModuleDevice : IDisposable
    {
        readonly ModuleKind kind;
        readonly TcpListener listener;
        readonly Stream pty;
        readonly Thread thread;
        volatile bool stopped;
        readonly List<byte> received = new List<byte>();
        int size, crc32;

        /// <summary>The image taken by the last successful end of upgrade, null before.</summary>
        public byte[] Firmware { get; private set; }
        /// <summary>Upgrade baud rate the host configured.</summary>
        public int Baud { get; private set; }
        /// <summary>Commands in the order they came.</summary>
        public List<byte> Commands { get; } = new List<byte>();
        /// <summary>TCP port when listening on 127.0.0.1.</summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        UpgradeModuleDevice(ModuleKind kind, Stream pty, TcpListener listener)
        {
            this.kind = kind;
            this.pty = pty;
            this.listener = listener;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        /// <summary>The module on the far end of a pty pair.</summary>
        public static UpgradeModuleDevice OnPty(string far, ModuleKind kind) =>
            new UpgradeModuleDevice(kind, new FileStream(far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1), null);

        /// <summary>The module listening on 127.0.0.1 (ephemeral port).</summary>
        public static UpgradeModuleDevice OnTcp(ModuleKind kind)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return new UpgradeModuleDevice(kind, null, listener);
        }

        void Run()
        {
            try
            {
                if (pty != null)
                    Serve(pty);
                else
                    while (!stopped)
                        using (var client = listener.AcceptTcpClient())
                            Serve(client.GetStream());
            }
            catch (Exception) when (stopped) { }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(Stream stream)
        {
            var buffer = new List<byte>();
            var chunk = new byte[8192];
            int n;
            while (!stopped && (n = stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                buffer.AddRange(new ArraySegment<byte>(chunk, 0, n));
                while (TakeFrame(buffer, out byte version, out byte cmd, out byte[] data))
                {
                    byte[] reply = Answer(cmd, data);
                    var frame = new List<byte> { 0x55, 0xAA, version, cmd, (byte)(reply.Length >> 8), (byte)reply.Length };
                    frame.AddRange(reply);
                    frame.Add(Sum(frame, 2, frame.Count - 2));
                    stream.Write(frame.ToArray(), 0, frame.Count);
                    stream.Flush();
                }
            }
        }

        static byte Sum(List<byte> bytes, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++)
                sum += bytes[i];
            return (byte)sum;
        }

        static bool TakeFrame(List<byte> buffer, out byte version, out byte cmd, out byte[] data)
        {
            version = cmd = 0;
            data = null;
            while (buffer.Count >= 7)
            {
                if (buffer[0] != 0x55 || buffer[1] != 0xAA)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                int length = buffer[4] << 8 | buffer[5];
                if (buffer.Count < 7 + length)
                    return false;
                if (Sum(buffer, 2, 4 + length) != buffer[6 + length])
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                version = buffer[2];
                cmd = buffer[3];
                data = buffer.GetRange(6, length).ToArray();
                buffer.RemoveRange(0, 7 + length);
                return true;
            }
            return false;
        }

        static byte[] Json(object value) => Encoding.UTF8.GetBytes(JObject.FromObject(value).ToString(Newtonsoft.Json.Formatting.None));

        byte[] Answer(byte cmd, byte[] data)
        {
            lock (Commands)
                Commands.Add(cmd);
            switch (cmd)
            {
                case 0:
                    return kind == ModuleKind.Linux
                        ? Json(new { comProtocol = "2.0", deviceType = "linux", writeMac = false, writePskKey = false, homekitType = "" })
                        : new byte[] { 0x01 };
                case 14:
                    var paras = JObject.Parse(Encoding.UTF8.GetString(data));
                    Baud = (int)paras["baud"];
                    crc32 = (int)paras["crc32"];
                    size = (int)paras["size"];
                    received.Clear();
                    return Json(new { ret = true });
                case 15:
                    received.Clear();
                    return kind == ModuleKind.Linux ? Json(new { ret = true, size = -1 }) : Json(new { ret = true });
                case 16:
                    received.AddRange(data);
                    return Json(new { ret = received.Count <= size });
                case 17:
                    var crc = new Crc32();
                    crc.Update(received.ToArray());
                    bool ok = received.Count == size && (int)crc.Value == crc32;
                    if (ok)
                        Firmware = received.ToArray();
                    return Json(new { ret = ok, errCode = ok ? 0 : 1, errMsg = ok ? "" : "size or crc32 mismatch" });
                case 10:
                    return kind == ModuleKind.Linux ? Json(new { ret = true }) : new byte[] { 0x00 };
                default:
                    return Json(new { ret = false, errCode = 2, errMsg = "unknown command" });
            }
        }

        public void Dispose()
        {
            stopped = true;
            listener?.Stop();
            pty?.Dispose();
        }
    }
}
