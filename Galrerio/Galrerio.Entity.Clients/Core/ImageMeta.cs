/*
 * Image size, type and EXIF data, sent when requesting upload access.
 */
namespace Galrerio.Entity.Clients.Core
{
    public class ImageMeta
    {
        public int MediaWidth { get; set; }
        public int MediaHeight { get; set; }
        public string Extension { get; set; }
        public string ContentType { get; set; }
        public ImageExif ImageExif { get; set; }
    }
}
