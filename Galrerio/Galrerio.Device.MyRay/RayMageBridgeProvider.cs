/*
 * Launches an external program for one patient, passing the patient number, names and birth date
 * as command-line switches, then passes the request id and patient to the registered callback.
 * Open keeps its values in fields that each call overwrites, so RegisterOpenCompleted must come
 * first for the callback to fire.
 */
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;
using System;
using System.Diagnostics;

namespace Galrerio.Device.MyRay {
    public class RayMageBridgeProvider : IPmsBridgeProvider {

        private string _currentRequestId;

        private Patient _currentPatient;

        private string _installPath;

        private Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "") {
            _currentRequestId = requestId;
            _currentPatient = new Patient() {
                Identifier = patientId,
                PatientNo = patientNo,
                Firstname = firstname,
                Lastname = lastname,
                DateOfBirth = dateOfBirth
            };
            _installPath = device.File;
            // CleanId returns a null or blank number unchanged, and the ?? "" makes a null one an
            // empty /PATID value.
            string cleanPatId = CleanId(_currentPatient.PatientNo, device.PatNoLength);
            string cmdLine = " /PATID " + Tidy(cleanPatId ?? "") + " ";
            // Tidy strips spaces and double quotes so a value cannot end its quoted argument.
            cmdLine += ("/NAME \"" + Tidy(_currentPatient.Firstname) + "\" /SURNAME \"" + Tidy(_currentPatient.Lastname) + "\"");
            if (_currentPatient.DateOfBirth != null)
                cmdLine += (" /DATEB " + string.Format("{0:d,M,yyyy}", _currentPatient.DateOfBirth.Value));


            // The process is not waited on, so the callback runs as soon as it starts.
            Process.Start(_installPath, cmdLine)?.Dispose();
            if (_onOpenCompleted != null) {
                _onOpenCompleted(_currentRequestId, _currentPatient);
            }
        }

        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted) {
            _onOpenCompleted = onOpenCompleted;
        }

        private string CleanId(string input, string patNoLength) {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            // Keeps the text after the first hyphen, with all hyphens removed: "AB-12-3" becomes
            // "123".
            var subInput = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");

            if (!string.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out int length)) {
                // Pads only for a numeric length from 2 to 19: "123" with length 6 becomes
                // "000123". Longer numbers are never cut.
                if (length > 1 && length < 20) {
                    subInput = subInput.PadLeft(length, '0');
                }
            }
            return subInput;
        }

        private string Tidy(string input) {
            return input.Replace(" ", "").Replace("\"", "");
        }
    }
}
