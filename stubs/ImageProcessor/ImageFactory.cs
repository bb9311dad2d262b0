// Stand-in for ImageProcessor's ImageFactory (the package is not served here): only the members that
// ImageHelper calls, reading the real image and its EXIF property items through System.Drawing.
// Numeric EXIF values of a big-endian ("MM") image are put into the machine's byte order, as GDI+ hands them over.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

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
                    var swap = IsBigEndian(imagePath) == BitConverter.IsLittleEndian;
                    foreach (var item in image.PropertyItems)
                    {
                        if (swap)
                        {
                            ToOtherByteOrder(item);
                        }
                        ExifPropertyItems[item.Id] = item;
                    }
                }
            }
            return this;
        }

        // The TIFF header, at the start of a TIFF file or after a JPEG's Exif APP1 marker, names the byte order
        private static bool IsBigEndian(string imagePath)
        {
            var bytes = new byte[65536];
            using (var stream = File.OpenRead(imagePath))
            {
                var header = Encoding.ASCII.GetString(bytes, 0, stream.Read(bytes, 0, bytes.Length));
                return header.StartsWith("MM") || header.Contains("Exif\0\0MM");
            }
        }

        private static void ToOtherByteOrder(PropertyItem item)
        {
            // Shorts 2 bytes; longs, floats and each half of a rational 4; doubles 8; bytes, ASCII and undefined stay
            var size = new[] { 3, 8 }.Contains(item.Type) ? 2 : new[] { 4, 5, 9, 10, 11 }.Contains(item.Type) ? 4 : item.Type == 12 ? 8 : 0;
            var value = item.Value;
            for (var i = 0; size > 0 && i + size <= value.Length; i += size)
            {
                Array.Reverse(value, i, size);
            }
            item.Value = value;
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
