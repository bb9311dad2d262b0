/*
 * Extracts image dimensions, format and a chosen set of EXIF fields into an ImageMeta. Both public
 * overloads load the image into an ImageFactory that keeps EXIF data, then pass it to the private
 * builder before the factory is disposed. The builder first fixes the byte order in LittleEndian,
 * which getStringValue and getNumericValue pass to ExifIO on every raw read. Those lookups decode
 * a PropertyItem by its EXIF type code, and getDateValue parses the string form. Fields that are
 * missing or empty are simply not assigned on ImageExif.
 */
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Core;
using ImageProcessor.Imaging.MetaData;
using ImageProcessor;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Galrerio.MediaModule.ImageProcessing
{
    public class ImageHelper : IImageHelper
    {
        /// <summary>
        /// Byte order passed to every ExifIO read. It is overwritten with true at the start of each
        /// metadata build, so a value set from outside does not last past the next call.
        /// </summary>
        public bool LittleEndian { get; set; }
        //Get the Information of the image file.
        public ImageMeta GetImageMetaData(byte[] fileBytes)
        {
            using (var imageFactory = new ImageFactory(preserveExifData: true))
            {
                imageFactory.Load(fileBytes);

                // The metadata must be read here inside the using block, because the factory is
                // disposed on leaving it.
                return GetImageMetaData(imageFactory);
            }
        }

        //Get the Information of the image file.
        public ImageMeta GetImageMetaData(string fileFullPath)
        {
            using (var imageFactory = new ImageFactory(preserveExifData: true))
            {
                imageFactory.Load(fileFullPath);

                return GetImageMetaData(imageFactory);
            }
        }

        private ImageMeta GetImageMetaData(ImageFactory imageFactory)
        {
            var imageInfo = new ImageMeta();
            // This must be set before any lookup below, since getStringValue and getNumericValue
            // read this property on every decode.
            LittleEndian = true; //The PC is little-endian
            imageInfo.MediaWidth = imageFactory.Image.Width;
            imageInfo.MediaHeight = imageFactory.Image.Height;
            imageInfo.Extension = imageFactory.CurrentImageFormat.DefaultExtension;
            imageInfo.ContentType = imageFactory.CurrentImageFormat.MimeType;
            // ImageExif is only assigned when EXIF items exist; otherwise it keeps whatever
            // ImageMeta starts with.
            if (imageFactory.ExifPropertyItems != null && imageFactory.ExifPropertyItems.Any())
            {
                imageInfo.ImageExif = new ImageExif();

                // Writes every tag to debug output. The cast to ExifPropertyTag prints the tag
                // name where the enum defines one and the plain number otherwise.
                foreach (var item in imageFactory.ExifPropertyItems)
                {
                    string sv = getStringValue(imageFactory.ExifPropertyItems, item.Key);
                    System.Diagnostics.Debug.WriteLine("{0}:{1}", (ExifPropertyTag)item.Key, sv);
                }

                // Exposure and ISO are kept as text, so a rational exposure of 1 and 125 becomes
                // "1/125". F-number and focal length are read as numbers instead.
                var sExposure = getStringValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.ExifExposureTime);
                var sFStop = getNumericValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.ExifFNumber);
                var sISO = getStringValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.ExifISOSpeed);
                var sFocalL = getNumericValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.ExifFocalLength);
                var sArtist = getStringValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.Artist);
                var sMaker = getStringValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.EquipMake);
                var sModel = getStringValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.EquipModel);
                var sSoftware = getStringValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.SoftwareUsed);
                var dateTaken = getDateValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.ExifDTOrig);
                var dateTime = getDateValue(imageFactory.ExifPropertyItems, (int)ExifPropertyTag.DateTime);

                // DateTime.MinValue is the value getDateValue returns for a missing or unparseable
                // date, so it is treated as absent.
                if (dateTaken != DateTime.MinValue) imageInfo.ImageExif.DateTaken = dateTaken;
                if (dateTime != DateTime.MinValue) imageInfo.ImageExif.DateTime = dateTime;

                if (!string.IsNullOrWhiteSpace(sExposure)) imageInfo.ImageExif.Exposure = sExposure;
                if (!string.IsNullOrWhiteSpace(sISO)) imageInfo.ImageExif.IsoSpeed = sISO;
                // Zero means the tag is absent or has a non-numeric type, hence the 0.01
                // threshold. For example, an FNumber of 28/10 gives 2.8, formatted with one
                // decimal in the current culture, and a focal length of 50/1 gives "50". A 0/0
                // rational gives NaN, which fails the comparison and is skipped.
                if (Math.Abs(sFStop) > 0.01) imageInfo.ImageExif.FStop = string.Format("{0:0.0}", sFStop);
                if (Math.Abs(sFocalL) > 0.01) imageInfo.ImageExif.FocalLength = string.Format("{0}", sFocalL);
                if (!string.IsNullOrWhiteSpace(sArtist)) imageInfo.ImageExif.Creator = sArtist;
                if (!string.IsNullOrWhiteSpace(sMaker)) imageInfo.ImageExif.Make = sMaker;
                if (!string.IsNullOrWhiteSpace(sModel)) imageInfo.ImageExif.Model = sModel;
                if (!string.IsNullOrWhiteSpace(sSoftware)) imageInfo.ImageExif.Software = sSoftware;
            }
            return imageInfo;
        }


        private DateTime getDateValue(System.Collections.Concurrent.ConcurrentDictionary<int, System.Drawing.Imaging.PropertyItem> exifCollections, int key)
        {
            // Returns DateTime.MinValue unless the text matches the EXIF form exactly, with colons
            // in the date part. The invariant culture keeps parsing independent of the machine's
            // locale.
            var dateString = getStringValue(exifCollections, key); // it should be 'yyyy:MM:dd HH:mm:ss'
            if (!string.IsNullOrWhiteSpace(dateString))
            {
                DateTime dt;
                if (DateTime.TryParseExact(dateString, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    return dt;
            }

            return DateTime.MinValue;
        }
        private string getStringValue(System.Collections.Concurrent.ConcurrentDictionary<int, System.Drawing.Imaging.PropertyItem> exifCollections, int key)
        {
            // An empty string stands for absence at every failure point: a null or empty
            // collection, a missing key, or a null item or byte array.
            if (exifCollections != null && exifCollections.Any())
                if (exifCollections.ContainsKey(key))
                {
                    var item = exifCollections.FirstOrDefault(c => c.Key == key);
                    if (item.Value != null && item.Value.Value != null)
                    {
                        // Type holds the EXIF type code. The numeric cases read only the first
                        // value at offset 0, even when the item holds several. Rationals read the
                        // numerator at offset 0 and the denominator at offset 4.
                        switch (item.Value.Type)
                        {
                            case 0x5:   // UnsignedRational
                                return ExifIO.readUInt(item.Value.Value, 0, LittleEndian).ToString() + "/" + ExifIO.readUInt(item.Value.Value, 4, LittleEndian).ToString();
                            case 0xA:   // SignedRational
                                return ExifIO.readInt(item.Value.Value, 0, LittleEndian).ToString() + "/" + ExifIO.readInt(item.Value.Value, 4, LittleEndian).ToString();
                            case 0x3:   // 16-bit unsigned int
                                return ExifIO.readUShort(item.Value.Value, 0, LittleEndian).ToString();
                            case 0x4:   // 32-bit unsigned int
                                return ExifIO.readUInt(item.Value.Value, 0, LittleEndian).ToString();
                            case 0x8:   // 16-bit signed int
                                return ExifIO.readShort(item.Value.Value, 0, LittleEndian).ToString();
                            case 0x9:   // 32-bit signed int
                                return ExifIO.readInt(item.Value.Value, 0, LittleEndian).ToString();
                            case 0xB:   // Float
                                return string.Format("{0}", ExifIO.readSingle(item.Value.Value, 0, LittleEndian));
                            case 0xC:   //Double
                                return string.Format("{0}", ExifIO.readDouble(item.Value.Value, 0, LittleEndian));
                            default:
                                // Any other type, including ASCII text, is decoded as UTF-8 over
                                // Len bytes and stripped of padding whitespace and terminating NUL
                                // bytes.
                                return System.Text.Encoding.UTF8.GetString(item.Value.Value, 0, item.Value.Len).Trim(' ', '\t', '\r', '\n', '\0');
                        }
                    }
                }
            return string.Empty;
        }

        /// <summary>
        /// Numeric counterpart of getStringValue, using the same lookup checks. It returns 0.0 when
        /// the tag is missing or its type is not numeric, and the caller treats that as absent.
        /// </summary>
        private double getNumericValue(System.Collections.Concurrent.ConcurrentDictionary<int, System.Drawing.Imaging.PropertyItem> exifCollections, int key)
        {
            if (exifCollections != null && exifCollections.Any())
                if (exifCollections.ContainsKey(key))
                {
                    var item = exifCollections.FirstOrDefault(c => c.Key == key);
                    if (item.Value != null && item.Value.Value != null)
                    {
                        switch (item.Value.Type)
                        {
                            case 0x3:   // 16-bit unsigned int
                                return ExifIO.readUShort(item.Value.Value, 0, LittleEndian);
                            case 0x4:  // 32-bit unsigned int
                                return ExifIO.readUInt(item.Value.Value, 0, LittleEndian);
                            case 0x5:   // UnsignedRational
                                // The division is done in double, so a zero denominator yields
                                // infinity or NaN instead of throwing.
                                return (double)ExifIO.readUInt(item.Value.Value, 0, LittleEndian) / ExifIO.readUInt(item.Value.Value, 4, LittleEndian);
                            case 0x8:   // 16-bit signed int
                                return ExifIO.readShort(item.Value.Value, 0, LittleEndian);
                            case 0x9:   // 32-bit signed int
                                return ExifIO.readInt(item.Value.Value, 0, LittleEndian);
                            case 0xA:   // SignedRational
                                return (double)ExifIO.readInt(item.Value.Value, 0, LittleEndian) / ExifIO.readInt(item.Value.Value, 4, LittleEndian);
                            case 0xB:   // Float
                                return ExifIO.readSingle(item.Value.Value, 0, LittleEndian);
                            case 0xC:   //Double
                                return ExifIO.readDouble(item.Value.Value, 0, LittleEndian);

                            default:
                                // Text and other non-numeric types have no numeric reading, so
                                // they fall back to the same 0.0 used for a missing tag.
                                return 0.0;
                        }
                    }
                }
            return 0.0;
        }
    }
}
