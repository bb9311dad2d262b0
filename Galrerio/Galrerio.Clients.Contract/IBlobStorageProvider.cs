/*
 * Uploads a local temporary file to a storage access uri.
 */
using System.Threading.Tasks;
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Clients.Contract
{
    public interface IBlobStorageProvider
    {
        Task UploadFile(string accessKeyUri, TemporaryFile temporaryFile);
    }
}
