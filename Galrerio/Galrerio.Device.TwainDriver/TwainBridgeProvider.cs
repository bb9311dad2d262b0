/*
 * Drives a TWAIN scan for one patient request and saves each transferred image to a file, then
 * reports the file through the registered callback. Open stores the request id and patient in
 * fields, creates the output folder, opens the named source and starts acquisition. SaveImage runs
 * from the source's DataTransferred event and reads those fields at that moment, so a later Open
 * relabels images still arriving from an earlier source. An image that arrives before
 * RegisterDataTransferred is called is saved but reported to no one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Core;
using Galrerio.Entity.Clients.Medical;
using Twain;

namespace Galrerio.Device.TwainDriver
{
    public class TwainBridgeProvider : IPmsTwainProvider
    {
        private readonly string _outputFormat;
        private readonly string _outputPath;
        private string _currentRequestId;
        private Patient _currentPatient;
        private Action<string, Patient, TemporaryFile> _onDataTransferred;
        /// <summary>
        /// Counts images over every Open on this instance and is never reset, so numbers keep
        /// rising across requests.
        /// </summary>
        private int _imageCounter;

        public TwainBridgeProvider(string outputFormat, string outputPath)
        {
            // Reduces the format to a bare lower-case extension, so " .PNG " becomes "png"; null,
            // empty or whitespace falls back to "jpg".
            _outputFormat = string.IsNullOrWhiteSpace(outputFormat) ? "jpg" : outputFormat.Trim('.', ' ').ToLower();
            _outputPath = outputPath;
        }

        public void Open(string requestId, string source, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, string outputPath = "")
        {
            _currentRequestId = requestId;
            _currentPatient = new Patient
            {
                Identifier = patientId,
                PatientNo = patientNo,
                Firstname = firstname,
                Lastname = lastname,
                DateOfBirth = dateOfBirth
            };
            // An empty or whitespace argument falls back to the constructor's folder;
            // CreateDirectory does nothing when the folder already exists.
            var path = string.IsNullOrWhiteSpace(outputPath) ? _outputPath : outputPath;
            Directory.CreateDirectory(path);

            var dataSource = new TwainSession().OpenSource(source);
            // The handler captures this call's path, but it takes the patient and request id from
            // the fields only when an image arrives.
            dataSource.DataTransferred += (sender, e) => SaveImage(e.Image, path);
            dataSource.Acquire();
        }

        public void RegisterDataTransferred(Action<string, Patient, TemporaryFile> onDataTransferred)
        {
            _onDataTransferred = onDataTransferred;
        }

        private void SaveImage(Image image, string path)
        {
            // For patient number 123, third image, png, the name is 123_<yyyyMMddHHmmss>_3.png;
            // the counter keeps names apart when two images land in the same second.
            var fileName = $"{_currentPatient.PatientNo}_{DateTime.Now:yyyyMMddHHmmss}_{++_imageCounter}.{_outputFormat}";
            var file = new TemporaryFile { FileName = fileName, FullPath = Path.Combine(path, fileName) };
            // The image is disposed right after saving, so the callback receives only the file.
            using (image)
            {
                image.Save(file.FullPath, GetImageFormat());
            }

            // Raised only after the file is written, so the receiver can read it at FullPath.
            _onDataTransferred?.Invoke(_currentRequestId, _currentPatient, file);
        }

        /// <summary>
        /// Any format not listed, "jpg" and "jpeg" included, is saved as JPEG data, while the file
        /// name still takes _outputFormat as its extension.
        /// </summary>
        private ImageFormat GetImageFormat()
        {
            switch (_outputFormat)
            {
                case "png": return ImageFormat.Png;
                case "bmp": return ImageFormat.Bmp;
                case "gif": return ImageFormat.Gif;
                case "tif":
                case "tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Jpeg;
            }
        }
    }
}
