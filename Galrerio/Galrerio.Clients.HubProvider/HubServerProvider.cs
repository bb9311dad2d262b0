/*
 * Wraps a SignalR hub connection for the client. Connect builds a fresh connection that carries
 * the client id in its query string and a bearer token in its headers. It binds the server calls
 * BridgeRequestInit and ResponsePing to registered callbacks and starts the connection
 * synchronously. Connection trouble is reported through events rather than exceptions:
 * ConnectionError, ConnectingError and Disconnected, AutoReconnecting when CheckPing has counted
 * too many failed pings, and StopScheduler on a deliberate Disconnect. Ping, NotifyBridgeProgress
 * and NotifyBridgeReport invoke hub methods on the proxy created by the latest Connect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Galrerio.Clients.ApiProvider;
using Galrerio.Clients.Contract;
using Galrerio.Entity.Clients.Common;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace Galrerio.Clients.HubProvider
{
    public class HubServerProvider : IHubServerProvider
    {
        /// <summary>
        /// This is the number of unsuccessful ping checks in a row that triggers AutoReconnecting;
        /// with 2, the second failure in a row does it.
        /// </summary>
        private const int MaxPingFailures = 2;
        private readonly string _connectionUrl;
        private readonly string _proxyName;
        private readonly TextWriter _traceWriter;
        private readonly string _clientTransport;
        private readonly string _clientId;
        private readonly IApiClientTokenProvider _tokenProvider;
        private HubConnection _connection;
        private IHubProxy _proxy;
        private Action<string, string, string, string, string, string, DateTime?> _onBridgeRequestInit;
        private Action<string> _onResponsePing;

        public event EventHandler ConnectionError;
        public event EventHandler ConnectingError;
        public event EventHandler Disconnected;
        public event EventHandler AutoReconnecting;
        public event EventHandler StopScheduler;

        public HubServerProvider(string connectionUrl, string proxyName, TextWriter traceWriter, string clientTransport, string clientId, IApiClientTokenProvider tokenProvider)
        {
            _connectionUrl = connectionUrl;
            _proxyName = proxyName;
            _traceWriter = traceWriter;
            _clientTransport = clientTransport;
            _clientId = clientId;
            _tokenProvider = tokenProvider;
        }

        public void RegisterBridgeRequestInit(Action<string, string, string, string, string, string, DateTime?> onBridgeRequestInit)
        {
            _onBridgeRequestInit = onBridgeRequestInit;
        }

        public void RegisterResponsePing(Action<string> onResponsePing)
        {
            _onResponsePing = onResponsePing;
        }

        public void Connect()
        {
            try
            {
                // The previous connection is disposed before being replaced, and the new one gets
                // its own proxy and its own handlers.
                _connection?.Dispose();
                _connection = new HubConnection(_connectionUrl, new Dictionary<string, string> { { "clientId", _clientId } })
                {
                    TraceWriter = _traceWriter
                };
                // The token is fetched once per Connect, so only a new Connect (for example
                // through Reconnect) sends a newer token.
                _connection.Headers.Add("Authorization", "Bearer " + _tokenProvider.GetAccessToken());
                _proxy = _connection.CreateHubProxy(_proxyName);
                // The handlers read the callback fields at the moment a call arrives, so a
                // callback registered after Connect still takes effect, and a call that arrives
                // while none is registered is dropped.
                _proxy.On<string, string, string, string, string, string, DateTime?>("BridgeRequestInit",
                    (rId, bId, patientId, patientNo, firstName, lastName, dateOfBirth) => _onBridgeRequestInit?.Invoke(rId, bId, patientId, patientNo, firstName, lastName, dateOfBirth));
                _proxy.On<string>("ResponsePing", response => _onResponsePing?.Invoke(response));
                // The exception itself is passed as the sender of ConnectionError, and likewise
                // for ConnectingError, so handlers must cast the sender to read the error.
                _connection.Error += exception => ConnectionError?.Invoke(exception, EventArgs.Empty);
                // Wait blocks until the start succeeds or fails; a failure arrives wrapped in an
                // AggregateException, which is why the catch reports GetBaseException.
                _connection.Start(GetClientTransport()).Wait();
                // Closed is attached only after a successful start, so a connection that fails to
                // start raises ConnectingError but never Disconnected.
                _connection.Closed += () => Disconnected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                _traceWriter?.WriteLine($"Connecting error: {exception.GetBaseException().Message}");
                ConnectingError?.Invoke(exception, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Besides stopping the connection, this raises StopScheduler so that listeners can end
        /// their scheduled work; Reconnect stops the connection without raising it.
        /// </summary>
        public void Disconnect()
        {
            _connection?.Stop();
            StopScheduler?.Invoke(this, EventArgs.Empty);
        }

        public void Reconnect()
        {
            _connection?.Stop();
            Connect();
        }

        public int GetConnectionStatus()
        {
            // Returns SignalR's ConnectionState as an int (Connecting 0, Connected 1, Reconnecting
            // 2, Disconnected 3); before the first Connect it gives 3.
            return (int)(_connection?.State ?? ConnectionState.Disconnected);
        }

        public async Task Ping()
        {
            try
            {
                // Failures, including the null proxy before any Connect, are only written to the
                // trace writer, and the caller is not told.
                await _proxy.Invoke("Ping");
            }
            catch (Exception exception)
            {
                _traceWriter?.WriteLine($"Ping error: {exception.GetBaseException().Message}");
            }
        }

        // A ping still on request when checked counts as failed; after MaxPingFailures the hub reconnects.
        public Task<int> CheckPing(StatusEnum pingStatus, int failedCounter)
        {
            if (pingStatus == StatusEnum.Successful)
                return Task.FromResult(0);
            // The counter comes from the caller and is handed back to it. With MaxPingFailures 2,
            // a first failure turns 0 into 1 and returns 1. A second failure turns 1 into 2,
            // raises AutoReconnecting and returns 0, just as a success does.
            if (++failedCounter < MaxPingFailures)
                return Task.FromResult(failedCounter);
            AutoReconnecting?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public Task NotifyBridgeProgress(string requestId, string message, string status = "")
        {
            // Unlike Ping, failures reach the caller here: through the returned task, or as an
            // exception thrown directly when no Connect has set the proxy yet.
            return _proxy.Invoke("NotifyBridgeProgress", requestId, message, status);
        }

        public Task NotifyBridgeReport(string requestId, string message, string patientIdentifier, string mediaIdentifier)
        {
            return _proxy.Invoke("NotifyBridgeReport", requestId, message, patientIdentifier, mediaIdentifier);
        }

        private IClientTransport GetClientTransport()
        {
            // Long polling is chosen only for "lp" or "longpolling", ignoring case and surrounding
            // spaces, so " LP " qualifies; any other value, including null or blank, gives
            // WebSockets.
            return !string.IsNullOrWhiteSpace(_clientTransport) && (_clientTransport.ToLower().Trim() == "lp" || _clientTransport.ToLower().Trim() == "longpolling")
                ? new LongPollingTransport()
                : (IClientTransport)new WebSocketTransport();
        }
    }
}
