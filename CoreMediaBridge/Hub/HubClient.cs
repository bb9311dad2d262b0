/*
 * Connects this machine to a remote hub, keeps that connection alive with a ping and check-ping
 * timer pair, and answers each bridge-init request by starting the capture device or external
 * application named in it. The constructor subscribes handlers to the hub provider's callbacks and
 * connection events. InitScheduler builds the timers, StartHub connects, and StopHub disconnects
 * for good. An incoming request resets the liveness state and then opens a TWAIN or generic
 * bridge. That bridge later calls back into onDataTransferred or onOpenCompleted, which upload
 * media and report progress to the hub for the same request id. Ping status, the last request time
 * and the reconnect flag are shared across timer, hub and UI threads under three static locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Galrerio.Clients.Contract;
using Galrerio.Clients.Util.Logger;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Common;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Core;
using Galrerio.Entity.Clients.Medical;

namespace CoreMediaBridge.Hub
{
    /// <summary>
    /// Acts as the client side of the hub link. Both the connection settings and the device list
    /// are supplied once through the constructor, while the main form, log view and file list view
    /// are attached afterwards through setters. Every log entry sent to _azureLogger is paired with
    /// the same fixed set of properties, which GetAzureLogProperties builds.
    /// </summary>
    public class HubClient : IHubClient
    {
        /// <summary>
        /// Receives the local log lines, separate from the telemetry events sent to _azureLogger.
        /// </summary>
        private readonly IClientLogger _logger;
        private readonly IHubServerProvider _hubServerProvider;
        private readonly IPmsBridgeFactory _bridgeFactory;
        private readonly IPmsTwainFactory _twainFactory;
        private readonly IMediaService _mediaService;
        /// <summary>
        /// Device definitions that a request's bId is matched against by Name. It is also joined
        /// into a comma-separated name list for telemetry.
        /// </summary>
        private readonly IList<IDeviceSetting> _deviceSettings;
        /// <summary>
        /// Must be set through SetMainForm before a TWAIN request arrives or an upload finishes,
        /// because both paths call GetFocus on it.
        /// </summary>
        private IMainForm _mainForm;
        /// <summary>
        /// Time of the last accepted bridge-init request, guarded by _locker. It starts as
        /// DateTime's default value, so the first request always passes the five-second window.
        /// </summary>
        private DateTime _lastRequestTime;
        /// <summary>
        /// Guards _lastRequestTime. Being static, it is shared by every HubClient instance in the
        /// process.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Set to OnRequest when a ping is sent and back to Successful when a reply or a bridge
        /// request arrives. OnCheckPingEvent passes the value to CheckPing.
        /// </summary>
        private StatusEnum _pingStatus = StatusEnum.Successful;
        /// <summary>
        /// Failure count owned by the hub provider. It is passed into each CheckPing call and
        /// replaced with the value that call returns.
        /// </summary>
        private int _pingFailedCounter = 0;
        /// <summary>
        /// Guards writes to _pingStatus from the timer thread and the hub callbacks.
        /// </summary>
        private static readonly object _pingLocker = new object();
        /// <summary>
        /// Serialises the reconnect paths with the Disconnected handler and protects _isreconnect.
        /// </summary>
        private static readonly object _connectLocker = new object();

        /// <summary>
        /// Periodic timer that sends a ping; created in InitScheduler and null until then.
        /// </summary>
        private Timer _pingTimer = null;
        /// <summary>
        /// Timer that runs the ping-failure check. It is kept stopped except while a ping is
        /// waiting for its reply.
        /// </summary>
        private Timer _checkPingTimer = null;
        /// <summary>
        /// True only while Reconnect or the auto-reconnect handler is inside _connectLocker. It is
        /// checked by the Disconnected handler.
        /// </summary>
        private bool _isreconnect = false;

        private readonly string _connectionUrl;
        private readonly string _proxyName;
        private readonly string _clientId;
        private readonly string _apiServiceUrl;
        private readonly string _outputImageFormat;
        private readonly string _outputPath;
        private readonly string _clientTransport;
        private readonly IAzureLogger _azureLogger;
        private readonly IScheduler _scheduler;
        /// <summary>
        /// Raw configuration text for the ping cycle length; InitScheduler parses it and falls back
        /// to 900 when it is blank or not an integer.
        /// </summary>
        private readonly string _pingReconnectInterval;

        /// <summary>
        /// Normalised transport name derived from _clientTransport; it is only used as a telemetry
        /// property here.
        /// </summary>
        private string _clientTransportConnect;
        /// <summary>
        /// Comma-joined device names computed once at construction for telemetry.
        /// </summary>
        private string _deviceSettingNames;
        /// <summary>
        /// Stored by SetLogView; nothing else in this class reads it.
        /// </summary>
        private ILogView _logView;
        private IFileListView _fileListView;

        /// <summary>
        /// Stores the dependencies and computes the two derived telemetry strings before wiring the
        /// provider. The wiring registers callbacks and subscribes handlers, so events can reach
        /// this object as soon as construction ends.
        /// </summary>
        public HubClient(IClientLogger logger,
            IHubServerProvider hubServerProvider,
            IPmsBridgeFactory bridgeFactory,
            IPmsTwainFactory twainFactory,
            IMediaService mediaService,
            IList<IDeviceSetting> deviceSettings,
            string connectionUrl,
            string proxyName,
            string clientId,
            string apiServiceUrl,
            string outputImageFormat,
            string outputPath,
            string clientTransport,
            IAzureLogger azureLogger,
            IScheduler scheduler,
            string pingReconnectInterval)
        {
            _logger = logger;
            _hubServerProvider = hubServerProvider;
            _bridgeFactory = bridgeFactory;
            _twainFactory = twainFactory;
            _mediaService = mediaService;
            _deviceSettings = deviceSettings;
            _connectionUrl = connectionUrl;
            _proxyName = proxyName;
            _clientId = clientId;
            _apiServiceUrl = apiServiceUrl;
            _outputImageFormat = outputImageFormat;
            _outputPath = outputPath;
            _clientTransport = clientTransport;
            _azureLogger = azureLogger;
            _scheduler = scheduler;
            _pingReconnectInterval = pingReconnectInterval;

            // Both derived values read fields assigned above, so these calls must stay after the
            // assignments.
            _clientTransportConnect = GetClientTransport();
            _deviceSettingNames = GetDeviceSettingNames();

            // The provider calls these back when the hub sends a bridge-init request or a ping
            // reply.
            _hubServerProvider.RegisterBridgeRequestInit(Receive_BridgeRequestInit);
            _hubServerProvider.RegisterResponsePing(Receive_ResponsePing);

            // Five provider events are subscribed here; StopHub later removes only the
            // Disconnected one.
            _hubServerProvider.ConnectionError += HubServerProviderOnConnectionError;
            _hubServerProvider.ConnectingError += HubServerProviderOnConnectingError;
            _hubServerProvider.Disconnected += HubServerProviderOnDisconnected;
            _hubServerProvider.AutoReconnecting += HubServerProviderOnAutoReconnecting;
            _hubServerProvider.StopScheduler += HubServerProviderOnStopScheduler;
        }

        /// <summary>
        /// Maps the configured transport to one of two names, comparing in lower case after
        /// trimming spaces.
        /// </summary>
        private string GetClientTransport()
        {
            // For example, " LP " or "LongPolling" yield "LongPolling". Null, blank, "ws" or any
            // other text yield "WebSocket".
            return !string.IsNullOrWhiteSpace(_clientTransport) && (_clientTransport.ToLower().Trim() == "lp" || _clientTransport.ToLower().Trim() == "longpolling") ? "LongPolling" : "WebSocket";
        }

        /// <summary>
        /// Returns an empty string for a null or empty device list; otherwise it returns names such
        /// as "Cam1,Scanner" in list order.
        /// </summary>
        private string GetDeviceSettingNames()
        {
            if (_deviceSettings == null || !_deviceSettings.Any()) return "";
            return string.Join(",", _deviceSettings.Select(c => c.Name));
        }

        /// <summary>
        /// Builds a fresh dictionary on each call with machine name, application details and the
        /// configured connection values. It is passed as the second property set on every telemetry
        /// event and exception in this class.
        /// </summary>
        private Dictionary<string, string> GetAzureLogProperties()
        {
            return new Dictionary<string, string>
            {
                {"ComputerName",                    Environment.MachineName},
                {"ApplicationName",                 "Media Bridge" },
                {"ApplicationVersion",              "2.2.7" },
                {"ClientId",                        _clientId },
                {"ProxyName",                       _proxyName},
                {"ConnectionUrl",                   _connectionUrl },
                {"ApiServiceUrl",                   _apiServiceUrl },
                {"ClientTransport",                 _clientTransportConnect },
                {"OutputImageFormat",               _outputImageFormat },
                {"OutputPath",                      _outputPath },
                {"DeviceSettings",                  _deviceSettingNames }
            };
        }

        /// <summary>
        /// Handles the hub's reply to a ping. Marking the status Successful and stopping the check
        /// timer ends the current ping cycle, so no failure check runs for it.
        /// </summary>
        private void Receive_ResponsePing(string response)
        {
            _logger.Log(LogType.INFO, "Received ping");
            _azureLogger.TrackEvent("Received ping", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "Receive_ResponsePing"},
                },
                GetAzureLogProperties()
            });
            // Set under the lock so it cannot interleave with OnPingEvent setting OnRequest on a
            // timer thread.
            lock (_pingLocker)
            {
                _pingStatus = StatusEnum.Successful;
            }

            try
            {
                _azureLogger.TrackEvent("Stop check ping timer", new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_ResponsePing"},
                        },
                        GetAzureLogProperties()
                    });
                // Runs inside try because _checkPingTimer is null if a reply arrives before
                // InitScheduler; the error is only logged.
                _scheduler.StopTimer(_checkPingTimer);

            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERROR, $"_Receive_ResponsePing Exception, {exception.GetBaseException()}");
                _azureLogger.TrackException(exception.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_ResponsePing"},
                        },
                        GetAzureLogProperties()
                    });
            }
        }

        /// <summary>
        /// Creates both timers from the configured cycle length. The check timer runs at twice the
        /// ping period and starts stopped. Any exception is logged and leaves the timers as they
        /// were.
        /// </summary>
        public void InitScheduler()
        {
            try
            {
                // Default used when the setting is blank. TryParse writes 0 on failure, so the
                // value is set back to 900 below.
                var pingInterval = 900;
                if (!string.IsNullOrWhiteSpace(_pingReconnectInterval))
                {
                    // A value such as "abc" or "1.5" fails to parse and falls back to 900; a
                    // negative or zero value parses and is used as is.
                    if (!int.TryParse(_pingReconnectInterval, out pingInterval))
                    {
                        pingInterval = 900;
                    }
                }

                // Integer division runs first. With 900 the ping timer gets 300000 and the check
                // timer 600000; with "100" they get 33000 and 66000.
                var pingTimeInterval = (pingInterval / 3) * 1000;
                var checkPingTimeInterval = (pingInterval / 3) * 2000;

                // Both timers call back on timer threads, not the UI thread, so the handlers must
                // not touch UI state directly.
                _pingTimer = _scheduler.SetTimer(pingTimeInterval, OnPingEvent);
                _checkPingTimer = _scheduler.SetTimer(checkPingTimeInterval, OnCheckPingEvent);
                // The check timer is started only by OnPingEvent, when a ping is actually in
                // flight.
                _scheduler.StopTimer(_checkPingTimer);

            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERROR, $"_InitScheduler Exception, {exception.GetBaseException()}");
                _azureLogger.TrackException(exception.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "InitScheduler"},
                        },
                        GetAzureLogProperties()
                    });
            }
        }

        /// <summary>
        /// Releases both timers through the scheduler; any failure, such as timers never created,
        /// is logged and not thrown.
        /// </summary>
        public void DisposeScheduler()
        {
            try
            {
                _scheduler.DisposeTimer(_pingTimer);
                _scheduler.DisposeTimer(_checkPingTimer);
            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERROR, $"_DisposeScheduler Exception, {exception.GetBaseException()}");
                _azureLogger.TrackException(exception.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "DisposeScheduler"},
                        },
                        GetAzureLogProperties()
                    });
            }
        }

        /// <summary>
        /// Runs on each ping tick. It marks the status OnRequest, makes sure the check timer is
        /// running, and then sends the ping. A reply or a bridge request stops the check timer
        /// before it fires; otherwise CheckPing sees OnRequest.
        /// </summary>
        private async void OnPingEvent(Object source, ElapsedEventArgs e)
        {
            // The status is set before the ping is sent, so a fast reply's Successful cannot be
            // overwritten by this write.
            lock (_pingLocker)
            {
                _pingStatus = StatusEnum.OnRequest;
            }

            try
            {
                // Starts the timer only when it is stopped, so a ping tick never restarts a check
                // period already running from an earlier unanswered ping.
                if (!_checkPingTimer.Enabled)
                {
                    _logger.Log(LogType.INFO, "Start check ping timer");
                    _azureLogger.TrackEvent("Start check ping timer", new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "OnPingEvent"},
                        },
                        GetAzureLogProperties()
                    });
                    _scheduler.StartTimer(_checkPingTimer);
                }

            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERROR, $"_OnPingEvent Exception, {exception.GetBaseException()}");
                _azureLogger.TrackException(exception.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "OnPingEvent"},
                        },
                        GetAzureLogProperties()
                    });
            }

            _azureLogger.TrackEvent("Ping server", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "OnPingEvent"},
                },
                GetAzureLogProperties()
            });
            // The method is async void on a timer thread, so an exception thrown by Ping is not
            // caught by this method.
            await _hubServerProvider.Ping();
        }

        /// <summary>
        /// Asks the provider to judge the last ping from the current status. The returned counter
        /// is stored for the next check, and any reconnect decision happens inside CheckPing.
        /// </summary>
        private async void OnCheckPingEvent(Object source, ElapsedEventArgs e)
        {
            // _pingStatus is read here without taking _pingLocker.
            _pingFailedCounter = await _hubServerProvider.CheckPing(_pingStatus, _pingFailedCounter);
        }

        /// <summary>
        /// Reconnects automatically after a drop unless a reconnect is in progress. StopHub
        /// unsubscribes this handler first, so a deliberate stop does not trigger it.
        /// </summary>
        private void HubServerProviderOnDisconnected(object sender, EventArgs eventArgs)
        {
            lock (_connectLocker)
            {
                // Monitor locks are re-entrant. A Disconnected event raised on the same thread
                // inside a Reconnect call sees the flag set and skips Connect. One raised on
                // another thread waits for the lock and sees the flag cleared again.
                if (!_isreconnect)
                {
                    _logger.Log(LogType.WARNING, "Disconnected");
                    _hubServerProvider.Connect();
                }
            }
        }

        /// <summary>
        /// On a connection error, forces a disconnect unless the provider reports OnRequest. That
        /// disconnect can then raise Disconnected, which leads to Connect.
        /// </summary>
        private void HubServerProviderOnConnectionError(object sender, EventArgs eventArgs)
        {
            _logger.Log(LogType.WARNING, "Connection error");
            var status = _hubServerProvider.GetConnectionStatus();
            var exception = sender as Exception;
            // The provider returns an int, so the enum value is cast for the comparison.
            if (status != (int)StatusEnum.OnRequest)
            {
                _hubServerProvider.Disconnect();
            }
        }

        /// <summary>
        /// Only logs; no reconnect or state change follows a connecting error.
        /// </summary>
        private void HubServerProviderOnConnectingError(object sender, EventArgs eventArgs)
        {
            _logger.Log(LogType.WARNING, "Connecting error");
        }

        /// <summary>
        /// Attaches the form used to bring the window to the front; it replaces any earlier form.
        /// </summary>
        public void SetMainForm(IMainForm form)
        {
            _mainForm = form;
        }

        public IMainForm GetMainForm()
        {
            return _mainForm;
        }

        /// <summary>
        /// Handles the provider's auto-reconnect event with the same locked sequence as the manual
        /// Reconnect method. While it runs, the Disconnected handler will not start a second
        /// Connect.
        /// </summary>
        private void HubServerProviderOnAutoReconnecting(object sender, EventArgs eventArgs)
        {
            _logger.Log(LogType.INFO, "Reconnect automatically");
            _azureLogger.TrackEvent("Reconnect automatically", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "HubServerProviderOnAutoReconnecting"},
                    {"ApplicationAction",               "Reconnect Media Bridge Automatically" },
                },
                GetAzureLogProperties()
            });
            // The flag is set and cleared inside the same lock that the Disconnected handler
            // takes, so that handler never sees a half-finished reconnect.
            lock (_connectLocker)
            {
                _isreconnect = true;
                _logger.Log(LogType.INFO, "Reconnecting..");
                _azureLogger.TrackEvent("Reconnecting..", new IDictionary<string, string>[]
                {
                    new Dictionary<string, string>
                    {
                        {"Source",                          "HubServerProviderOnAutoReconnecting"},
                    },
                    GetAzureLogProperties()
                });
                _hubServerProvider.Reconnect();
                _logger.Log(LogType.DEBUG, "Reconnect done.");
                _azureLogger.TrackEvent("Reconnect done.", new IDictionary<string, string>[]
                {
                    new Dictionary<string, string>
                    {
                        {"Source",                          "HubServerProviderOnAutoReconnecting"},
                    },
                    GetAzureLogProperties()
                });
                // Not reached if the provider's Reconnect throws, so the flag would then remain
                // true.
                _isreconnect = false;
            }
        }

        /// <summary>
        /// Raised by the provider to halt both ping timers. Nothing here restarts them; the ping
        /// timer is next touched by ResetTimer when a bridge request arrives.
        /// </summary>
        private void HubServerProviderOnStopScheduler(object sender, EventArgs eventArgs)
        {
            _logger.Log(LogType.INFO, "Stop ping timer and check ping timer");
            try
            {
                _scheduler.StopTimer(_pingTimer);
                _scheduler.StopTimer(_checkPingTimer);
            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERROR, $"HubServerProviderOnStopScheduler Exception, {exception.GetBaseException()}");
                _azureLogger.TrackException(exception.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "HubServerProviderOnStopScheduler"},
                        },
                        GetAzureLogProperties()
                    });
            }
        }

        /// <summary>
        /// Records the start and opens the hub connection. The ping timers are not started here;
        /// InitScheduler creates them separately.
        /// </summary>
        public void StartHub()
        {
            _azureLogger.TrackEvent("Start media bridge", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "StartHub"},
                    {"ApplicationAction",               "Start Media Bridge" },
                },
                GetAzureLogProperties()
            });
            // The connection outcome is reported back through the events subscribed in the
            // constructor.
            _hubServerProvider.Connect();
        }

        /// <summary>
        /// Shuts the connection down for good.
        /// </summary>
        public void StopHub()
        {
            _azureLogger.TrackEvent("Stop media bridge", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "StopHub"},
                    {"ApplicationAction",               "Stop Media Bridge" },
                },
                GetAzureLogProperties()
            });
            // Removed before Disconnect so the resulting Disconnected event does not reach the
            // handler that would call Connect again.
            _hubServerProvider.Disconnected -= HubServerProviderOnDisconnected;
            _hubServerProvider.Disconnect();
        }

        /// <summary>
        /// Manual reconnect. It holds _connectLocker with _isreconnect set, so Disconnected events
        /// raised meanwhile do not start a parallel Connect.
        /// </summary>
        public void Reconnect()
        {
            _logger.Log(LogType.INFO, "Reconnect manually");
            _azureLogger.TrackEvent("Reconnect manually", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "Reconnect"},
                    {"ApplicationAction",               "Reconnect Media Bridge Manually" },
                },
                GetAzureLogProperties()
            });
            // Shares the lock with the auto-reconnect handler, so a manual and an automatic
            // reconnect never run at the same time.
            lock (_connectLocker)
            {
                _isreconnect = true;
                _logger.Log(LogType.INFO, "Reconnecting..");
                _azureLogger.TrackEvent("Reconnecting..", new IDictionary<string, string>[]
                {
                    new Dictionary<string, string>
                    {
                        {"Source",                          "Reconnect"},
                    },
                    GetAzureLogProperties()
                });
                _hubServerProvider.Reconnect();
                _logger.Log(LogType.DEBUG, "Reconnect done.");
                _azureLogger.TrackEvent("Reconnect done.", new IDictionary<string, string>[]
                {
                    new Dictionary<string, string>
                    {
                        {"Source",                          "Reconnect"},
                    },
                    GetAzureLogProperties()
                });
                _isreconnect = false;
            }
        }
        
        /// <summary>
        /// Passes the provider's status through as an int; the value is compared against StatusEnum
        /// values elsewhere.
        /// </summary>
        public int GetConnectionStatus()
        {
            return _hubServerProvider.GetConnectionStatus();
        }

        /// <summary>
        /// Handles a hub request to open device bId for a patient. It first treats the request as
        /// proof the link is alive and drops repeats within five seconds. It then looks up the
        /// device, reports progress to the hub under rId, and opens either a TWAIN bridge or a
        /// generic bridge that will call back into this class.
        /// </summary>
        public void Receive_BridgeRequestInit(string rId,
            string bId,
            string patientId,
            string patientNo,
            string firstName,
            string lastName,
            DateTime? dateOfBirth)
        {
            // Any request from the hub counts as a successful ping, clearing a pending OnRequest
            // status.
            lock (_pingLocker)
            {
                _pingStatus = StatusEnum.Successful;
            }

            try
            {
                // Restarts the ping period from now and cancels a pending check. This is done
                // before the duplicate filter, so even dropped repeats keep the link counted
                // alive.
                _scheduler.ResetTimer(_pingTimer);
                _scheduler.StopTimer(_checkPingTimer);
            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERROR, $"Receive_BridgeRequestInit Exception, {exception.GetBaseException()}");
                _azureLogger.TrackException(exception.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_BridgeRequestInit-Timer"},
                        },
                        GetAzureLogProperties()
                    });
            }

            // Filters repeated requests. For example, requests at 10:00:00, 10:00:03 and 10:00:06
            // give 3 seconds, so the second is dropped. The third is measured from the last
            // accepted one, 6 seconds, so it passes.
            lock (_locker)
            {
                // A DateTime can never equal null, so this test always passes and the elapsed-time
                // check always runs.
                if (_lastRequestTime != null)
                {
                    var seconds = (DateTime.Now - _lastRequestTime).TotalSeconds;
                    if (seconds < 5)
                        return;
                }

                // Only accepted requests move the window forward; dropped repeats leave the
                // timestamp unchanged.
                _lastRequestTime = DateTime.Now;
            }
            var message = "";
            _logger.Log(LogType.INFO, $"Received bridge init ({bId})");
            _azureLogger.TrackEvent($"Received bridge init ({bId})", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "Receive_BridgeRequestInit"},
                    {"rId",                             rId },
                    {"bId",                             bId},
                    {"patientId",                       patientId},
                    {"patientNo",                       patientNo},
                    {"patientFirstName",                firstName},
                    {"patientLastName",                 lastName},
                    {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                },
                GetAzureLogProperties()
            });
            try
            {
                // Matches bId against device names ignoring case; with duplicate names the first
                // in the list is used.
                var device = _deviceSettings.FirstOrDefault(c => string.Equals(c.Name, bId, StringComparison.InvariantCultureIgnoreCase));
                // An unknown device is only reported to the hub as a progress message. No bridge
                // is opened, and execution continues to the closing log below.
                if (device == null)
                {
                    message = "Device not found! Please setup device before continue.";
                    _logger.Log(LogType.ERROR, "Received bridge init");
                    _azureLogger.TrackEvent("Received bridge init error: Device not found", new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_BridgeRequestInit"},
                            {"rId",                             rId },
                            {"bId",                             bId},
                            {"patientId",                       patientId},
                            {"patientNo",                       patientNo},
                            {"patientFirstName",                firstName},
                            {"patientLastName",                 lastName},
                            {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                        },
                        GetAzureLogProperties()
                    });
                    // Not awaited; the continuation only logs a failed notification, and this
                    // method carries on at once.
                    _hubServerProvider.NotifyBridgeProgress(rId, message).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            _logger.Log(LogType.ERROR, "There was an error invoking bridge progress: " + task.Exception?.GetBaseException());
                            _azureLogger.TrackException(task.Exception?.GetBaseException(), new IDictionary<string, string>[]
                            {
                                new Dictionary<string, string>
                                {
                                    {"Source",                          "Receive_BridgeRequestInit"},
                                    {"rId",                             rId },
                                    {"bId",                             bId},
                                    {"patientId",                       patientId},
                                    {"patientNo",                       patientNo},
                                    {"patientFirstName",                firstName},
                                    {"patientLastName",                 lastName},
                                    {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                                },
                                GetAzureLogProperties()
                            });
                        }
                    });
                }
                else
                {
                    // The type string is copied so the TWAIN label can include bId for the log
                    // without changing device.Type, which the second switch uses.
                    var type = device.Type;
                    switch (device.Type)
                    {
                        case "TwainBridgeProvider":
                            message = $"Device is ready! Waiting to Acquire...";
                            // For example, a device named "Cam1" of TWAIN type is logged as
                            // "TwainBridgeProvider (Cam1)".
                            type = $"{type} ({bId})";
                            break;
                        default:
                            message = $"Device is ready! Launching application...";
                            break;
                    }
                    // Sent before the bridge opens and without waiting, so the hub may see "ready"
                    // before the device or application actually starts.
                    _hubServerProvider.NotifyBridgeProgress(rId, message).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            _logger.Log(LogType.ERROR, "There was an error invoking bridge progress: " + task.Exception?.GetBaseException());
                            _azureLogger.TrackException(task.Exception?.GetBaseException(), new IDictionary<string, string>[]
                            {
                                new Dictionary<string, string>
                                {
                                    {"Source",                          "Receive_BridgeRequestInit"},
                                    {"rId",                             rId },
                                    {"bId",                             bId},
                                    {"patientId",                       patientId},
                                    {"patientNo",                       patientNo},
                                    {"patientFirstName",                firstName},
                                    {"patientLastName",                 lastName},
                                    {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                                },
                                GetAzureLogProperties()
                            });
                        }
                    });

                    _logger.Log(LogType.INFO, $"Init Bridge Type: {type}, PatientId:{patientId}, PatientNo:{patientNo}");
                    _azureLogger.TrackEvent($"Init Bridge Type: {type}, PatientId:{patientId}, PatientNo:{patientNo}", new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_BridgeRequestInit"},
                            {"rId",                             rId },
                            {"bId",                             bId},
                            {"patientId",                       patientId},
                            {"patientNo",                       patientNo},
                            {"patientFirstName",                firstName},
                            {"patientLastName",                 lastName},
                            {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                        },
                        GetAzureLogProperties()
                    });
                    // Selects the bridge by the same type string as above. The TWAIN path reports
                    // back through onDataTransferred and every other type through onOpenCompleted,
                    // and both receive rId as their request id.
                    switch (device.Type)
                    {
                        case "TwainBridgeProvider":
                            // Brings the main window forward for the scan; a null _mainForm throws
                            // here and is caught below, so no bridge opens.
                            _mainForm.GetFocus();
                            var twainBridgeProvider = _twainFactory.GetBridge(device.Type);
                            // The handler is registered before Open so a transfer completing
                            // during Open is not missed.
                            twainBridgeProvider.RegisterDataTransferred(onDataTransferred);
                            // The TWAIN bridge takes the device's Source value, not the whole
                            // device setting, plus an empty final argument.
                            twainBridgeProvider.Open(rId, device.Source, patientId, patientNo, firstName, lastName, dateOfBirth, "");
                            break;
                        default:
                            var bridgeProvider = _bridgeFactory.GetBridge(device.Type);
                            bridgeProvider.RegisterOpenCompleted(onOpenCompleted);
                            // Generic bridges receive the whole device setting and report
                            // completion through onOpenCompleted.
                            bridgeProvider.Open(rId, patientId, patientNo, firstName, lastName, dateOfBirth, device, "");
                            break;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERROR, $"There was an error received bridge init ({bId}): {ex.GetBaseException()}");
                _azureLogger.TrackException(ex.GetBaseException(), new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_BridgeRequestInit"},
                            {"rId",                             rId },
                            {"bId",                             bId},
                            {"patientId",                       patientId},
                            {"patientNo",                       patientNo},
                            {"patientFirstName",                firstName},
                            {"patientLastName",                 lastName},
                            {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                        },
                        GetAzureLogProperties()
                    });
            }
            // Runs after success, after an unknown device and after a caught error alike; only a
            // filtered duplicate skips it.
            _logger.Log(LogType.INFO, $"Received bridge init {patientId} {firstName} {lastName} {dateOfBirth:MMM-dd-yyyy}");
            _azureLogger.TrackEvent($"Received bridge init {patientId} {firstName} {lastName} {dateOfBirth:MMM-dd-yyyy}", new IDictionary<string, string>[]
                    {
                        new Dictionary<string, string>
                        {
                            {"Source",                          "Receive_BridgeRequestInit"},
                            {"rId",                             rId },
                            {"bId",                             bId},
                            {"patientId",                       patientId},
                            {"patientNo",                       patientNo},
                            {"patientFirstName",                firstName},
                            {"patientLastName",                 lastName},
                            {"patientDob",                      $"{dateOfBirth:MMM-dd-yyyy}" }
                        },
                        GetAzureLogProperties()
                    });
        }
        /// <summary>
        /// Stores the log view.
        /// </summary>
        public void SetLogView(ILogView logView)
        {
            _logView = logView;
        }
        /// <summary>
        /// Optional view; onDataTransferred adds a row to it after a successful upload only when it
        /// is set.
        /// </summary>
        public void SetFileListView(IFileListView fileListView) {
            _fileListView = fileListView;
        }
        /// <summary>
        /// Callback from a TWAIN bridge once a file is acquired. It tells the hub, uploads the file
        /// for the patient, reports the new media id and adds the file to the list view. As an
        /// async void method, its exceptions outside the try blocks are not caught by the caller.
        /// </summary>
        public async void onDataTransferred(string requestId, Patient patient, TemporaryFile file)
        {
            _logger.Log(LogType.INFO, $"Begin Data Transfer");
            _azureLogger.TrackEvent($"Begin Data Transfer", new IDictionary<string, string>[]
            {
                new Dictionary<string, string>
                {
                    {"Source",                          "onDataTransferred"},
                    {"rId",                             requestId },
                    {"patientNo",                       patient.PatientNo},
                    {"patientFirstName",                patient.Firstname},
                    {"patientLastName",                 patient.Lastname},
                    {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                },
                GetAzureLogProperties()
            });
            try
            {
                // The await waits on the ContinueWith task, which completes normally even when the
                // notification faults. A failed progress message is therefore logged and the
                // upload still runs.
                await _hubServerProvider.NotifyBridgeProgress(requestId, "Media acquired! Uploading media...").ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        _logger.Log(LogType.ERROR, "There was an error invoking bridge progress: " + task.Exception?.GetBaseException());
                        _azureLogger.TrackException(task.Exception?.GetBaseException(), new IDictionary<string, string>[]
                                {
                                    new Dictionary<string, string>
                                    {
                                        {"Source",                          "onDataTransferred"},
                                        {"rId",                             requestId },
                                        {"patientNo",                       patient.PatientNo},
                                        {"patientFirstName",                patient.Firstname},
                                        {"patientLastName",                 patient.Lastname},
                                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                                    },
                                    GetAzureLogProperties()
                                });
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERROR, $"There was an error uploading media: {ex.GetBaseException()}");
                _azureLogger.TrackException(ex.GetBaseException(), new IDictionary<string, string>[]
                                {
                                    new Dictionary<string, string>
                                    {
                                        {"Source",                          "onDataTransferred"},
                                        {"rId",                             requestId },
                                        {"patientNo",                       patient.PatientNo},
                                        {"patientFirstName",                patient.Firstname},
                                        {"patientLastName",                 patient.Lastname},
                                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                                    },
                                    GetAzureLogProperties()
                                });
            }
            try
            {
                // Uploads under the patient's Identifier. The returned media's Identifier goes
                // into the report below, so a null result throws and takes the failure branch.
                var media = await _mediaService.UploadMedias(patient.Identifier, file);
                // Like the progress call above, a failed report is only logged; the method still
                // focuses the form and lists the file.
                await _hubServerProvider.NotifyBridgeReport(requestId, "Media uploaded! Start image processing...", patient.Identifier, media.Identifier)
                    .ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            _logger.Log(LogType.ERROR, "There was an error invoking bridge report: " + task.Exception?.GetBaseException());
                            _azureLogger.TrackException(task.Exception?.GetBaseException(), new IDictionary<string, string>[]
                                {
                                    new Dictionary<string, string>
                                    {
                                        {"Source",                          "onDataTransferred"},
                                        {"rId",                             requestId },
                                        {"patientNo",                       patient.PatientNo},
                                        {"patientFirstName",                patient.Firstname},
                                        {"patientLastName",                 patient.Lastname},
                                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                                    },
                                    GetAzureLogProperties()
                                });
                        }
                    });
                // Refocuses the window after upload; if _mainForm is null this throws into the
                // catch, which reports the upload as failed.
                _mainForm.GetFocus();
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERROR, $"There was an error uploading media: {ex.GetBaseException()}");
                _azureLogger.TrackException(ex.GetBaseException(), new IDictionary<string, string>[]
                                {
                                    new Dictionary<string, string>
                                    {
                                        {"Source",                          "onDataTransferred"},
                                        {"rId",                             requestId },
                                        {"patientNo",                       patient.PatientNo},
                                        {"patientFirstName",                patient.Firstname},
                                        {"patientLastName",                 patient.Lastname},
                                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                                    },
                                    GetAzureLogProperties()
                                });
                // Tells the hub the upload failed; its own failure is only logged locally, because
                // the method is already in an error path.
                try
                {
                    await _hubServerProvider.NotifyBridgeProgress(requestId, "Media upload failed!");
                }
                catch (Exception exception)
                {
                    _logger.Log(LogType.ERROR, "There was an error invoking bridge progress: " + exception.GetBaseException());
                }
                // Skips adding the file to the list view, so only uploaded files appear there.
                return;
            }
            try {
                // The view is optional, and a failure to add the row is logged without affecting
                // the completed upload.
                if (_fileListView != null) {
                    _fileListView.AddLineItem(patient, file);
                }
            } catch (Exception ex) {
                _logger.Log(LogType.ERROR, $"There was an error adding media to list: {ex.GetBaseException()}");
                _azureLogger.TrackException(ex.GetBaseException(), new IDictionary<string, string>[]
                                {
                                    new Dictionary<string, string>
                                    {
                                        {"Source",                          "onDataTransferred"},
                                        {"rId",                             requestId },
                                        {"patientNo",                       patient.PatientNo},
                                        {"patientFirstName",                patient.Firstname},
                                        {"patientLastName",                 patient.Lastname},
                                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                                    },
                                    GetAzureLogProperties()
                                });
            }
        }

        /// <summary>
        /// Callback from a generic bridge once its external application has started. It sends a
        /// final progress message marked "end" for the request.
        /// </summary>
        public async void onOpenCompleted(string requestId, Patient patient)
        {
            _logger.Log(LogType.INFO, $"Application started");
            _azureLogger.TrackEvent($"Application started", new IDictionary<string, string>[]
                {
                    new Dictionary<string, string>
                    {
                        {"Source",                          "onOpenCompleted"},
                        {"rId",                             requestId },
                        {"patientNo",                       patient.PatientNo},
                        {"patientFirstName",                patient.Firstname},
                        {"patientLastName",                 patient.Lastname},
                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                    },
                    GetAzureLogProperties()
                });
            // The extra "end" argument is passed only here, on the generic path; a failed send is
            // logged by the continuation and not thrown.
            await _hubServerProvider.NotifyBridgeProgress(requestId, "Application started!", "end").ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    _logger.Log(LogType.ERROR, "There was an error invoking bridge report: " + task.Exception?.GetBaseException());
                    _azureLogger.TrackException(task.Exception?.GetBaseException(), new IDictionary<string, string>[]
                                {
                                    new Dictionary<string, string>
                                    {
                                        {"Source",                          "onOpenCompleted"},
                                        {"rId",                             requestId },
                                        {"patientNo",                       patient.PatientNo},
                                        {"patientFirstName",                patient.Firstname},
                                        {"patientLastName",                 patient.Lastname},
                                        {"patientDob",                      $"{patient.DateOfBirth:MMM-dd-yyyy}" }
                                    },
                                    GetAzureLogProperties()
                                });
                }
            });
        }
    }
}
