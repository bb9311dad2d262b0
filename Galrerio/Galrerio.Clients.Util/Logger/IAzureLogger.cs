/*
 * Contract for reporting exceptions and named events, each with any number of string property
 * dictionaries attached.
 */
using System;
using System.Collections.Generic;

namespace Galrerio.Clients.Util.Logger
{
    public interface IAzureLogger
    {
        void TrackException(Exception exception, params IDictionary<string, string>[] properties);

        void TrackEvent(string eventName, params IDictionary<string, string>[] properties);
    }
}
