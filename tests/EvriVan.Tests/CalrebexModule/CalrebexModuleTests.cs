/*
 * Tests the frame communication servers that CommunicationServerBuilder builds over a
 * pseudo-terminal serial link, a TCP client to a loopback listener, and a TCP server. In each test
 * a background task plays the module end, reading requests and writing replies with the Peer
 * helpers while the test thread calls SendData or the frame handler. The request tests show the
 * server sifting one reply out of a stream that also holds noise, replies to other commands or
 * sub-commands, and bad checksums. Retry counts bound how long it waits. The attribute frame
 * classes are laid out by FrameFormat index, and their checksum getters are computed from the
 * other fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Util;
using EvriVan.Tests.Support;
using Xunit;

namespace EvriVan.Tests.CalrebexModule
{
    /// <summary>
    /// Reply body for the multi-frame test, filled from JSON such as {"k":3}.
    /// </summary>
    public class KeyRsp
    {
        public int k { get; set; }
    }

    /// <summary>Declared like 008's ZigbeeFrame: header, sum over the check range, CR LF trailer.</summary>
    public class ZigbeeLikeFrame
    {
        [FrameFormat(FieldType = FrameFieldType.Header, FieldIndex = 0, Length = 2)] public byte[] Header { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 1)] public byte[] Version { get; set; }
        [FrameFormat(FieldIndex = 2, Length = 1)] public byte[] CMD { get; set; }
        [FrameFormat(FieldIndex = 3, Length = 2)] public byte[] DataLength { get; set; }
        /// <summary>
        /// Data takes its length from the DataLength field, so DataLength 00 02 makes Data two
        /// bytes long.
        /// </summary>
        [FrameFormat(FieldIndex = 4, LengthBy = "DataLength")] public byte[] Data { get; set; }
        [FrameFormat(FieldType = FrameFieldType.CheckBit, FieldIndex = 5, Length = 1)]
        public byte[] CheckBit
        {
            get
            {
                // The checksum has no setter and is recomputed on every read. In the test request
                // the check range sums 00+02+00+02+10+20 = 0x34, which is Version through Data
                // without the header.
                List<byte> bytes = CommunicationHelper.ConvertFrameToBytes(this, FrameFieldType.CheckRange);
                return new byte[] { CommunicationHelper.Sumcheck(bytes.ToArray(), bytes.Count) };
            }
        }
        /// <summary>
        /// The trailer is typed CheckBit as well; it holds 0D 0A in both request and reply.
        /// </summary>
        [FrameFormat(FieldType = FrameFieldType.CheckBit, FieldIndex = 6, Length = 2)] public byte[] Enter { get; set; }
    }

    /// <summary>Declared like 008's SubGFrame: constant header, actual-check fields, sum over NotHCCC.</summary>
    public class SubGLikeFrame
    {
        [FrameFormat(FieldIndex = 0, Length = 2, FieldType = FrameFieldType.Constant)] public byte[] Header { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 1)] public byte[] CMD { get; set; }
        [FrameFormat(FieldIndex = 2, Length = 1, FieldType = FrameFieldType.ActualCheck)]
        public byte[] CheckBit
        {
            get
            {
                // With Header 55 AA, CMD 21 and Enter 0D 0A this getter returns 21, so here the
                // NotHCCC range sums only CMD.
                List<byte> bytes = CommunicationHelper.ConvertFrameToBytes(this, FrameFieldType.NotHCCC);
                return new byte[] { CommunicationHelper.Sumcheck(bytes.ToArray(), bytes.Count) };
            }
        }
        [FrameFormat(FieldIndex = 3, Length = 2, FieldType = FrameFieldType.ActualCheck)] public byte[] Enter { get; set; }
    }

    /// <summary>Declared like the packing machine's frame that 008 registers on its TCP server.</summary>
    public class VisionFrame
    {
        /// <summary>
        /// No checksum or trailer: a frame ends after DataLength bytes of Data.
        /// </summary>
        [FrameFormat(FieldType = FrameFieldType.Header, FieldIndex = 0, Length = 2)] public byte[] Header { get; set; }
        [FrameFormat(FieldIndex = 1, Length = 2)] public byte[] DataLength { get; set; }
        [FrameFormat(FieldIndex = 2, LengthBy = "DataLength")] public byte[] Data { get; set; }
    }

    public class CalrebexModuleTests
    {
        /// <summary>
        /// Shared first two bytes of every frame built or matched in these tests.
        /// </summary>
        static readonly byte[] Header = { 0x55, 0xAA };

        /// <summary>
        /// Builds raw frame bytes by hand. A 7-byte text such as {"a":1} gives 2 header + 2 length
        /// + 7 data = 11 bytes.
        /// </summary>
        static byte[] Vision(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Header.Concat(CommunicationHelper.CalculateLength(data.Length, 2)).Concat(data).ToArray();
        }

        [Fact]
        public void SerialRequestGetsItsReplyAndFailsWithoutOne()
        {
            using var pty = new SocatPty("COM10");
            using var far = new SerialPort(pty.Far, 115200) { ReadTimeout = 3000 };
            far.Open();
            // The server opens the port by the name COM10, while the test opens the pty's far end
            // as the module.
            var server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = "COM10", BaudRate = 115200 }).Build<ModuleServer>();
            var log = new ConcurrentQueue<ComLogInfo>();
            server.ServerLogEvent += (s, info) => log.Enqueue(info);
            Assert.True(server.Start());
            // The device reads exactly one request, then sends all replies in a single write, so
            // the server has to split and sift them itself.
            var device = Task.Run(() =>
            {
                byte[] request = Peer.ReadFrame(far.BaseStream);
                // Line noise, a reply to another command and one with a bad checksum come before the reply.
                byte[] replies = new byte[] { 0x0D, 0x0A }
                    .Concat(Peer.Frame(0x01, "{\"ret\":false,\"mac\":\"other\"}"))
                    .Concat(Peer.Frame(0x09, "{\"ret\":true,\"mac\":\"bad\"}", sumDelta: 1))
                    .Concat(Peer.Frame(0x09, "{\"ret\":true,\"mac\":\"A1B2\"}")).ToArray();
                far.Write(replies, 0, replies.Length);
                return request;
            });

            // The anonymous object goes out as JSON, {"sn":"X"}, as the next assert checks; only
            // the last frame, with command 09 and a good sum, is taken.
            Assert.True(server.SendData(0x09, new { sn = "X" }, out MacRsp rsp, 20, 100));
            Assert.Equal(Peer.Frame(0x09, "{\"sn\":\"X\"}"), device.Result);
            Assert.Equal("A1B2", rsp.mac);
            // The server log records a SEND whose bytes equal the request the device actually
            // read.
            Assert.Contains(log, i => i.OpType == OperateType.SEND && i.Data.SequenceEqual(device.Result));
            Assert.Contains(log, i => i.OpType == OperateType.RECEIVE);

            // The device task has finished, so nothing answers and the call returns false once its
            // retries run out.
            Assert.False(server.SendData(0x09, (byte)1, out rsp, 3, 50));
            Assert.True(server.Stop());
            Assert.False(server.ConnectEntity.IsOpen);
            // After Stop the port is closed, and SendData reports false rather than sending.
            Assert.False(server.SendData(0x09, (byte)1, out rsp, 3, 50));
        }

        [Fact]
        public void TcpClientRequestAndExtendedRequest()
        {
            // Port 0 lets the system pick a free port; the server is the TCP client here and
            // connects on Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = new CommunicationServerBuilder().UseTCPClient(new TCPClientParas { HostName = "127.0.0.1", Port = port }).Build<ModuleServer>();
            Assert.True(server.Start());
            // Accepted only after Start, because Start is what makes the connection.
            using var peer = listener.AcceptTcpClient();
            var stream = peer.GetStream();
            stream.ReadTimeout = 3000;
            var device = Task.Run(() =>
            {
                byte[] plain = Peer.ReadFrame(stream);
                stream.Write(Peer.Frame(0x09, "{\"ret\":true,\"mac\":\"C3\"}"));
                // The extended request carries a sub-command, so its body starts with 01 and the
                // two sub bytes.
                byte[] extended = Peer.ReadFrame(stream);
                // The answer to another sub-command of the same command is not taken.
                stream.Write(Peer.Frame(0xF0, "{\"mac\":\"other\"}", new byte[] { 0x00, 0x0F })
                    .Concat(Peer.Frame(0xF0, "{\"mac\":\"SN1\"}", new byte[] { 0x00, 0x10 })).ToArray());
                return new[] { plain, extended };
            });

            // A single byte payload goes out raw rather than as JSON: the device sees data {7}.
            Assert.True(server.SendData(0x09, (byte)7, out MacRsp rsp, 20, 100));
            Assert.Equal("C3", rsp.mac);
            // The byte[] overload with a null handler sends sub-command 00 10 with no data, and
            // only the reply tagged 00 10 is accepted.
            Assert.True(server.SendData<byte[], MacRsp>(0xF0, new byte[] { 0x00, 0x10 }, null, out MacRsp ex, 20, 100));
            Assert.Equal("SN1", ex.mac);
            Assert.Equal(Peer.Frame(0x09, new byte[] { 7 }), device.Result[0]);
            // The body length here is 3, that is 01 00 10, followed by the checksum.
            Assert.Equal(Peer.Frame(0xF0, new byte[0], new byte[] { 0x00, 0x10 }), device.Result[1]);
            server.Stop();
            listener.Stop();

            // With the listener stopped, the connect fails and Start returns false.
            Assert.False(new CommunicationServerBuilder().UseTCPClient(new TCPClientParas { HostName = "127.0.0.1", Port = port }).Build<ModuleServer>().Start());
            // With no transport configured, Build returns null.
            Assert.Null(new CommunicationServerBuilder().Build<ModuleServer>());
        }

        [Fact]
        public void MultiFrameExchangeEndsAsTheHandlerSays()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new CommunicationServerBuilder().UseTCPClient(new TCPClientParas { HostName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port }).Build<ModuleServer>();
            Assert.True(server.Start());
            using var peer = listener.AcceptTcpClient();
            var stream = peer.GetStream();
            stream.ReadTimeout = 3000;

            // Sends one request and waits until the device has written every key frame, 30 ms
            // apart, before returning. This way each exchange finishes writing before the next
            // starts.
            bool Exchange(Func<KeyRsp, ReceiveControl> handler, params int[] keys)
            {
                var device = Task.Run(() =>
                {
                    Peer.ReadFrame(stream);
                    foreach (int k in keys)
                    {
                        stream.Write(Peer.Frame(0x0A, "{\"k\":" + k + "}"));
                        Thread.Sleep(30);
                    }
                });
                // Payload 0 is sent with up to 3 receive retries; the handler's ReceiveControl
                // value decides when the exchange ends.
                bool result = server.SendData<byte, KeyRsp>(0x0A, 0, handler, 3, 100);
                device.Wait();
                return result;
            }

            // CONTINUE keeps receiving with fresh retries (more frames than retries), SUCCESS ends with true.
            var seen = new List<int>();
            Assert.True(Exchange(r => { seen.Add(r.k); return r.k < 5 ? ReceiveControl.CONTINUE : ReceiveControl.SUCCESS; }, 1, 2, 3, 4, 5));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, seen);
            // Fail ends at once with false.
            seen.Clear();
            Assert.False(Exchange(r => { seen.Add(r.k); return ReceiveControl.Fail; }, 1, 2));
            Assert.Equal(new[] { 1 }, seen);
            // Each Retry uses up one receive retry: after three the exchange fails though frames still come.
            seen.Clear();
            // Keys 1, 2 and 3 each return CatchRetry and use up the three retries, so keys 4 and 5
            // never reach the handler.
            Assert.False(Exchange(r => { seen.Add(r.k); return r.k < 5 ? ReceiveControl.CatchRetry : ReceiveControl.Success; }, 1, 2, 3, 4, 5));
            Assert.Equal(new[] { 1, 2, 3 }, seen);
            server.Stop();
            listener.Stop();
        }

        [Fact]
        public void TcpServerPassesFramesOfItsSessionsToTheHandlers()
        {
            // a free port from the system
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // The probe is stopped right away so that the server can bind the port it was given.
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new CommunicationServerBuilder().UseTCPServer(new TCPServerParas { Port = port }).Build<CommunicationServer>();
            var frames = new BlockingCollection<VisionFrame>();
            int rawBytes = 0;
            // The template frame's header selects which incoming bytes parse as a VisionFrame;
            // each parsed frame is queued for the test thread.
            server.FrameHandler.RegisterFrameReceivedHandler(new VisionFrame { Header = Header }, (s, f) => frames.Add(f));
            // The raw-data handler sees every received byte, framed or not, and Interlocked guards
            // the count across threads.
            server.DataHandler.RegisterDataReceivedHandler((s, data) => Interlocked.Add(ref rawBytes, data.Length));
            Assert.True(server.Start());
            using var client = new TcpClient("127.0.0.1", port);
            var stream = client.GetStream();
            stream.ReadTimeout = 3000;
            byte[] first = Vision("{\"a\":1}"), second = Vision("{\"b\":2}");
            // Two frames, the second split across writes.
            stream.Write(first.Concat(second.Take(3)).ToArray());
            // The pause makes the tail of the second frame arrive in a later read, so the server
            // must hold 3 partial bytes until the rest comes.
            Thread.Sleep(50);
            stream.Write(second.Skip(3).ToArray());

            Assert.True(frames.TryTake(out VisionFrame a, 3000));
            Assert.True(frames.TryTake(out VisionFrame b, 3000));
            Assert.Equal(new[] { "{\"a\":1}", "{\"b\":2}" }, new[] { a, b }.Select(f => Encoding.UTF8.GetString(f.Data)));
            // Two 11-byte frames give 22 raw bytes, so no byte was counted twice.
            Assert.Equal(first.Length + second.Length, rawBytes);

            // A single client gives exactly one session.
            var session = Assert.Single(server.GetConnectExtensions<ISessionManager>().GetAllSession());
            Assert.True(session.TcpSocket.Connected);
            byte[] reply = Vision("{\"ok\":true}");
            // The reply frame's DataLength is bytes 2 and 3 of the hand-built bytes, and its Data
            // is everything from byte 4 on.
            Assert.True(server.FrameHandler.SendNoWait(new VisionFrame { Header = Header, DataLength = reply.Skip(2).Take(2).ToArray(), Data = reply.Skip(4).ToArray() }, 1));
            Assert.Equal(reply, Peer.Read(stream, reply.Length));
            server.Stop();
            // A zero-byte read means the server closed the connection on Stop.
            Assert.Equal(0, stream.Read(new byte[1], 0, 1));
        }

        [Fact]
        public void AttributeFrameIsBuiltAndParsedWithItsChecksum()
        {
            using var pty = new SocatPty("COM11");
            using var far = new SerialPort(pty.Far, 115200) { ReadTimeout = 3000 };
            far.Open();
            var server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = "COM11", BaudRate = 115200 }).Build<CommunicationServer>();
            Assert.True(server.Start());
            // The good reply's checksum is 00+02+00+01+07 = 0x0A, followed by the 0D 0A trailer.
            byte[] goodReply = { 0x55, 0xAA, 0x00, 0x02, 0x00, 0x01, 0x07, 0x0A, 0x0D, 0x0A };
            var device = Task.Run(() =>
            {
                // 11 bytes is the full request length: 2 header, 1 version, 1 CMD, 2 length, 2
                // data, 1 sum and 2 trailer.
                byte[] first = Peer.Read(far.BaseStream, 11);
                // The first request goes unanswered, so it is sent again; a bad checksum comes before the good reply.
                byte[] second = Peer.Read(far.BaseStream, 11);
                // The data byte 08 makes the sum 0x0B, which does not match the 0A sent, so this
                // reply is dropped.
                byte[] badReply = { 0x55, 0xAA, 0x00, 0x02, 0x00, 0x01, 0x08, 0x0A, 0x0D, 0x0A };
                far.Write(badReply.Concat(goodReply).ToArray(), 0, 2 * goodReply.Length);
                return new[] { first, second };
            });
            var send = new ZigbeeLikeFrame { Header = Header, Version = new byte[1], CMD = new byte[] { 0x02 }, DataLength = new byte[] { 0x00, 0x02 }, Data = new byte[] { 0x10, 0x20 }, Enter = new byte[] { 0x0D, 0x0A } };

            // The template frame with only Header and CMD 02 says which received frame answers the
            // request.
            Assert.True(server.FrameHandler.SendWaitFrame(send, new ZigbeeLikeFrame { Header = Header, CMD = new byte[] { 0x02 } }, out ZigbeeLikeFrame recv, 2, 3, 100));
            // The 0x34 here is the value the CheckBit getter computes for the send frame.
            byte[] request = { 0x55, 0xAA, 0x00, 0x02, 0x00, 0x02, 0x10, 0x20, 0x34, 0x0D, 0x0A };
            Assert.Equal(new[] { request, request }, device.Result);
            Assert.Equal(new byte[] { 0x07 }, recv.Data);
            Assert.Equal(new byte[] { 0x0D, 0x0A }, recv.Enter);
            server.Stop();

            var subG = new SubGLikeFrame { Header = Header, CMD = new byte[] { 0x21 }, Enter = new byte[] { 0x0D, 0x0A } };
            Assert.Equal(new byte[] { 0x21 }, subG.CheckBit);
        }
    }
}
