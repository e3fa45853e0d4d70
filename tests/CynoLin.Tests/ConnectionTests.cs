/*
 * Checks the connection statuses the adapter reports through the harness: licence failure,
 * authentication with the right and the wrong key, an endpoint with nothing listening, and
 * disposal. Each harness queues every reported status, and WaitFor throws away the ones ahead of
 * the status asked for, so the order of the waits matters.
 */
using System.Net;
using System.Net.Sockets;
using VeltaLia.Cbi;
using Xunit;

namespace CynoLin.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectReportsConnectingThenConnectionLostWhenTheLicenceServerCannotBeReached()
        {
            using (var h = new Harness())
            {
                // Before any endpoint is set the licence step fails, so a fresh harness reports
                // Connecting and then ConnectionLost.
                Assert.Equal("Initialization of connection ...", h.WaitFor(ConnectionStatus.Connecting).Message);
                Assert.Equal("Connect Failed. Check connection IP and PORT.", h.WaitFor(ConnectionStatus.ConnectionLost).Message);
            }
        }

        [Fact]
        public void StreamKeyAuthenticatesAndInstrumentsInitiatedReportsConnected()
        {
            using (var h = new Harness())
            {
                var serverInfo = false;
                h.Api.ServerInfoChanged += (s, e) => serverInfo = true;
                h.SetEndpoint();
                // ServerInfoChanged fires once the feed server has accepted the key; Connected is
                // only expected after InstrumentsInitiated is called below.
                Harness.Until(() => serverInfo);
                Assert.Equal(Harness.ServerId, h.Api._serverID);

                h.Api.InstrumentsInitiated();
                Assert.Equal(ErrorCode.NoError, h.WaitFor(ConnectionStatus.Connected).Error);

                // A later authentication reports Connected by itself.
                h.Api.SetEndpoint("127.0.0.1:" + h.Server.Port, Harness.Key);
                // Disconnected is awaited first because WaitFor would skip a Connected queued
                // ahead of it.
                h.WaitFor(ConnectionStatus.Disconnected);
                h.WaitFor(ConnectionStatus.Connected);
            }
        }

        [Fact]
        public void WrongKeyEndsDisconnectedWithTheServerMessage()
        {
            using (var h = new Harness())
            {
                h.SetEndpoint("wrong-key");
                var status = h.WaitFor(ConnectionStatus.Disconnected);
                Assert.StartsWith("Authentication failed with message: ", status.Message);
                // The feed server's own rejection text follows the prefix, so the message must be
                // longer than the prefix alone.
                Assert.True(status.Message.Length > "Authentication failed with message: ".Length);
                Assert.Equal(ErrorCode.ConnectionLost, status.Error);
            }
        }

        [Fact]
        public void EndpointWithNothingListeningEndsConnectionLost()
        {
            // Starting and stopping a listener on port 0 gives a port that was free a moment ago
            // and now has no listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var h = new Harness())
            {
                // Consumes the licence failure, so the next ConnectionLost is the one caused by
                // the refused connect.
                h.WaitFor(ConnectionStatus.ConnectionLost);
                h.Api.SetEndpoint("127.0.0.1:" + port, Harness.Key);
                Assert.Equal("Connect Failed. Check connection IP and PORT.", h.WaitFor(ConnectionStatus.ConnectionLost).Message);
            }
        }

        [Fact]
        public void DisposeClosesTheStreamConnection()
        {
            using (var h = new Harness())
            {
                h.SetEndpoint();
                Harness.Until(() => h.Api._serverID != null);
                h.Adapter.Dispose();
                h.WaitFor(ConnectionStatus.Disconnected);
                // Disposing the adapter clears its ProviderApi, and Harness.Dispose checks Api for
                // null, so the adapter is not disposed a second time.
                Assert.Null(h.Api);
            }
        }
    }
}
