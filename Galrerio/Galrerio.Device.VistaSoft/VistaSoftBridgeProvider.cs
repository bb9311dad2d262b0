/*
 * Hands a patient to an external imaging program. Open records the request and patient, writes a
 * [Patient] key=value file in Windows-1252 to the path from the device's Setting, launches the
 * executable from its File with that path quoted as the argument, then calls the callback set
 * through RegisterOpenCompleted. A callback only fires for Open calls made after it is registered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;
namespace Galrerio.Device.VistaSoft
{
    /// <summary>
    /// Provider for VistaSoft
    /// </summary>
    public class VistaSoftBridgeProvider : IPmsBridgeProvider
    {
        /// <summary>
        /// These fields keep the state of the latest Open call; each call overwrites them.
        /// </summary>
        private string _currentRequestId;
        private Patient _currentPatient;
        private string _installPath;
        private string _iniFile;
        private Action<string, Patient> _onOpenCompleted;
        public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "")
        {
            _currentRequestId = requestId;
            _currentPatient = new Patient()
            {
                Identifier = patientId,
                PatientNo = patientNo,
                Firstname = firstname,
                Lastname = lastname,
                DateOfBirth = dateOfBirth
            };
            _installPath = device.File;
            _iniFile = device.Setting;
            string patientNoClean = CleanId(_currentPatient.PatientNo, device.PatNoLength);
            string dob = "";
            // For example, 5 March 1980 becomes 19800305; a missing date leaves BIRTHDAY empty.
            if (_currentPatient.DateOfBirth != null) dob = _currentPatient.DateOfBirth.Value.ToString("yyyyMMdd");
            string importData = "[Patient]\r\n";
            importData += "PVS=CORE_PRACTICE\r\n";
            importData += "BVS=DUERR_DENTAL_VISTASOFT\r\n";
            importData += "PATID=" + patientNoClean + "\r\n";
            importData += "LASTNAME=" + Tidy(_currentPatient.Lastname) + "\r\n";
            importData += "FIRSTNAME=" + Tidy(_currentPatient.Firstname) + "\r\n";
            importData += "BIRTHDAY=" + dob + "\r\n";
            importData += "ERRORLEVEL=0\r\n";
            importData += "ERRORTEXT=\r\n";
            importData += "READY=0\r\n";
            File.WriteAllText(_iniFile, importData, Encoding.GetEncoding(1252));
            // The launch does not wait for the program to exit, so the callback runs right after
            // the start, not after the import.
            Process.Start(_installPath, "\"" + _iniFile + "\"")?.Dispose();
            if (_onOpenCompleted != null)
            {
                _onOpenCompleted(_currentRequestId, _currentPatient);
            }
        }
        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            _onOpenCompleted = onOpenCompleted;
        }
        private string CleanId(string input, string patNoLength)
        {
            if (string.IsNullOrWhiteSpace(input)) return input;
            // With a dash, the text from the first dash on is kept and all dashes are removed:
            // 12-345 gives 345.
            string output = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
            if (!string.IsNullOrWhiteSpace(patNoLength) && Int32.TryParse(patNoLength, out int length))
            {
                // Padding only applies for lengths 2 to 19: with 6, 345 becomes 000345.
                if (length > 1 && length < 20) output = output.PadLeft(length, '0');
            }
            return output;
        }
        private string Tidy(string input)
        {
            // Strips every semicolon; input must not be null.
            return input.Replace(";", "");
        }
    }
}
