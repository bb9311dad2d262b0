/*
 * Launches an external program for a patient: Open stores the request and patient, builds
 * arguments from a cleaned patient number and quote-stripped names, starts the executable named by
 * the device setting, then calls the callback set through RegisterOpenCompleted. The callback runs
 * once the process has started, without waiting for it to exit.
 */
using System;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Sopro
{
    public class SoproBridgeProvider : IPmsBridgeProvider
    {
        private String _currentRequestId;
        private Patient _currentPatient;
        private String _installPath;
        private Action<String, Patient> _onOpenCompleted;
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

            _installPath = device.File;
            String patId = CleanId(_currentPatient.PatientNo, device.PatNoLength);
            String par = " " + patId;
            par = par + " \"" + Tidy(_currentPatient.Lastname) + "\" \"" +  Tidy(_currentPatient.Firstname) + "\"";
            System.Diagnostics.Process.Start(_installPath, par)?.Dispose();

            _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
        }

        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            _onOpenCompleted = onOpenCompleted;
        }

        private string CleanId(string input, string patNoLength)
        {
            if (String.IsNullOrWhiteSpace(input)) return input;
            // Keeps only the text after the first hyphen, with every hyphen removed, so A-12-3
            // becomes 123.
            String output = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-","");
            if (!String.IsNullOrWhiteSpace(patNoLength) && Int32.TryParse(patNoLength, out Int32 length))
            {
                // Zero padding applies only for lengths 2 to 19, and a longer id is never cut: 123
                // with length 6 gives 000123.
                if (length > 1 && length < 20)
                    output = output.PadLeft(length, '0');
            }

            return output;
        }

        private string Tidy(string input)
        {
            // Quotes are removed so a name cannot end its quoted argument early.
            return input.Replace("\"", "");
        }        
    }
}
