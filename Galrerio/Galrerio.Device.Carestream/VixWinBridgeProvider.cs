/*
 * Starts the program at the device's configured path with arguments built from a patient's number
 * and name, then hands the request id and patient to a registered callback. Open keeps that state
 * in fields; the callback runs only if RegisterOpenCompleted was called first.
 */
using System;
using System.Diagnostics;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Carestream {
    public class VixWinBridgeProvider : IPmsBridgeProvider {
        private string _currentRequestId;
        private Patient _currentPatient;
        private string _installPath;
        private Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname,
            DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "") {
            _currentRequestId = requestId;
            _currentPatient = new Patient {
                Identifier = patientId,
                PatientNo = patientNo,
                Firstname = firstname,
                Lastname = lastname,
                DateOfBirth = dateOfBirth
            };
            _installPath = device.File;

            var safeNo = CleanId(_currentPatient.PatientNo, device.PatNoLength);
            var args = "-I " + safeNo;
            args += " -N " + Tidy(_currentPatient.Firstname) + "^" + Tidy(_currentPatient.Lastname);

            // The process handle is disposed without waiting, so the callback below fires as soon
            // as the program starts.
            Process.Start(_installPath, args)?.Dispose();
            _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
        }

        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted) {
            _onOpenCompleted = onOpenCompleted;
        }

        private string CleanId(string input, string patNoLength) {
            if (String.IsNullOrWhiteSpace(input)) return input;

            // Keeps the text after the first dash and drops any remaining dashes, e.g. "AB-12-3"
            // becomes "123".
            var res = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
            if (!String.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out var padLength)) {
                // Zero-pads only for lengths 2 to 19, e.g. "12" with "6" becomes "000012".
                if (padLength > 1 && padLength < 20) res = res.PadLeft(padLength, '0');
            }

            return res;
        }

        private string Tidy(string input) {
            // Strips spaces and double quotes so a name can't split or break the argument string.
            return input.Replace(" ", "").Replace("\"", "");
        }
    }
}
