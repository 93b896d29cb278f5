/*
 * TCP connection whose Open connects within a 3-second limit. Each successful connect starts one
 * background thread, which reads until the peer disconnects or the socket is closed. SocketHelper
 * holds that receive loop and a close that ignores shutdown errors.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// TCP客户端连接
    /// </summary>
    public class TCPClient : ConnectEntityBase
    {
        private readonly TCPClientParas paras;

        private Socket socket;

        public TCPClient(TCPClientParas paras)
        {
            // Keeps the caller's object rather than a copy, so SetParas also changes the values
            // seen by whoever passed it in.
            this.paras = paras;
        }

        public override bool IsOpen => socket != null && socket.Connected;

        /// <summary>
        /// 连接服务端，3秒内连不上返回 false
        /// </summary>
        public override bool Open()
        {
            if (IsOpen)
            {
                return true;
            }
            // A new socket is made for each attempt, and the field is replaced only after a
            // successful connect.
            Socket newSocket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // A timeout closes the socket and returns false without writing an Error log
                // entry.
                if (!newSocket.ConnectAsync(paras.HostName, paras.Port).Wait(3000))
                {
                    newSocket.Close();
                    return false;
                }
            }
            catch (Exception ex)
            {
                newSocket.Close();
                // Wait wraps socket errors in an AggregateException, so the inner exception
                // carries the actual message.
                OnError(ex.InnerException ?? ex);
                return false;
            }
            socket = newSocket;
            // The thread is a background thread, so it does not keep the process alive. It holds
            // its own socket instance, so after a reconnect the old thread still ends on the old
            // socket.
            new Thread(() => ReceiveLoop(newSocket)) { IsBackground = true }.Start();
            return true;
        }

        public override void Close()
        {
            Socket oldSocket = socket;
            // The field is cleared first so IsOpen turns false at once. Closing the socket makes
            // the blocked Receive throw, which ends the receive thread.
            socket = null;
            SocketHelper.Close(oldSocket);
        }

        public override object GetParas()
        {
            return paras;
        }

        public override void SetParas(object paras)
        {
            TCPClientParas clientParas = paras as TCPClientParas;
            if (clientParas != null)
            {
                this.paras.HostName = clientParas.HostName;
                this.paras.Port = clientParas.Port;
            }
        }

        protected override void WriteData(byte[] data, int offset, int count)
        {
            // Before Open or after Close the field is null, and Write catches the resulting
            // exception and returns false.
            socket.Send(data, offset, count, SocketFlags.None);
        }

        private void ReceiveLoop(Socket receiveSocket)
        {
            SocketHelper.Receive(receiveSocket, OnReceived);
            // 对端断开：关闭套接字，IsOpen 变为 false
            SocketHelper.Close(receiveSocket);
        }
    }

    /// <summary>
    /// 套接字收数据与关闭
    /// </summary>
    internal static class SocketHelper
    {
        /// <summary>
        /// 收数据直到对端断开或套接字关闭
        /// </summary>
        internal static void Receive(Socket socket, Action<byte[]> received)
        {
            // One buffer is reused for every read, so each chunk is copied before it is passed on.
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                // Receive returns 0 when the peer closes gracefully, which ends the loop. A reset
                // or a locally closed socket throws instead, and the catch below ends the loop the
                // same way.
                while ((count = socket.Receive(buffer)) > 0)
                {
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    received(data);
                }
            }
            catch (Exception)
            {
            }
        }

        internal static void Close(Socket socket)
        {
            if (socket == null)
            {
                return;
            }
            try
            {
                // Shutdown can throw on a socket that is not connected; the error is ignored so
                // that Close still releases the socket.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            socket.Close();
        }
    }
}
