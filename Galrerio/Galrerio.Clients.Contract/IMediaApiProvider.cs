/*
 * Media API calls: listing is asynchronous, while upload access and validation block and return
 * the server's media record.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Clients.Contract
{
    public interface IMediaApiProvider
    {
        Task<IList<Media>> ListAsync();

        Media RequestMediaUploadAccess(string patientIdentifier, TemporaryFile temporaryFile);

        Media ValidateMedia(string patientIdentifier, string mediaIdentifier);
    }
}
