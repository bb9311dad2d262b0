/*
 * Holds an OAuth token response read by Newtonsoft.Json, mapping the dotted ".expires" and
 * ".issued" JSON keys onto plain DateTime properties.
 */
using Newtonsoft.Json;
using System;

namespace Galrerio.Clients.Util.Auth
{
    public class OAuthToken
    {
        public string nonce { get; set; }
        public string scope { get; set; }
        public string access_token { get; set; }
        public string client_id { get; set; }
        [JsonProperty(PropertyName = ".expires")]
        public DateTime expires { get; set; }
        [JsonProperty(PropertyName = ".issued")]
        public DateTime issued { get; set; }
    }
}
