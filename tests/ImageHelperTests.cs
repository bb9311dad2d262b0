/*
 * Checks that ImageHelper reads the dimensions, extension, content type and EXIF fields of a JPEG
 * both from bytes and from a file path, and that a BMP yields null EXIF. The JPEG is built by
 * hand. JpegWithExif lays out a TIFF header and two directories made by Ifd, wraps them in an APP1
 * segment and splices that segment into an encoded bitmap. Rational, Ascii and InOrder supply the
 * field bytes, and InOrder reads _motorola, so one theory covers both byte orders.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Galrerio.MediaModule.ImageProcessing;
using Xunit;

namespace Galrerio.Tests
{
    public class ImageHelperTests
    {
        /// <summary>
        /// Set at the start of each theory case before any bytes are built; xUnit creates a new
        /// instance for each case.
        /// </summary>
        private bool _motorola;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadsSizeFormatAndExifByBytesAndByPath(bool motorola)
        {
            _motorola = motorola;
            var bytes = JpegWithExif();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            File.WriteAllBytes(path, bytes);
            var helper = new ImageHelper();

            // Both overloads must yield the same metadata, so the assertions run once for each
            // overload.
            foreach (var meta in new[] { helper.GetImageMetaData(bytes), helper.GetImageMetaData(path) })
            {
                Assert.Equal((7, 5, "jpg", "image/jpeg"), (meta.MediaWidth, meta.MediaHeight, meta.Extension, meta.ContentType));
                var exif = meta.ImageExif;
                Assert.Equal(("1/60", "2.8", "200", "50"), (exif.Exposure, exif.FStop, exif.IsoSpeed, exif.FocalLength));
                Assert.Equal(("Dr Who", "Acme", "X1", "Sw 1"), (exif.Creator, exif.Make, exif.Model, exif.Software));
                Assert.Equal(new DateTime(2019, 12, 31, 23, 59, 58), exif.DateTaken);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), exif.DateTime);
            }
        }

        [Fact]
        public void ImageWithoutExifHasNoExif()
        {
            var stream = new MemoryStream();
            new Bitmap(3, 2).Save(stream, ImageFormat.Bmp);

            var meta = new ImageHelper().GetImageMetaData(stream.ToArray());

            Assert.Equal((3, 2, "bmp", "image/bmp"), (meta.MediaWidth, meta.MediaHeight, meta.Extension, meta.ContentType));
            Assert.Null(meta.ImageExif);
        }

        private byte[] JpegWithExif()
        {
            var ifd0 = new (int, int, byte[])[]
            {
                (0x010F, 2, Ascii("Acme")), (0x0110, 2, Ascii("X1")), (0x0131, 2, Ascii("Sw 1")),
                (0x0132, 2, Ascii("2020:01:02 03:04:05")), (0x013B, 2, Ascii("Dr Who")), (0x8769, 4, new byte[4])
            };
            // The last entry's placeholder is replaced by the offset of the second directory,
            // which follows IFD0 directly. Measuring IFD0 before this patch is valid because the
            // placeholder is already four bytes long.
            ifd0[5].Item3 = InOrder(BitConverter.GetBytes(8 + Ifd(8, ifd0).Length));
            // Offsets count from the start of the TIFF header, which is 8 bytes, hence 8 plus
            // IFD0's length.
            var exif = Ifd(8 + Ifd(8, ifd0).Length,
                (0x829A, 5, Rational(1, 60)), (0x829D, 5, Rational(28, 10)), (0x8827, 3, InOrder(BitConverter.GetBytes((ushort)200))),
                (0x9003, 2, Ascii("2019:12:31 23:59:58")), (0x920A, 5, Rational(50, 1)));
            // The header bytes follow the chosen byte order and point to IFD0 at offset 8.
            var tiff = (_motorola ? new byte[] { 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8 } : new byte[] { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0 }).Concat(Ifd(8, ifd0)).Concat(exif).ToArray();
            var payload = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff).ToArray();
            var jpeg = new MemoryStream();
            new Bitmap(7, 5).Save(jpeg, ImageFormat.Jpeg);
            // The segment length is big-endian in both cases and counts its own two length bytes,
            // so a 200-byte payload gives 202.
            var app1 = new byte[] { 0xFF, 0xE1, (byte)((payload.Length + 2) >> 8), (byte)(payload.Length + 2) };
            // APP1 is inserted right after the first two bytes, the JPEG start marker, ahead of
            // the encoder's own segments.
            return jpeg.ToArray().Take(2).Concat(app1).Concat(payload).Concat(jpeg.ToArray().Skip(2)).ToArray();
        }

        /// <summary>
        /// Builds one directory as it will sit at offset: an entry count, 12-byte entries, a zero
        /// next-directory offset, then any values longer than four bytes. dataStart is where those
        /// values begin. For IFD0's six entries at offset 8 it is 8 + 2 + 72 + 4 = 86, so "Acme\0"
        /// (5 bytes) is stored at 86, while "X1\0" (3 bytes) is written inline and zero-padded.
        /// </summary>
        private byte[] Ifd(int offset, params (int Tag, int Type, byte[] Value)[] entries)
        {
            var head = new MemoryStream();
            var data = new MemoryStream();
            var writer = new BinaryWriter(head);
            writer.Write(InOrder(BitConverter.GetBytes((ushort)entries.Length)));
            var dataStart = offset + 2 + 12 * entries.Length + 4;
            foreach (var entry in entries)
            {
                writer.Write(InOrder(BitConverter.GetBytes((ushort)entry.Tag)));
                writer.Write(InOrder(BitConverter.GetBytes((ushort)entry.Type)));
                // For type 2 the count is the byte length including the trailing NUL; every other
                // entry here holds a single value.
                writer.Write(InOrder(BitConverter.GetBytes(entry.Type == 2 ? entry.Value.Length : 1)));
                if (entry.Value.Length <= 4)
                    writer.Write(entry.Value.Concat(new byte[4 - entry.Value.Length]).ToArray());
                else
                {
                    writer.Write(InOrder(BitConverter.GetBytes(dataStart + (int)data.Length)));
                    data.Write(entry.Value, 0, entry.Value.Length);
                }
            }
            // Writes the four-byte next-directory offset of zero, which needs no byte swap.
            writer.Write(0);
            data.WriteTo(head);
            return head.ToArray();
        }

        private static byte[] Ascii(string value) => Encoding.ASCII.GetBytes(value + "\0");

        /// <summary>
        /// Numerator, then denominator, four bytes each; the test expects 28/10 to be reported as
        /// 2.8 but 1/60 to stay a fraction.
        /// </summary>
        private byte[] Rational(int numerator, int denominator) => InOrder(BitConverter.GetBytes(numerator)).Concat(InOrder(BitConverter.GetBytes(denominator))).ToArray();

        // The test's EXIF is written in Intel order ("II") or, for _motorola, in Motorola order ("MM")
        private byte[] InOrder(byte[] littleEndian) => _motorola ? Enumerable.Reverse(littleEndian).ToArray() : littleEndian;
    }
}
