/*
 * Plain holder for an image's EXIF values; both dates are nullable, and the camera values are kept
 * as text.
 */
using System;

namespace Galrerio.Entity.Clients.Core
{
    public class ImageExif
    {
        public DateTime? DateTaken { get; set; }
        public DateTime? DateTime { get; set; }
        public string Exposure { get; set; }
        public string IsoSpeed { get; set; }
        public string FStop { get; set; }
        public string FocalLength { get; set; }
        public string Creator { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Software { get; set; }
    }
}
