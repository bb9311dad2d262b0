/*
 * Writes a patient's details as semicolon-separated fields to the file path given in the device
 * settings, then reports the request id and patient to a callback. The callback has to be
 * registered through RegisterOpenCompleted before Open is called, or Open finishes without
 * notifying anyone.
 */
using System;
using System.IO;
using Galrerio.Entity.Clients.Medical;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Device.Contract;

namespace Galrerio.Device.Durr
{
    public class DBSWinBridgeProvider : IPmsBridgeProvider
    {
        private string _currentRequestId;
        
        private Patient _currentPatient;

        private string _infoFilePath;

        private Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "")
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

            _infoFilePath = device.File;

            string patientNoForInfoFile = CleanId(_currentPatient.PatientNo, device.PatNoLength);
           
            string args = $" /PATID {patientNoForInfoFile} " +                        
                $"/NAME \"{Tidy(_currentPatient.Firstname)}\" /SURNAME \"{Tidy(_currentPatient.Lastname)}\"";
            if (_currentPatient.DateOfBirth.HasValue)
                args += $" /DATEB {String.Format("{0:d,M,yyyy}", _currentPatient.DateOfBirth.Value)}";

            // The file is overwritten on each call rather than appended to, so it holds only the
            // latest patient.
            using (var file = new StreamWriter(_infoFilePath, false))
            {
                file.Write($"{Tidy(_currentPatient.Lastname)};");
                file.Write($"{Tidy(_currentPatient.Firstname)};");
                // Without a birth date, this field and its separator are left out, so the file has
                // three fields instead of four.
                if (_currentPatient.DateOfBirth.HasValue)
                    file.Write($"{String.Format("{0:d.M.yyyy}", _currentPatient.DateOfBirth.Value)};");
                file.Write($"{patientNoForInfoFile};");
            }

            _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
        }


        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            _onOpenCompleted = onOpenCompleted;
        }


        private string CleanId(string input, string patNoLength)
        {
            if (string.IsNullOrWhiteSpace(input)) return input;

            // Only the part after the first dash is kept, and any further dashes are removed, so
            // "12-345" becomes "345".
            var output = input.IndexOf("-")<0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
            // Padding applies only when the length parses to a value from 2 to 19; with "6", "345"
            // becomes "000345", while longer ids stay unchanged.
            if (!String.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out int n))
                if (n > 1 && n < 20) output = output.PadLeft(n, '0');            
            
            return output;
        }

        private string Tidy(string input)
        {
            // Semicolons are removed because they separate the fields in the info file.
            return input.Replace(";", "");        
        }

    }
}
