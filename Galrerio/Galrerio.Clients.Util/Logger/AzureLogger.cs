/*
 * Sends exceptions and events to Application Insights and flushes after every call. It picks the
 * staging or live instrumentation key from the environment name. The Telemetry property builds the
 * TelemetryClient on first use and caches it. If logging is disabled, the key is blank or building
 * the client throws, the property yields null and the Track methods return without sending
 * anything.
 */
using Microsoft.ApplicationInsights;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Galrerio.Clients.Util.Logger
{
    public class AzureLogger : IAzureLogger
    {
        private TelemetryClient _telemetry;
        private string _environment;
        private string _stagingInstrumentationKey;
        private string _liveInstrumentationKey;
        private bool _disableAzureLog;
        public AzureLogger(String environment, Boolean disableAzureLog, String stagingInstrumentationKey, String liveInstrumentationKey)
        {
            _environment = environment;
            _disableAzureLog = disableAzureLog;
            _stagingInstrumentationKey = stagingInstrumentationKey;
            _liveInstrumentationKey = liveInstrumentationKey;
        }

        /// <summary>
        /// The checks run in order: the disabled flag, then an environment equal to the literal
        /// "{0}" (case and surrounding spaces ignored), then the cached client. Only after these
        /// does it build a new client. While no client is cached, each read of this property tries
        /// to build one again.
        /// </summary>
        private TelemetryClient Telemetry =>
            _disableAzureLog ? null :
            !string.IsNullOrWhiteSpace(_environment) && _environment.ToLower().Trim() == "{0}" ? null :
            _telemetry != null ? _telemetry :
            new Func<TelemetryClient>(() =>
            {
                // Live is the default key; "stg", "staging", "test" or "testing", in any case and
                // trimmed, switch to the staging key.
                var key = _liveInstrumentationKey;
                if (!string.IsNullOrWhiteSpace(_environment) && (_environment.ToLower().Trim() == "stg" ||
                     _environment.ToLower().Trim() == "staging"
                     || _environment.ToLower().Trim() == "test" || _environment.ToLower().Trim() == "testing"))
                    key = _stagingInstrumentationKey;
                if (string.IsNullOrWhiteSpace(key))
                    return null;
                // Any exception while building the configuration or the client is swallowed and
                // null is returned, so a failure to set up logging does not reach the caller.
                try
                {
                    var config = new Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration
                    {
                        ConnectionString = $"InstrumentationKey={key};"
                    };
                    _telemetry = new TelemetryClient(config);
                    return _telemetry;
                }
                catch (Exception)
                {

                }
                return null;
            })();

        public void TrackException(Exception exception, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (Telemetry == null) return;
            Telemetry.TrackException(exception, properties, metrics);
            // Flushing after each item sends it right away instead of leaving it in the client's
            // buffer.
            Telemetry.Flush();
        }

        public void TrackException(Exception exception, params IDictionary<string, string>[] properties)
        {
            if (Telemetry == null) return;
            if (properties == null || properties.Length == 0)
            {
                Telemetry.TrackException(exception);
                Telemetry.Flush();
            }
            else
            {
                // Merges all the property dictionaries into one. On a duplicate key the later
                // dictionary wins, e.g. {a:1} followed by {a:2} sends a=2.
                var propertiesDic = new Dictionary<string, string>();
                foreach (var property in properties)
                {
                    property.ToList().ForEach(pair => propertiesDic[pair.Key] = pair.Value);
                }
                Telemetry.TrackException(exception, propertiesDic);
                Telemetry.Flush();
            }
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (Telemetry == null) return;
            Telemetry.TrackEvent(eventName, properties, metrics);
            Telemetry.Flush();
        }

        public void TrackEvent(string eventName, params IDictionary<string, string>[] properties)
        {
            if (Telemetry == null) return;
            if (properties == null || properties.Length == 0)
            {
                Telemetry.TrackEvent(eventName);
                Telemetry.Flush();
            }
            else
            {
                // Same merge as the exception overload, with later keys winning.
                var propertiesDic = new Dictionary<string, string>();
                foreach (var property in properties)
                {
                    property.ToList().ForEach(pair => propertiesDic[pair.Key] = pair.Value);
                }
                Telemetry.TrackEvent(eventName, propertiesDic);
                Telemetry.Flush();
            }
        }


    }
}
