// Stand-in for ImageProcessor's ExifPropertyTag (the package is not served here): the tags that
// ImageHelper names, at their EXIF tag numbers.
namespace ImageProcessor.Imaging.MetaData
{
    public enum ExifPropertyTag
    {
        EquipMake = 0x010F,
        EquipModel = 0x0110,
        SoftwareUsed = 0x0131,
        DateTime = 0x0132,
        Artist = 0x013B,
        ExifExposureTime = 0x829A,
        ExifFNumber = 0x829D,
        ExifISOSpeed = 0x8827,
        ExifDTOrig = 0x9003,
        ExifFocalLength = 0x920A
    }
}
