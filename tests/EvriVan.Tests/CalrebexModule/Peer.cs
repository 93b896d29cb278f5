using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer;

namespace EvriVan.Tests.CalrebexModule
{
    /// <summary>The caller's server type, as 008's ZigbeeComServer/SubGComServer derive it.</summary>
    public class ModuleServer : ComServerBase { }

    public class MacRsp
    {
        public bool ret { get; set; }
        public string mac { get; set; }
    }

    /// <summary>The module end of a test: reads requests and writes replies in the 55 AA framing, built here by hand.</summary>
    static class Peer
    {
        /// <summary>55 AA | 00 | cmd | length (2, high byte first) | [01 sub(2)] data | sum of the bytes after the header.</summary>
        public static byte[] Frame(byte cmd, string json, byte[] sub = null, int sumDelta = 0)
        {
            return Frame(cmd, json == null ? new byte[0] : Encoding.UTF8.GetBytes(json), sub, sumDelta);
        }

        public static byte[] Frame(byte cmd, byte[] data, byte[] sub = null, int sumDelta = 0)
        {
            byte[] body = sub == null ? data : new byte[] { 1 }.Concat(sub).Concat(data).ToArray();
            var frame = new List<byte> { 0x55, 0xAA, 0x00, cmd, (byte)(body.Length >> 8), (byte)body.Length };
            frame.AddRange(body);
            frame.Add((byte)(frame.Skip(2).Sum(b => b) + sumDelta));
            return frame.ToArray();
        }

        public static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        /// <summary>Reads one request frame (header, length, body, checksum).</summary>
        public static byte[] ReadFrame(Stream stream)
        {
            byte[] head = Read(stream, 6);
            return head.Concat(Read(stream, (head[4] << 8 | head[5]) + 1)).ToArray();
        }
    }
}
