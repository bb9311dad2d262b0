/*
 * Hands a patient over to Scanora through its INI file. Open keeps the request ID and a Patient
 * built from its arguments, then writes the patient number and names into the file named by the
 * device setting. It then starts the program at the device's file path and reports the request
 * through the callback. That callback must be set through RegisterOpenCompleted before Open for it
 * to be called. CleanId and Tidy shape the values written to the file.
 */
using Galrerio.Entity.Clients.Medical;
using System;
using System.IO;
using System.Text;

namespace Galrerio.Device.Scanora
{
    public class ScanoraBridgeProvider : Contract.IPmsBridgeProvider
    {
        private string _currentRequestId;
        private Patient _currentPatient;
        private string _installPath;
        private string _iniFile;
        private Action<string, Patient> _onOpenCompleted;

        public void Open(string requestId,
                         string patientId,
                         string patientNo,
                         string firstname,
                         string lastname,
                         DateTime? dateOfBirth,
                         Entity.Clients.Configuration.IDeviceSetting device,
                         string outputPath = "")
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

            /* Set Options in ini file */
           
            var pat = CleanId(_currentPatient.PatientNo, device.PatNoLength);
           

            var iniContent = "\r\n[PracticeManagementInterface]\r\n\r\nCLEAR_PRACTICE_MANAGEMENT_AUTOMATICALLY = 1\r\nUSE_PRACTICE_MANAGEMENT = 1\r\nPATID = " + pat + "\r\n";
            iniContent += "\r\n";
            iniContent += "PATLNAME = " + Tidy(_currentPatient.Lastname) + "\r\n";
            iniContent += "PATMNAME = 0\r\n";
            iniContent += "PATFNAME = " + Tidy(_currentPatient.Firstname) + "\r\n";
            iniContent += "PATSOCSEC = 0\r\n";
            iniContent += "PATBD = 0\r\n";
            iniContent += "PROVIDER1 = 0\r\n";
            iniContent += "PROVIDER2 = 0\r\n";
            iniContent += "ADDRESS1 = 0\r\n";
            iniContent += "ADDRESS2 = 0\r\n";
            iniContent += "CITY = 0\r\n";
            iniContent += "STATE = 0\r\n";
            iniContent += "ZIP = 0\r\n";
            iniContent += "HOMEPHONE = 0\r\n";
            iniContent += "WORKPHONE = 0\r\n";
            iniContent += "EMAIL1 = 0\r\n";
            // Replaces the whole file on every call, encoded as Windows-1252 (code page 1252).
            File.WriteAllText(_iniFile, iniContent, Encoding.GetEncoding(1252));

            /* Start Scanora */
            System.Diagnostics.Process.Start(_installPath)?.Dispose();

            // Runs as soon as the launch call returns, without waiting for Scanora to read the
            // file or close.
            _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
        }

        

        
        public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
        {
            this._onOpenCompleted = onOpenCompleted;
        }

        private string CleanId(string input, string patNoLength)
        {
            if (string.IsNullOrWhiteSpace(input)) return input;
            // Keeps only what follows the first hyphen, with any later hyphens removed too, so
            // "12-34-5" becomes "-34-5" and then "345"; an ID without a hyphen passes through
            // unchanged.
            var output = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
            if (!string.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out var patNoLen))
            {
                // Lengths 2 to 19 pad with leading zeros, so "345" at length 6 gives "000345";
                // longer IDs are not cut, and any other length leaves the ID unpadded.
                if (patNoLen > 1 && patNoLen < 20)
                output = output.PadLeft(patNoLen,'0');
            }        
            return output;
        }

        private string Tidy(string input)
        {
            // Semicolons are dropped because they start comments in INI syntax.
            return input.Replace(";", "");
        }
    }
}
