// Stand-in for ImageProcessor's ImageFactory (the package is not served here): only the members that
// ImageHelper calls, reading the real image and its EXIF property items through System.Drawing.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private readonly bool _preserveExifData;

        public ImageFactory(bool preserveExifData = false)
        {
            _preserveExifData = preserveExifData;
        }

        public Image Image { get; private set; }

        public SupportedImageFormat CurrentImageFormat { get; private set; }

        public ConcurrentDictionary<int, PropertyItem> ExifPropertyItems { get; } = new ConcurrentDictionary<int, PropertyItem>();

        // Loaded through a file: Mono's System.Drawing reads the EXIF items of a file only.
        public ImageFactory Load(byte[] bytes)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, bytes);
                return Load(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        public ImageFactory Load(string imagePath)
        {
            using (var image = Image.FromFile(imagePath))
            {
                Image = new Bitmap(image);
                var codec = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == image.RawFormat.Guid);
                CurrentImageFormat = new SupportedImageFormat(codec.FilenameExtension.Split(';')[0].TrimStart('*', '.').ToLowerInvariant(), codec.MimeType);
                ExifPropertyItems.Clear();
                if (_preserveExifData)
                {
                    foreach (var item in image.PropertyItems)
                    {
                        ExifPropertyItems[item.Id] = item;
                    }
                }
            }
            return this;
        }

        public void Dispose()
        {
            Image?.Dispose();
        }
    }

    public class SupportedImageFormat
    {
        public SupportedImageFormat(string defaultExtension, string mimeType)
        {
            DefaultExtension = defaultExtension;
            MimeType = mimeType;
        }

        public string DefaultExtension { get; }

        public string MimeType { get; }
    }
}
