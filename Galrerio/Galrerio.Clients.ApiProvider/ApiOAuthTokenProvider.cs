/*
 * Gets an OAuth access token with the client-credentials grant and reuses it until shortly before
 * it expires. The client id and secret are form-posted to the token endpoint, and the injected
 * serializer parses the JSON reply. One lock makes concurrent callers wait for a single request
 * and share its token.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Galrerio.Clients.ApiProvider.Common;
using Galrerio.Clients.Util.Auth;

namespace Galrerio.Clients.ApiProvider
{
    public class ApiOAuthTokenProvider : IApiClientTokenProvider
    {
        private readonly string _tokenEndPoint;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly IJsonSerializeProvider _jsonSerializeProvider;
        private readonly object _locker = new object();
        private OAuthToken _token;

        public ApiOAuthTokenProvider(string tokenEndPoint, string clientId, string clientSecret, IJsonSerializeProvider jsonSerializeProvider)
        {
            _tokenEndPoint = tokenEndPoint;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _jsonSerializeProvider = jsonSerializeProvider;
        }

        // A client-credentials token, kept until it expires.
        public string GetAccessToken()
        {
            lock (_locker)
            {
                // The token is refreshed a minute early, so one expiring at 10:00:30 is replaced
                // from 09:59:30 on. ToUniversalTime reads an expiry of Unspecified kind as local
                // time.
                if (_token == null || _token.expires.ToUniversalTime() <= DateTime.UtcNow.AddMinutes(1))
                {
                    using (var client = new WebClient())
                    {
                        // A failed request throws out of the lock and keeps any earlier token, so
                        // the next call tries again.
                        var response = client.UploadValues(_tokenEndPoint, new NameValueCollection
                        {
                            {"grant_type", "client_credentials"},
                            {"client_id", _clientId},
                            {"client_secret", _clientSecret}
                        });
                        _token = _jsonSerializeProvider.Deserialize<OAuthToken>(Encoding.UTF8.GetString(response));
                    }
                }
                return _token.access_token;
            }
        }
    }
}
