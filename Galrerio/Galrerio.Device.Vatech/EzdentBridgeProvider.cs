/*
 * Launches an external program for a patient by writing an XML linkage file about that patient,
 * starting the configured executable and then notifying a registered callback. Open keeps the
 * request and patient in fields, builds the XML in memory with a chart number from CleanId, writes
 * it to device.Setting, starts device.File and finally invokes the callback. RegisterOpenCompleted
 * must be called before Open for the callback to fire.
 */
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Galrerio.Device.Vatech
{
    public class EzdentBridgeProvider : IPmsBridgeProvider
    {
        private string _currentRequestId;
        private Patient _currentPatient;
        private string _installPath;
        private string _linkageFile;
        /// <summary>
        /// Null until RegisterOpenCompleted is called; Open then skips the notification.
        /// </summary>
        private Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId, string patientId, string patientNo,
            string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "")
        {
            _currentRequestId = requestId;
            _currentPatient = new Patient { Identifier = patientId, PatientNo = patientNo, Firstname = firstname, Lastname = lastname, DateOfBirth = dateOfBirth };
            _installPath = device.File;
            _linkageFile = device.Setting;

            // Public interface ID setzen (ezData-Linkage)
            string patientChart = CleanId(_currentPatient.PatientNo, device.PatNoLength);

            // Buffer to write xml on
            StringBuilder sb = new StringBuilder();

            // Settings for Xml document - add carriage returns and indenting (for human readability)
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = ("   "),
                NewLineChars = "\r\n",
                OmitXmlDeclaration = true
            };

            // XML schreiben
            XmlWriter writer = XmlWriter.Create(sb, settings);
            writer.WriteStartElement("LinkageParameter");
            writer.WriteStartElement("Patient");
            writer.WriteAttributeString("LastName", _currentPatient.Lastname);
            writer.WriteAttributeString("FirstName", _currentPatient.Firstname);
            writer.WriteAttributeString("ChartNumber", patientChart);
            if (_currentPatient.DateOfBirth.HasValue)
                writer.WriteElementString("Birthday", string.Format("{0:yyyy-MM-dd}", _currentPatient.DateOfBirth.Value));
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.Flush();
            writer.Close();

            // Overwrites any existing linkage file, so only the latest patient is kept.
            File.WriteAllText(_linkageFile, sb.ToString());

            // The process handle is disposed without waiting, so the callback fires right after
            // launch, not when the program exits.
            Process.Start(_installPath)?.Dispose();

            _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
        }

        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            _onOpenCompleted = onOpenCompleted;
        }

        private string CleanId(string input, string patNoLength)
        {
            // Null or whitespace input is returned unchanged, with no padding.
            if (string.IsNullOrWhiteSpace(input)) return input;
            // Keeps only the text after the first dash, with dashes removed: "12-345" gives "345",
            // and "1-2-3" gives "23".
            string output = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
            if (!string.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out int length))
            {
                // Lengths from 2 to 19 pad with zeros, so "345" with length 6 becomes "000345".
                // Longer ids are not truncated.
                if (length > 1 && length < 20)
                    output = output.PadLeft(length, '0');
            }
            return output;
        }
    }

}
