/*
 * Wraps a WebSocketSharp connection as a blocking, poll-driven channel. The constructor connects
 * at once. The message handler sorts incoming frames into a binary queue and a text queue and
 * updates the public status flags. Callers then read with RecieveDataAsBinary or
 * RecieveDataAsString and write with SendData. Text control replies never reach the text queue;
 * they only flip isConnected or raise onDisconnected. Both receive methods wait by sleeping in 100
 * ms steps and re-checking rather than waiting on a signal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WebSocketSharp;

namespace ZaldaRio
{
    public class RPCWebSocketClientCodec
    {
        WebSocket ws;
        /// <summary>
        /// Shared by ws_OnMessage and both receive methods around enqueue and dequeue, including
        /// the text queue even though that queue is itself concurrent.
        /// </summary>
        private object _queueLock;
        private Queue<byte[]> _binaryMessageQueue;
        private ConcurrentQueue<string> _textMessageQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Set true by OnOpen or a 202 success reply. Set false on close, on error, on a 404 reply
        /// and by CloseConnection. RecieveDataAsString checks it before each wait step.
        /// </summary>
        public bool isConnected;
        /// <summary>
        /// Set by incoming ping frames and cleared by RecieveDataAsString, which counts its idle
        /// 100 ms polls without a ping in pingNotRevdCounter.
        /// </summary>
        public bool isPingRevd;
        public int pingNotRevdCounter;
        public event EventHandler onDisconnected;
        public RPCWebSocketClientCodec(string url,string urlProxy,string username,string password)
        {
            SslProtocols secureProtocols = SslProtocols.Tls
                                | SslProtocols.Tls11
                                | SslProtocols.Tls12;
            // Sets the process-wide ServicePointManager callback, so the rule reaches other HTTPS
            // traffic in the process too: a certificate passes only when there are no policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback = delegate (object o, X509Certificate certificate, X509Chain chain, SslPolicyErrors e)
            {
                return e == SslPolicyErrors.None;
            };
            ws = new WebSocket(url);
            if (ws != null)
            {
                _queueLock = new object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;
                // Without this flag, ping frames would not reach ws_OnMessage and isPingRevd would
                // never be set.
                ws.EmitOnPing = true;
                _binaryMessageQueue = new Queue<byte[]>();
                _textMessageQueue = new ConcurrentQueue<string>();
                ws.SslConfiguration.EnabledSslProtocols = secureProtocols;
                ws.SslConfiguration.ServerCertificateValidationCallback = delegate (object o, X509Certificate certificate, X509Chain chain, SslPolicyErrors e)
                {
                    return e == SslPolicyErrors.None;
                };
                // The proxy is applied only when a proxy URL is given; the username and password
                // are passed as received.
                if (urlProxy != null)
                {
                    ws.SetProxy(urlProxy, username, password);
                }
                ws.Connect();
                Thread.Sleep(50);
            }
            else isConnected = false;
        }
        private void ws_OnClose(object sender, CloseEventArgs e)
        {
            isConnected = false;
        }
        private void ws_OnError(object sender, ErrorEventArgs e)
        {
            isConnected = false;
        }
        private void ws_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                lock (_queueLock)
                {
                    try
                    {
                        if (e.RawData != null)
                            _binaryMessageQueue.Enqueue(e.RawData);
                    }
                    catch (Exception ex)
                    { }
                }
            }
            else
            if (e.IsText)
            {
                // Text is classified by substring. A 202 success code marks the session connected,
                // and a 404 error code marks it lost. Everything else is queued unless it mentions
                // host_details.
                if (e.Data.Contains("\"success_code\":\"202\""))
                {
                    isConnected = true;
                }
                else
                if (e.Data.Contains("\"error_code\":\"404\""))
                {
                    isConnected = false;
                    try
                    {
                        // Raised with null sender and args. Any exception is swallowed, including
                        // the one thrown when no handler is attached.
                        onDisconnected(null, null);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                    lock (_queueLock)
                    {
                        if (!e.Data.Contains("host_details"))
                            _textMessageQueue.Enqueue(e.Data);
                    }
            }
            else
            if (e.IsPing)
            {
                isPingRevd = true;
            }
        }
        private void ws_OnOpen(object sender, EventArgs e)
        {
            isConnected = true;
        }
        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            // Example: nTimeout 5000 becomes 50 ticks, so the call throws after about 5.1 s.
            // Values up to 1000, including the default 0, become 200 ticks (about 20 s). A
            // negative value waits forever.
            if (nTimeout > -1)
            {
                int nTimeInTot = 0;
                nTimeout = nTimeout > 1000 ? nTimeout / 100 : 200;
                while (_binaryMessageQueue.Count <= 0)
                {
                    nTimeInTot++;
                    Thread.Sleep(100);
                    if (nTimeInTot > nTimeout)
                    {
                        throw new SocketException();
                    }
                }
            }
            else
                while (_binaryMessageQueue.Count <= 0)
                    Thread.Sleep(100);
            // Only the dequeue itself is done under the lock.
            lock (_queueLock)
                return _binaryMessageQueue.Dequeue();
        }
        /// <summary>
        /// Returns the next queued text frame, blocking until one arrives. It returns
        /// "ConnectionClosed" once isConnected is false, and "Ping Failed..." after more than 1200
        /// consecutive idle polls without a ping. Callers must therefore test for these two strings
        /// before treating a result as data.
        /// </summary>
        public string RecieveDataAsString()
        {
            string strData = string.Empty;
            while (_textMessageQueue.Count <= 0)
            {
                if (!isConnected)
                    return "ConnectionClosed";
                else
                {
                    // A ping seen since the last poll restarts the idle count, so only a silent
                    // stretch of about 120 s ends the wait.
                    if (isPingRevd)
                    {
                        isPingRevd = false;
                        pingNotRevdCounter = 0;
                    }
                    else
                    {
                        pingNotRevdCounter++;
                        if (pingNotRevdCounter > 1200) // 2 Mins
                        {
                            return "Ping Failed...";
                        }
                    }
                }
                Thread.Sleep(100);
            }
            lock (_queueLock)
            {
                _textMessageQueue.TryDequeue(out strData);
                return strData;
            }
        }
        /// <summary>
        /// Returns false for null without sending. Any failure from ws.Send is rethrown as a new
        /// SocketException that does not carry the original message.
        /// </summary>
        public bool SendData(string strData)
        {
            if (strData == null)
                return false;
            try
            {
                ws.Send(strData);
            }
            catch (Exception)
            {
                throw new SocketException();
            }
            return true;
        }
        /// <summary>
        /// Same null and exception rules as the string overload, for binary frames.
        /// </summary>
        public bool SendData(byte[] byteData)
        {
            if (byteData == null)
                return false;
            try
            {
                ws.Send(byteData);
            }
            catch (Exception)
            {
                throw new SocketException();
            }
            return true;
        }
        public void CloseConnection()
        {
            ws.Close();
            // Cleared here as well as in ws_OnClose, so the flag reads false as soon as this
            // method returns.
            isConnected = false;
        }
    }
}
