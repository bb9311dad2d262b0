/*
 * Hands a patient to an external imaging program through a text file. Open writes the patient
 * details to the path in device.Setting, then starts the executable in device.File with that path,
 * prefixed by @, as its argument. The patient number is normalised by CleanId first. The callback
 * stored by RegisterOpenCompleted fires once the program has been started.
 */
namespace Galrerio.Device.Kavo;

using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

public class DexisBridgeProvider : IPmsBridgeProvider
{
    private string _currentRequestId;
    private Patient _currentPatient;
    private string _infoFilePath;
    private Action<string, Patient> _onOpenCompleted;

    public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "")
    {
        _currentRequestId = requestId;
        _currentPatient = new Patient { Identifier = patientId, PatientNo = patientNo, Firstname = firstname, Lastname = lastname, DateOfBirth = dateOfBirth };
        _infoFilePath = device.File;
        string pmsPatNo = CleanId(_currentPatient.PatientNo, device.PatNoLength);
        var enc = Encoding.GetEncoding(1252);
        // Overwrites any earlier file using code page 1252. The using block closes the file before
        // the launch, so the file is complete when the program reads it.
        using (var sw = new StreamWriter(device.Setting, false, enc))
        {
            // A summary line such as "Lee, Ann  5/3/1980  (000345)": d/M/yyyy drops leading zeros,
            // and the date part is left empty when there is no birth date.
            sw.WriteLine(_currentPatient.Lastname + ", " + _currentPatient.Firstname + "  " + (_currentPatient.DateOfBirth.HasValue ? string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy}", _currentPatient.DateOfBirth.Value) : "") + "  (" + pmsPatNo + ")");
            sw.WriteLine("PN=" + pmsPatNo);
            sw.WriteLine("LN=" + _currentPatient.Lastname);
            sw.WriteLine("FN=" + _currentPatient.Firstname);
            if (_currentPatient.DateOfBirth.HasValue)
                sw.WriteLine("BD=" + string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy}", _currentPatient.DateOfBirth.Value));
        }
        Process.Start(_infoFilePath, $"\"@{device.Setting}\"")?.Dispose();
        // Fires right after the launch, without waiting for the program to exit.
        _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
    }

    public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
    {
        _onOpenCompleted = onOpenCompleted;
    }

    private string CleanId(string input, string patNoLength)
    {
        if (string.IsNullOrWhiteSpace(input)) return input;
        // Takes the part after the first hyphen with all hyphens removed, then left-pads it with
        // zeros only when the length parses to a value from 2 to 19.
        string patNoStr = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
        if (!string.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out var length) && length > 1 && length < 20)
            patNoStr = patNoStr.PadLeft(length, '0');
        return patNoStr;
    }
}
