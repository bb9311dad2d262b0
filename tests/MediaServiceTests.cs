/*
 * Runs MediaService and MediaApiProvider against the live API and blob storage named in the
 * application settings. MediaApi builds a provider whose token provider uses the given client
 * secret, so one test can upload with the configured secret and the other can fail authentication
 * on purpose.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Galrerio.Clients.ApiProvider;
using Galrerio.Clients.ApiProvider.Common;
using Galrerio.Clients.BlobStorageProvider;
using Galrerio.Clients.Service;
using Galrerio.Entity.Clients.Core;
using Galrerio.MediaModule.ImageProcessing;
using Xunit;

namespace Galrerio.Tests
{
    public class MediaServiceTests
    {
        private static MediaApiProvider MediaApi(string clientSecret)
        {
            var json = new JsonSerializeProvider();
            var settings = ConfigurationManager.AppSettings;
            var token = new ApiOAuthTokenProvider(settings["TokenServiceUrl"], settings["ApiClientId"], clientSecret, json);
            return new MediaApiProvider(settings["ApiServiceUrl"], token, json, new ImageHelper());
        }

        [Fact]
        public async Task UploadMediasUploadsTheBlobAndValidatesTheMedia()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            new Bitmap(6, 4).Save(path, ImageFormat.Jpeg);
            var api = MediaApi(ConfigurationManager.AppSettings["ApiClientSecret"]);

            var media = await new MediaService(api, new BlobStorageProvider()).UploadMedias("pid-1", new TemporaryFile { FileName = "scan.jpg", FullPath = path });

            // Single fails unless exactly one listed media has the uploaded identifier.
            var listed = (await api.ListAsync()).Single(m => m.Identifier == media.Identifier);
            // The blob served at AccessKeyUri must match the local file byte for byte.
            Assert.Equal(File.ReadAllBytes(path), new WebClient().DownloadData(listed.AccessKeyUri));
        }

        [Fact]
        public async Task WrongClientSecretSurfacesAsException()
        {
            // A bad secret surfaces from ListAsync as a WebException carrying a 401 response
            // rather than being swallowed.
            var exception = await Assert.ThrowsAsync<WebException>(() => MediaApi("wrong").ListAsync());

            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)exception.Response).StatusCode);
        }
    }
}
