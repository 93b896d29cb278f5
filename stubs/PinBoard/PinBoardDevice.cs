// Stand-in for the tooling (pin) board, a device: it opens the far end of a pty pair and answers the frames that
// Automatic_transfer_board.CalrebexAutomaticBoard sends (77 AA 00 | cmd | lenH lenL | JSON | sum8), keeping the
// configured pins and each pin's level so that what the code sets can be read back.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PinBoard
{
    public class PinBoardDevice : IDisposable
    {
        const byte SetIO = 0x01, SetCommand = 0x02;
        readonly SerialPort port;
        readonly Thread reader;
        readonly List<byte> buffer = new List<byte>();
        readonly object gate = new object();
        volatile bool running = true;
        readonly HashSet<string> pins = new HashSet<string>();
        readonly Dictionary<string, int> levels = new Dictionary<string, int>();

        /// <summary>Number of frames answered so far.</summary>
        public int Frames { get; private set; }

        public PinBoardDevice(string farPath)
        {
            port = new SerialPort(farPath, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 50 };
            port.Open();
            reader = new Thread(Run) { IsBackground = true };
            reader.Start();
        }

        /// <summary>The pins named by the last configuration, e.g. "A5", "B12".</summary>
        public IReadOnlyCollection<string> Pins { get { lock (gate) return pins.ToList(); } }

        /// <summary>The level last set on a pin: 0, 1, or -1 when never set.</summary>
        public int Level(string pin)
        {
            lock (gate) return levels.TryGetValue(pin, out int v) ? v : -1;
        }

        void Run()
        {
            byte[] chunk = new byte[256];
            while (running)
            {
                int n;
                try { n = port.Read(chunk, 0, chunk.Length); }
                catch (TimeoutException) { continue; }
                catch (Exception) { if (!running) return; Thread.Sleep(10); continue; }
                buffer.AddRange(chunk.Take(n));
                byte[] frame;
                while ((frame = NextFrame()) != null)
                {
                    byte[] reply = Answer(frame);
                    port.Write(reply, 0, reply.Length);
                    Frames++;
                }
            }
        }

        byte[] NextFrame()
        {
            int start = -1;
            for (int i = 0; i + 2 < buffer.Count; i++)
                if (buffer[i] == 0x77 && buffer[i + 1] == 0xAA && buffer[i + 2] == 0x00) { start = i; break; }
            if (start < 0) { if (buffer.Count > 2) buffer.RemoveRange(0, buffer.Count - 2); return null; }
            buffer.RemoveRange(0, start);
            if (buffer.Count < 6) return null;
            int total = 6 + buffer[4] * 256 + buffer[5] + 1;
            if (buffer.Count < total) return null;
            byte[] frame = buffer.Take(total).ToArray();
            buffer.RemoveRange(0, total);
            return frame;
        }

        byte[] Answer(byte[] frame)
        {
            int sum = frame.Take(frame.Length - 1).Sum(b => b);
            bool ok = (byte)(sum % 256) == frame[frame.Length - 1];
            if (ok)
            {
                string json = Encoding.UTF8.GetString(frame, 6, frame.Length - 7);
                try
                {
                    JObject o = JObject.Parse(json);
                    lock (gate)
                        ok = frame[3] == SetIO ? Configure(o) : frame[3] == SetCommand && Control((string)o["ctrl"]);
                }
                catch (JsonException) { ok = false; }
            }
            return Reply(frame[3], ok);
        }

        bool Configure(JObject o)
        {
            pins.Clear();
            levels.Clear();
            foreach (string group in new[] { "A", "B" })
                if (o[group] is JArray list)
                    foreach (JToken n in list)
                        pins.Add(group + (int)n);
            return pins.Count > 0;
        }

        // "A5-1,A4-0": every pin must be configured and every level 0 or 1, else nothing changes.
        bool Control(string ctrl)
        {
            if (ctrl == null) return false;
            var changes = new List<KeyValuePair<string, int>>();
            foreach (string item in ctrl.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] part = item.Split('-');
                if (part.Length != 2 || !pins.Contains(part[0]) || (part[1] != "0" && part[1] != "1"))
                    return false;
                changes.Add(new KeyValuePair<string, int>(part[0], part[1] == "1" ? 1 : 0));
            }
            foreach (var c in changes)
                levels[c.Key] = c.Value;
            return true;
        }

        static byte[] Reply(byte cmd, bool ok)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { ret = ok ? "true" : "false" }));
            var reply = new List<byte> { 0x77, 0xAA, 0x00, cmd, (byte)(data.Length / 256), (byte)(data.Length % 256) };
            reply.AddRange(data);
            reply.Add((byte)(reply.Sum(b => b) % 256));
            return reply.ToArray();
        }

        public void Dispose()
        {
            running = false;
            reader.Join(1000);
            port.Close();
        }
    }
}
