/*
 * Client side of the hub connection. It offers lifecycle calls, events for connection trouble and
 * scheduler stops, registration of handlers for calls from the server, and hub methods that report
 * progress back.
 */
using System;
using System.Threading.Tasks;
using Galrerio.Entity.Clients.Common;

namespace Galrerio.Clients.Contract
{
    public interface IHubServerProvider
    {
        event EventHandler ConnectionError;

        event EventHandler ConnectingError;

        event EventHandler Disconnected;

        event EventHandler AutoReconnecting;

        event EventHandler StopScheduler;

        void RegisterBridgeRequestInit(Action<string, string, string, string, string, string, DateTime?> onBridgeRequestInit);

        void RegisterResponsePing(Action<string> onResponsePing);

        void Connect();

        void Disconnect();

        void Reconnect();

        int GetConnectionStatus();

        Task Ping();

        Task<int> CheckPing(StatusEnum pingStatus, int failedCounter);

        Task NotifyBridgeProgress(string requestId, string message, string status = "");

        Task NotifyBridgeReport(string requestId, string message, string patientIdentifier, string mediaIdentifier);
    }
}
