/*
 * Writes a patient's details as an INI-style [Patient] section to the file named by the device's
 * Setting, then launches the program at the device's File path with --Ultimo. Open keeps the
 * request ID and patient as current state and passes both to the callback stored by
 * RegisterOpenCompleted, so that callback must be registered before Open for it to be invoked.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Meyer
{
    public class MeyerBridgeProvider : IPmsBridgeProvider
    {
        /// <summary>
        /// Overwritten on every Open call.
        /// </summary>
        private string _currentRequestId;
        private Patient _currentPatient;
        private string _installPath;
        private string _iniFile;
        private Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth,
            IDeviceSetting device, string outputPath = "")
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

            // Example: "12-345" with PatNoLength "6" becomes "000345".
            string cleanId = CleanId(_currentPatient.PatientNo, device.PatNoLength);
            var cultureInfo = new CultureInfo("es-ES");
            var dob = "";
            if (_currentPatient.DateOfBirth.HasValue)
                dob = _currentPatient.DateOfBirth.Value.ToString("yyyy/MM/dd", cultureInfo);

            string cop = @"#When excuting cop.exe please add command-line argument --Ultimo

[Patient]
";
            cop += "Name=" + Tidy(_currentPatient.Firstname) + " " + Tidy(_currentPatient.Lastname) + "\r\n";
            cop += ("ID=" + cleanId + "\r\n");
            cop += "Address=" + "\r\n";
            cop += "TelephoneNumbers=" + "\r\n";
            cop += ("BirthDate=" + dob + "\r\n");
            cop += "BirthTime=" + "\r\n";
            cop += "Sex=" + "\r\n";

            // Overwrites any existing file, using Windows-1252 encoding.
            File.WriteAllText(_iniFile, cop, Encoding.GetEncoding(1252));

            // The process is not waited for; disposing only releases the handle, so the callback
            // runs right after launch.
            Process.Start(_installPath, "--Ultimo")?.Dispose();
            _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
        }

        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            _onOpenCompleted = onOpenCompleted;
        }

        private string CleanId(string input, string patNoLength)
        {
            // A null or blank number is returned unchanged, which leaves the ID value empty or
            // blank.
            if (string.IsNullOrWhiteSpace(input)) return input;

            // Keeps the text from the first dash onward and strips every dash, so "A-12-3" becomes
            // "123".
            string output = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");

            if (!string.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out int length))
            {
                // Lengths outside 2 to 19, or unparsable ones, leave the ID unpadded.
                if (length > 1 && length < 20)
                    output = output.PadLeft(length, '0');
            }

            return output;
        }

        private string Tidy(string input)
        {
            // Removes every semicolon from the name.
            return input.Replace(";", "");
        }
    }
}
