/*
 * Starts the device's configured executable for one patient, passing the id, last name, first name
 * and optional birth date as quoted command-line arguments. It then invokes the callback set by
 * RegisterOpenCompleted with the request id and patient. The callback field persists across calls,
 * so it must be registered before Open for it to fire. Each Open call overwrites the request,
 * patient and path fields.
 */
using System;
using Galrerio.Entity.Clients;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using System.Diagnostics;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Generic
{
    public class GenericBridgeProvider : IPmsBridgeProvider
    {
        string _currentRequestId;
        Patient _currentPatient;
        string _installPath;
        Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "")
        {
            _currentRequestId = requestId;
            _currentPatient = new Patient { Identifier = patientId, PatientNo = patientNo, Firstname = firstname, Lastname = lastname, DateOfBirth = dateOfBirth };
            _installPath = device.File;

            // Example with PatNoLength "6": "AB-12-3" loses everything before the first hyphen and
            // all remaining hyphens, giving "123", which is then padded to "000123".
            var id = CleanId(_currentPatient.PatientNo, device.PatNoLength);
            var dateFormat = !string.IsNullOrWhiteSpace(device.DateFormat) ? device.DateFormat : "dd-MMM-yyyy";

            var lineContent = "\"" + id + "\" " + 
                "\"" + Tidy(_currentPatient.Lastname) + "\" " +
                "\"" + Tidy(_currentPatient.Firstname) + "\"  "; 

            if (_currentPatient.DateOfBirth.HasValue)
                lineContent += "\"" + $"{_currentPatient.DateOfBirth.Value.ToString(dateFormat)}" + "\"";


            // Disposing only releases the process handle and does not wait for exit, so the
            // callback below runs as soon as the program starts. The null check covers Start
            // returning no process.
            Process.Start(_installPath, lineContent)?.Dispose();

            if (_onOpenCompleted != null)
            {
                _onOpenCompleted(_currentRequestId, _currentPatient);
            }
        }

        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            this._onOpenCompleted = onOpenCompleted;
        }

        string CleanId(string input, string patNoLength)
        {
            // Null or blank numbers are returned unchanged, skipping both the padding and Tidy.
            if (string.IsNullOrWhiteSpace(input))
                return input;

            var output = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");

            //Padding Leading zeros
            if (!string.IsNullOrWhiteSpace(patNoLength))
            {
                int patNoLengthInt;
                if (int.TryParse(patNoLength, out patNoLengthInt))
                {
                    // Only lengths 2 to 19 are applied, and PadLeft never shortens an id that is
                    // already longer.
                    if (patNoLengthInt > 1 && patNoLengthInt < 20)
                        output = output.PadLeft(patNoLengthInt, '0');
                }
            }

            return Tidy(output);
        }

        string Tidy(string input)
        {
            // remove any quotes
            var output = input.Replace("\"", "");
            // a trailing backslash would escape the closing quote of the argument
            output = output.TrimEnd('\\');
            return output;
        }


    }
}
