using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace ZaldaRio.Tests
{
    public class WebSocketClientTests
    {
        // Answers a MESSAGE_TO the way the broker does: the host's reply, with a host_details notice before it.
        class Broker : WebSocketBehavior
        {
            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.Data == "leave")
                {
                    Send("{\"error_code\":\"404\"}");
                    return;
                }
                Send("{\"type\":\"host_details\"}");
                Send("{\"type\":\"hostlogin_state\",\"reply_to\":" + e.Data + "}");
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MessageToGetsTheHostsReplyAndA404EndsTheConnection(bool codec)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The clients speak wss only and the codec one accepts a trusted certificate only: localhost.pfx, self-signed for localhost,
            // is trusted while the test runs in Mono's user store, named by its subject hash (openssl x509 -hash).
            var certificate = new X509Certificate2("localhost.pfx", "");
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            trust = Path.Combine(trust, "ce275665.0");
            File.WriteAllText(trust, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            var server = new WebSocketServer(IPAddress.Loopback, port, true);
            server.SslConfiguration.ServerCertificate = certificate;
            server.AddWebSocketService<Broker>("/proxy/remotehosts");
            server.Start();
            try
            {
                string url = $"wss://localhost:{port}/proxy/remotehosts?action=connect";
                dynamic client = codec ? (object)new RPCWebSocketClientCodec(url, "", "", "") : new WebSocketClient.RPCWebSocketClient(url, "", "", "");
                bool disconnected = false;
                client.onDisconnected += new System.EventHandler((s, e) => disconnected = true);
                Assert.True(client.isConnected);

                client.SendData("{\"message_type\":\"MESSAGE_TO\"}");
                Assert.Equal("{\"type\":\"hostlogin_state\",\"reply_to\":{\"message_type\":\"MESSAGE_TO\"}}", client.RecieveDataAsString());

                client.SendData("leave");
                for (int i = 0; i < 50 && !disconnected; i++)
                    Thread.Sleep(100);
                Assert.True(disconnected);
                Assert.Equal("ConnectionClosed", client.RecieveDataAsString());
                client.CloseConnection();
            }
            finally
            {
                server.Stop();
                File.Delete(trust);
            }
        }
    }
}
