// Stand-in for the IoT modules on the production line (devices, not software): the base that
// carries the 55 AA frame protocol over the far end of a socat pty pair or a 127.0.0.1 TCP port.
// Frame: header(2) | version(1) | cmd(1) | length(2, big-endian) | data | sum(1), the sum being the
// low byte of the sum of the bytes from version to the end of data. Bytes that are not a frame (e.g. the 0D 0A after a
// Zigbee frame) are skipped. A family answers each command from its own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Modules
{
    public abstract class ModuleStandIn : IDisposable
    {
        readonly byte[] header;
        volatile bool running = true;
        SerialPort serial;
        TcpListener listener;
        TcpClient client;
        Thread thread;
        readonly List<byte> buffer = new List<byte>();

        /// <summary>In test mode the module answers every command; outside it only the test-mode command.</summary>
        public bool InTestMode { get; protected set; }
        /// <summary>False: the module never answers the test-mode command (e.g. wrong firmware).</summary>
        public bool EntersTestMode { get; set; } = true;
        /// <summary>True: writes are acknowledged but not kept (a faulty flash), so read-backs differ.</summary>
        public bool FlashFaulty { get; set; }
        /// <summary>Commands received, in order.</summary>
        public List<byte> Received { get; } = new List<byte>();

        protected ModuleStandIn(byte[] header)
        {
            this.header = header;
        }

        /// <summary>Answers on the far end of a pty pair (the path socat linked).</summary>
        public void OpenSerial(string farPath)
        {
            running = true;
            serial = new SerialPort(farPath, 115200) { ReadTimeout = 50 };
            serial.Open();
            thread = new Thread(() =>
            {
                byte[] chunk = new byte[4096];
                while (running)
                {
                    int n;
                    try { n = serial.Read(chunk, 0, chunk.Length); }
                    catch (TimeoutException) { continue; }
                    catch (Exception) { return; }
                    Feed(chunk, n, reply => serial.Write(reply, 0, reply.Length));
                }
            }) { IsBackground = true };
            thread.Start();
        }

        /// <summary>Listens on 127.0.0.1 (port 0: any free port) and returns the port; one client at a time.</summary>
        public int ListenTcp(int port = 0)
        {
            running = true;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            thread = new Thread(() =>
            {
                byte[] chunk = new byte[4096];
                while (running)
                {
                    try
                    {
                        using (client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            lock (buffer) buffer.Clear();
                            int n;
                            while (running && (n = stream.Read(chunk, 0, chunk.Length)) > 0)
                                Feed(chunk, n, reply => stream.Write(reply, 0, reply.Length));
                        }
                    }
                    catch (Exception) { if (!running) return; }
                }
            }) { IsBackground = true };
            thread.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        void Feed(byte[] chunk, int n, Action<byte[]> send)
        {
            lock (buffer)
            {
                for (int i = 0; i < n; i++) buffer.Add(chunk[i]);
                while (true)
                {
                    int start = IndexOfHeader();
                    if (start < 0) { buffer.RemoveRange(0, Math.Max(0, buffer.Count - 1)); return; }
                    buffer.RemoveRange(0, start);
                    if (buffer.Count < 7) return;
                    int length = (buffer[4] << 8) | buffer[5];
                    if (buffer.Count < 7 + length) return;
                    byte[] frame = buffer.GetRange(0, 7 + length).ToArray();
                    if (Sum(frame, 6 + length) != frame[6 + length])
                    {
                        buffer.RemoveRange(0, 2);
                        continue;
                    }
                    buffer.RemoveRange(0, 7 + length);
                    byte cmd = frame[3];
                    byte[] data = new byte[length];
                    Array.Copy(frame, 6, data, 0, length);
                    Received.Add(cmd);
                    byte[] answer = null;
                    if (cmd == TestModeCommand ? EntersTestMode : InTestMode)
                        answer = Answer(cmd, data);
                    if (answer != null)
                        send(Build(frame[2], cmd, answer));
                }
            }
        }

        int IndexOfHeader()
        {
            for (int i = 0; i + 1 < buffer.Count; i++)
                if (buffer[i] == header[0] && buffer[i + 1] == header[1]) return i;
            return -1;
        }

        static byte Sum(byte[] bytes, int count)
        {
            int sum = 0;
            for (int i = 2; i < count; i++) sum += bytes[i];
            return (byte)sum;
        }

        byte[] Build(byte version, byte cmd, byte[] data)
        {
            byte[] frame = new byte[7 + data.Length];
            frame[0] = header[0];
            frame[1] = header[1];
            frame[2] = version;
            frame[3] = cmd;
            frame[4] = (byte)(data.Length >> 8);
            frame[5] = (byte)data.Length;
            Array.Copy(data, 0, frame, 6, data.Length);
            frame[6 + data.Length] = Sum(frame, 6 + data.Length);
            return frame;
        }

        protected virtual byte TestModeCommand => 0x00;

        /// <summary>The reply's data for a command, or null for no reply.</summary>
        protected abstract byte[] Answer(byte cmd, byte[] data);

        protected static JObject Json(byte[] data) => JObject.Parse(Encoding.UTF8.GetString(data));
        protected static byte[] Bytes(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        // ---- state shared by the families: the production config (7/8 or 3/4) and the general config area (28) ----

        /// <summary>Production config as last written (auzkey, uuid, pid, mac, ...).</summary>
        public JObject Config { get; } = new JObject();
        /// <summary>General config area: key to stored value.</summary>
        public Dictionary<string, string> ConfigArea { get; } = new Dictionary<string, string>();
        readonly Dictionary<string, char[]> partitions = new Dictionary<string, char[]>();

        protected byte[] SetConfig(byte[] data)
        {
            if (!FlashFaulty) Config.Merge(Json(data));
            return Bytes(new { ret = true });
        }

        /// <summary>General config area; the request's "type" is the operation (write once, partition start/data/finish, read once, read CRC32).</summary>
        protected byte[] GeneralConfig(byte[] data)
        {
            JObject req = Json(data);
            string key = (string)req["key"];
            switch ((int)req["type"])
            {
                case 0:
                    if (!FlashFaulty) ConfigArea[key] = (string)req["value"];
                    return Bytes(new { ret = true });
                case 1:
                    partitions[key] = new char[(int)req["size"]];
                    return Bytes(new { ret = true });
                case 2:
                    {
                        string value = (string)req["value"];
                        int offset = (int)req["offset"];
                        bool ok = partitions.TryGetValue(key, out char[] part) && offset + value.Length <= part.Length;
                        if (ok) value.CopyTo(0, part, offset, value.Length);
                        return Bytes(new { ret = ok });
                    }
                case 3:
                    {
                        bool ok = partitions.TryGetValue(key, out char[] part) && (int)Crc32(Encoding.UTF8.GetBytes(part)) == (int)req["crc32"];
                        if (ok && !FlashFaulty) ConfigArea[key] = new string(part);
                        partitions.Remove(key);
                        return Bytes(new { ret = ok });
                    }
                case 4:
                    return Bytes(new { ret = ConfigArea.ContainsKey(key), value = ConfigArea.GetValueOrDefault(key) });
                default:
                    return Bytes(new { ret = ConfigArea.ContainsKey(key), crc32 = ConfigArea.ContainsKey(key) ? (int)Crc32(Encoding.UTF8.GetBytes(ConfigArea[key])) : 0 });
            }
        }

        /// <summary>CRC-32 (IEEE 802.3, reflected, as zip uses).</summary>
        public static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        public void Dispose()
        {
            running = false;
            try { listener?.Stop(); client?.Close(); } catch (Exception) { }
            try { serial?.Close(); } catch (Exception) { }
            thread?.Join(1000);
        }
    }
}
