/*
 * Reads image metadata either from bytes in memory or from a file path.
 */
using Galrerio.Entity.Clients.Core;

namespace Galrerio.Device.Contract
{
    public interface IImageHelper
    {
        ImageMeta GetImageMetaData(byte[] fileBytes);

        ImageMeta GetImageMetaData(string fileFullPath);
    }
}
