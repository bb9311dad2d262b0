using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Galrerio.Clients.Contract;
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Clients.BlobStorageProvider
{
    public class BlobStorageProvider : IBlobStorageProvider
    {
        // Uploads the file as a block blob to the SAS uri that the media API handed out.
        public async Task UploadFile(string accessKeyUri, TemporaryFile temporaryFile)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Put, accessKeyUri))
            {
                request.Content = new ByteArrayContent(File.ReadAllBytes(temporaryFile.FullPath));
                request.Headers.Add("x-ms-blob-type", "BlockBlob");
                (await client.SendAsync(request)).EnsureSuccessStatusCode();
            }
        }
    }
}
