/*
 * Calls the media REST API to list medias, to get an upload slot for a patient's file and to mark
 * an uploaded media as validated. Every call builds its client through CreateClient, which asks
 * the token provider for a bearer token first, so any request may trigger a token refresh. Bodies
 * and replies are JSON through the injected serializer. The two patient calls block and let a
 * WebException pass as it is, while ListAsync rethrows it without its inner exception.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Galrerio.Clients.ApiProvider.Common;
using Galrerio.Clients.Contract;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Clients.ApiProvider
{
    public class MediaApiProvider : IMediaApiProvider
    {
        private readonly string _apiServiceUrl;
        private readonly IApiClientTokenProvider _tokenProvider;
        private readonly IJsonSerializeProvider _jsonSerializeProvider;
        private readonly IImageHelper _imageHelper;

        public MediaApiProvider(string apiServiceUrl, IApiClientTokenProvider tokenProvider, IJsonSerializeProvider jsonSerializeProvider, IImageHelper imageHelper)
        {
            // Trailing slashes are cut because every path below starts with '/': a base of x/api/
            // becomes x/api, and then /medias is appended.
            _apiServiceUrl = apiServiceUrl.TrimEnd('/');
            _tokenProvider = tokenProvider;
            _jsonSerializeProvider = jsonSerializeProvider;
            _imageHelper = imageHelper;
        }

        public async Task<IList<Media>> ListAsync()
        {
            try
            {
                using (var client = CreateClient())
                {
                    return _jsonSerializeProvider.Deserialize<List<Media>>(await client.DownloadStringTaskAsync($"{_apiServiceUrl}/medias"));
                }
            }
            catch (WebException exception)
            {
                // Surfaced without its socket error, so that its status tells a network failure from the others.
                throw new WebException(exception.Message, null, exception.Status, exception.Response);
            }
        }

        public Media RequestMediaUploadAccess(string patientIdentifier, TemporaryFile temporaryFile)
        {
            // The request serializes to an object with FileName and the ImageMeta that the image
            // helper reads from the file at FullPath.
            var request = new { temporaryFile.FileName, ImageMeta = _imageHelper.GetImageMetaData(temporaryFile.FullPath) };
            using (var client = CreateClient())
            {
                // UploadString with no method argument sends a POST. The returned Media carries
                // the AccessKeyUri that the file is uploaded to next.
                return _jsonSerializeProvider.Deserialize<Media>(client.UploadString($"{_apiServiceUrl}/patients/{patientIdentifier}/medias", _jsonSerializeProvider.Serialize(request)));
            }
        }

        public Media ValidateMedia(string patientIdentifier, string mediaIdentifier)
        {
            using (var client = CreateClient())
            {
                // The POST has an empty body; the media identifier in the path selects what gets
                // validated.
                return _jsonSerializeProvider.Deserialize<Media>(client.UploadString($"{_apiServiceUrl}/patients/{patientIdentifier}/medias/{mediaIdentifier}/validate", ""));
            }
        }

        private WebClient CreateClient()
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            // The token is read once, when the client is built, so each request carries the token
            // that was current at its start.
            client.Headers[HttpRequestHeader.Authorization] = "Bearer " + _tokenProvider.GetAccessToken();
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return client;
        }
    }
}
