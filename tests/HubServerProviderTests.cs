/*
 * Exercises the hub client against a live hub configured in the application settings. Connected
 * builds a HubServerProvider with an OAuth token provider and connects it, and PostBridgeRequest
 * pushes a bridge request into the hub over HTTP. Each live test connects, registers its callback,
 * triggers it, waits for the callback with a timeout, then disconnects. CheckPing is tested
 * without a connection, on a provider built from nulls, by tracing how the failure count changes
 * and when AutoReconnecting is raised.
 */
using System;
using System.Configuration;
using System.Net;
using System.Threading.Tasks;
using Galrerio.Clients.ApiProvider;
using Galrerio.Clients.ApiProvider.Common;
using Galrerio.Clients.HubProvider;
using Galrerio.Entity.Clients.Common;
using Xunit;

namespace Galrerio.Tests
{
    public class HubServerProviderTests
    {
        internal static void PostBridgeRequest(string json)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString sends a POST by default, and the path is appended directly, so
                // HubConnectionUrl must end with a slash.
                client.UploadString(ConfigurationManager.AppSettings["HubConnectionUrl"] + "bridge/requests", json);
            }
        }

        private static HubServerProvider Connected(string clientTransport)
        {
            var settings = ConfigurationManager.AppSettings;
            var token = new ApiOAuthTokenProvider(settings["TokenServiceUrl"], settings["ApiClientId"], settings["ApiClientSecret"], new JsonSerializeProvider());
            var provider = new HubServerProvider(settings["HubConnectionUrl"], settings["HubProxyName"], Console.Out, clientTransport, settings["ApiClientId"], token);
            provider.Connect();
            // Fails fast unless the connection reached status 1, the value the live tests expect
            // once connected.
            Assert.Equal(1, provider.GetConnectionStatus());
            return provider;
        }

        [Theory]
        [InlineData("lp")]
        [InlineData("ws")]
        public async Task BridgeRequestReachesTheRegisteredAction(string clientTransport)
        {
            var provider = Connected(clientTransport);
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            // hub's callback thread when TrySetResult runs.
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            provider.RegisterBridgeRequestInit((rId, bId, patientId, patientNo, firstName, lastName, dateOfBirth) =>
            {
                // Both transport cases may share one hub, so only the request whose rId carries
                // this case's transport is accepted; TrySetResult ignores any repeat.
                if (rId == "r-" + clientTransport)
                    received.TrySetResult($"{bId} {patientId} {patientNo} {firstName} {lastName} {dateOfBirth:yyyy-MM-dd}");
            });

            // Doubled braces produce literal JSON braces; the time part of dateOfBirth is later
            // dropped by the yyyy-MM-dd format, which gives the expected 1980-02-01.
            PostBridgeRequest($"{{\"rId\":\"r-{clientTransport}\",\"bId\":\"Xray\",\"patientId\":\"pid-1\",\"patientNo\":\"P-4-2\",\"firstName\":\"John\",\"lastName\":\"Doe\",\"dateOfBirth\":\"1980-02-01T00:00:00\"}}");

            // Task.Delay acts as a ten-second timeout, and the assertion fails if the delay wins
            // the race.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
            Assert.Equal("Xray pid-1 P-4-2 John Doe 1980-02-01", received.Task.Result);
            provider.Disconnect();
            Assert.Equal(3, provider.GetConnectionStatus());
        }

        [Fact]
        public async Task PingIsAnsweredWithResponsePing()
        {
            var provider = Connected("ws");
            var response = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            provider.RegisterResponsePing(r => response.TrySetResult(r));

            await provider.Ping();

            Assert.Same(response.Task, await Task.WhenAny(response.Task, Task.Delay(10000)));
            Assert.StartsWith("pong", response.Task.Result);
            provider.Disconnect();
        }

        [Fact]
        public async Task CheckPingCountsFailuresAndReconnectsAfterThem()
        {
            // CheckPing needs no connection here, so every constructor argument is null.
            var provider = new HubServerProvider(null, null, null, null, null, null);
            var reconnecting = 0;
            provider.AutoReconnecting += (s, e) => reconnecting++;

            // Worked trace: a failed ping (OnRequest) with count 0 returns 1 and does not
            // reconnect; a success resets 1 to 0; a failure with count 1 returns 0 and raises
            // AutoReconnecting once.
            Assert.Equal(1, await provider.CheckPing(StatusEnum.OnRequest, 0));
            Assert.Equal(0, reconnecting);
            Assert.Equal(0, await provider.CheckPing(StatusEnum.Successful, 1));
            Assert.Equal(0, await provider.CheckPing(StatusEnum.OnRequest, 1));
            Assert.Equal(1, reconnecting);
        }
    }
}
