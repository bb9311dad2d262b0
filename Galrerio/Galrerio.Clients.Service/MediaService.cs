/*
 * Uploads a patient's temporary file as media in three ordered steps: the media API grants upload
 * access and returns a media record, the file goes to blob storage at that record's access key
 * URI, then the API validates the media by identifier.
 */
using System.Threading.Tasks;

using Galrerio.Clients.Contract;
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Clients.Service;

public class MediaService : IMediaService
{
    private readonly IMediaApiProvider _apiProvider;
    private readonly IBlobStorageProvider _blobStorageProvider;
    
    public MediaService(IMediaApiProvider apiProvider,
                        IBlobStorageProvider blobStorageProvider)
    {
        _apiProvider = apiProvider;
        _blobStorageProvider = blobStorageProvider;
    }

    public async Task<Media> UploadMedias(string patientIdentifier,
                                          TemporaryFile temporaryFile)
    {
        Media media = _apiProvider.RequestMediaUploadAccess(patientIdentifier,
                                                            temporaryFile);

        // Awaited so validation only starts after the upload completes.
        await _blobStorageProvider.UploadFile(media.AccessKeyUri,
                                              temporaryFile);

        // The validated record replaces the access record as the returned result.
        media = _apiProvider.ValidateMedia(patientIdentifier,
                                           media.Identifier);

        return media;
    }
}
