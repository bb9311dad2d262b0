/*
 * Hands a patient to an external imaging program by starting the executable named in device.File
 * with one quoted, semicolon-separated argument. Open stores the request and patient, normalises
 * the patient number with CleanId, and escapes the argument with QuoteArgument. It then fires the
 * callback that RegisterOpenCompleted stored, so that method must be called first for anyone to be
 * notified.
 */
namespace Galrerio.Device.Kavo;

using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

public class CliniviewBridgeProvider : IPmsBridgeProvider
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
        // The patient number appears first and last, e.g. "000345;Ann;Lee;000345", and
        // ";05/03/1980" is appended only when a birth date exists.
        var data =  $"{pmsPatNo};{_currentPatient.Firstname};{_currentPatient.Lastname};{pmsPatNo}";
        if (_currentPatient.DateOfBirth.HasValue) data += $";{string.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", _currentPatient.DateOfBirth.Value)}";
        Process.Start(_infoFilePath, QuoteArgument(data))?.Dispose();

        // This runs as soon as the program has been started and does not wait for it to exit.
        _onOpenCompleted?.Invoke(_currentRequestId, _currentPatient);
    }

    public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
    {
        _onOpenCompleted = onOpenCompleted;
    }

    private static string QuoteArgument(string value)
    {
        var sb = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char c in value)
        {
            if (c == '\\') { backslashes++; continue; }
            // Backslashes are escaped only when a quote follows them: each is doubled and one more
            // escapes the quote, so one backslash before a quote becomes three backslashes and the
            // quote.
            sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            backslashes = 0;
            sb.Append(c);
        }
        // Trailing backslashes are doubled so they do not escape the closing quote.
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    private string CleanId(string input, string patNoLength)
    {
        if (string.IsNullOrWhiteSpace(input)) return input;
        // Keeps only the text after the first hyphen and removes any further hyphens, e.g.
        // "12-345" becomes "345". With a length of "6" it is padded to "000345". Padding applies
        // only for lengths 2 to 19 and never truncates.
        string patNoStr = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
        if (!string.IsNullOrWhiteSpace(patNoLength) && int.TryParse(patNoLength, out var length) && length > 1 && length < 20)
            patNoStr = patNoStr.PadLeft(length, '0');
        return patNoStr;
    }
}
