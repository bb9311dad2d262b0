/*
 * Contract for uploading a temporary file as media for a patient identifier, returning a Media.
 */
using System.Threading.Tasks;
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Clients.Contract
{
    public interface IMediaService
    {
        Task<Media> UploadMedias(string patientIdentifier, TemporaryFile temporaryFile);
    }
}
