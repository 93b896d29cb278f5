/*
 * Listens on the configured port on every local address and accepts any number of TCP clients as
 * sessions, while data written through the base class goes to one current session only. Open
 * starts a background accept thread. For each client, that thread adds the socket to the shared
 * session list under its lock and starts a background receive thread that feeds incoming bytes to
 * OnReceived. The first session to connect becomes current, and SwitchCurrentSession can pick
 * another. When the current session's receive loop ends, the most recently added remaining session
 * takes over. Close stops the listener and closes every session socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// TCP服务端连接：接受多个会话，写出的数据发给当前会话（第一个连入的会话，或 SwitchCurrentSession 指定的会话）
    /// </summary>
    public class TCPServer : ConnectEntityBase, ISessionManager
    {
        /// <summary>
        /// SetParas changes the Port of this same instance instead of replacing it, so GetParas
        /// returns the object the caller passed in, now carrying the new port.
        /// </summary>
        private readonly TCPServerParas paras;

        /// <summary>
        /// The accept thread and every receive thread change this list at the same time, so it is
        /// locked on itself, and outside readers get a copy through GetAllSession.
        /// </summary>
        private readonly List<Session> sessions = new List<Session>();

        private TcpListener listener;

        /// <summary>
        /// WriteData reads this once into a local because ReceiveLoop may set it to null or to
        /// another session on a different thread.
        /// </summary>
        private Session currentSession;

        public TCPServer(TCPServerParas paras)
        {
            this.paras = paras;
        }

        /// <summary>
        /// Only the listener counts, so the server reports open even with no client connected.
        /// </summary>
        public override bool IsOpen => listener != null;

        public override bool Open()
        {
            if (IsOpen)
            {
                return true;
            }
            try
            {
                // TcpListener.Start throws when the port is already bound; the catch below reports
                // that through OnError and returns false.
                TcpListener newListener = new TcpListener(IPAddress.Any, paras.Port);
                newListener.Start();
                // Set only after Start succeeds, so a failed Open leaves IsOpen false and a later
                // Open can try again.
                listener = newListener;
                // The thread is given its own listener reference, so Close setting the field to
                // null does not change what the loop accepts on. Background threads do not keep
                // the process alive.
                new Thread(() => AcceptLoop(newListener)) { IsBackground = true }.Start();
                return true;
            }
            catch (Exception ex)
            {
                OnError(ex);
                return false;
            }
        }

        public override void Close()
        {
            // Stopping the listener makes the blocked AcceptSocket throw, which ends AcceptLoop
            // through its catch.
            listener?.Stop();
            listener = null;
            // Works on a snapshot, because receive threads may remove sessions from the list while
            // sockets are being closed.
            foreach (Session session in GetAllSession())
            {
                SocketHelper.Close(session.TcpSocket);
            }
        }

        public override object GetParas()
        {
            return paras;
        }

        public override void SetParas(object paras)
        {
            TCPServerParas serverParas = paras as TCPServerParas;
            if (serverParas != null)
            {
                // Only the port is copied, and a listener that is already running keeps its old
                // port until Close and Open are called again.
                this.paras.Port = serverParas.Port;
            }
        }

        protected override void WriteData(byte[] data, int offset, int count)
        {
            // With the local copy, the null check and the Send always use the same session even if
            // another thread changes currentSession between them.
            Session session = currentSession;
            if (session == null)
            {
                throw new InvalidOperationException("没有连接的会话");
            }
            session.TcpSocket.Send(data, offset, count, SocketFlags.None);
        }

        public List<Session> GetAllSession()
        {
            lock (sessions)
            {
                // The copy lets callers enumerate or close sessions without holding the lock that
                // the network threads need.
                return new List<Session>(sessions);
            }
        }

        public void SwitchCurrentSession(Session session)
        {
            currentSession = session;
        }

        private void AcceptLoop(TcpListener acceptListener)
        {
            try
            {
                while (true)
                {
                    Session session = new Session { TcpSocket = acceptListener.AcceptSocket() };
                    lock (sessions)
                    {
                        sessions.Add(session);
                        // This picks the first session to connect, and after every session has
                        // left, the next new one.
                        if (currentSession == null)
                        {
                            currentSession = session;
                        }
                    }
                    // Each session gets its own receive thread, so a slow or idle client does not
                    // hold up the others.
                    new Thread(() => ReceiveLoop(session)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // 监听已停止
            }
        }

        private void ReceiveLoop(Session session)
        {
            // After SocketHelper.Receive returns, the socket is closed and the session is dropped
            // from the list.
            SocketHelper.Receive(session.TcpSocket, OnReceived);
            SocketHelper.Close(session.TcpSocket);
            lock (sessions)
            {
                sessions.Remove(session);
                if (currentSession == session)
                {
                    // Example: sessions A, B, C with B current; when B leaves the list is A, C, so
                    // C becomes current. When the last session leaves, this becomes null and
                    // WriteData throws until a client connects.
                    currentSession = sessions.Count > 0 ? sessions[sessions.Count - 1] : null;
                }
            }
        }
    }
}
