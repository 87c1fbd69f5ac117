/*
 * Wraps a websocket-sharp WebSocket as a blocking client. The constructor connects at once, and
 * event handlers fill two queues, one for binary frames and one for text frames, which the receive
 * methods poll in 100 ms sleeps. isConnected is set by the open, close and error events, and by
 * server text replies carrying success code 202 or error code 404; a 404 reply also raises
 * onDisconnected. Ping frames set isPingRevd, which RecieveDataAsString uses to notice a silent
 * server. Send failures reach callers as SocketException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace WebSocketClient
{
    public class RPCWebSocketClient
    {
        private WebSocket ws;
        /// <summary>
        /// Guards the binary queue, a plain Queue that is filled on the socket's event thread and
        /// drained by the caller's thread; it is also taken around text enqueues.
        /// </summary>
        private Object _queueLock = null;
        private Queue<byte[]> _binaryMessageQueue = null;
        private ConcurrentQueue<string> _textMessageQueue = null;
        public bool isConnected = false;
        /// <summary>
        /// Set by the ping handler and cleared by RecieveDataAsString, which counts 100 ms polls
        /// without a ping in pingNotRevdCounter.
        /// </summary>
        public bool isPingRevd = false;
        public int pingNotRevdCounter = 0;
        /// <summary>
        /// Raised only for a 404 text reply, with null sender and null args.
        /// </summary>
        public event EventHandler onDisconnected; // object, EventArgs
        public RPCWebSocketClient(string url, string urlProxy, string username, string password)
        {
            // add tls12 protocol for secure connection
            SslProtocols secureProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            // ServicePointManager's callback is static, so this applies to the whole process; it
            // accepts a certificate only when there are no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                });
            ws = new WebSocket(url);
            if (ws != null)
            {
                _queueLock = new object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;
                // Makes ping frames reach OnMessage with IsPing set; ping tracking depends on
                // this.
                ws.EmitOnPing = true;
                _binaryMessageQueue = new Queue<byte[]>();
                _textMessageQueue = new ConcurrentQueue<string>(); // new text message queue
                ws.SslConfiguration.EnabledSslProtocols = secureProtocols;
                if (urlProxy != null)
                    ws.SetProxy(urlProxy, username, password);
                ws.Connect();
                Thread.Sleep(50);
            }
            else
                isConnected = false;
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
                        {
                            _binaryMessageQueue.Enqueue(e.RawData);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else if (e.IsText)
            {
                // Text frames are classified by substring match on the raw JSON. Frames with
                // neither code are queued, except those containing host_details, which are
                // dropped.
                if (e.Data.Contains("\"success_code\":\"202\""))
                {
                    isConnected = true;
                }
                else if (e.Data.Contains("\"error_code\":\"404\""))
                {
                    isConnected = false;
                    try
                    {
                        // The catch absorbs the NullReferenceException raised when no handler is
                        // subscribed.
                        this.onDisconnected(null, null);
                    }
                    catch(Exception ex)
                    {
                    }
                } 
                else
                {
                    lock (_queueLock)
                    {
                        if (!e.Data.Contains("host_details"))
                            _textMessageQueue.Enqueue(e.Data);
                    }
                }
            }
            else if (e.IsPing)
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
            if (nTimeout > -1)
            {
                int nCount = 0;
                // nTimeout is in milliseconds. Above 1000 it becomes a count of 100 ms polls, so
                // 5000 gives 50 and a throw after the 51st empty poll, about 5.1 s. From 0 to 1000
                // it becomes 200 polls, about 20 s. A negative value takes the else branch and
                // waits forever.
                nTimeout = (nTimeout > 1000) ? (nTimeout / 100) : 200;
                while (_binaryMessageQueue.Count <= 0)
                {
                    nCount += 1;
                    Thread.Sleep(100);
                    if (nCount > nTimeout)
                    {
                        throw (new SocketException());
                    }
                }
            }
            else
            {
                while (_binaryMessageQueue.Count <= 0)
                {
                    Thread.Sleep(100);
                }
            }
            // Count is polled without the lock, but Dequeue runs under it so it cannot interleave
            // with an Enqueue in ws_OnMessage.
            lock (_queueLock)
            {
                return _binaryMessageQueue.Dequeue();
            }
        }
        public String RecieveDataAsString()
        {
            String textMessage = String.Empty;

            // Returns the marker strings "ConnectionClosed" or "Ping Failed..." instead of
            // throwing. The ping counter is a field reset only when a ping arrives, so it carries
            // over between calls; 1200 empty polls without a ping is about 120 s.
            while (_textMessageQueue.Count <= 0)
            {
                if (!isConnected)
                {
                    return "ConnectionClosed";
                }
                else
                {
                    if (isPingRevd)
                    {
                        isPingRevd = false;
                        pingNotRevdCounter = 0;
                    }
                    else
                    {
                        pingNotRevdCounter++;
                        if(pingNotRevdCounter > 1200)
                        {
                            return "Ping Failed...";
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            _textMessageQueue.TryDequeue(out textMessage);
            return textMessage;
        }
        public bool SendData(String strData)
        {
            // A null argument returns false without sending; any failure from ws.Send reaches the
            // caller as a new SocketException.
            if (strData == null)
                return false;
            try
            {
                ws.Send(strData);
            }
            catch(Exception e)
            {
                throw (new SocketException());
            }

            return true;
        }
        public bool SendData(byte[] byteData)
        {
            if(byteData == null)
                return false;

            try
            {
                ws.Send(byteData);
            }
            catch(Exception e)
            {
                throw (new SocketException());
            }
            return true;
        }
        public void CloseConnection()
        {
            // OnClose also clears isConnected; setting it here makes it false as soon as Close
            // returns.
            ws.Close();
            isConnected = false;
        }
    }
}
