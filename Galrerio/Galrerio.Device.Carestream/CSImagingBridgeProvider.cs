/*
 * Starts an external imaging program for one patient, passing the name, birth date and patient
 * number as command-line switches. Open records the request and patient and builds the arguments
 * through CleanId, Tidy and QuoteArgument. It then launches the program without waiting and calls
 * the callback from RegisterOpenCompleted, if one is set.
 */
using System;
using System.Diagnostics;
using System.Text;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Carestream
{
  public class CSImagingBridgeProvider : IPmsBridgeProvider
  {
    private string _currentRequestId;
    private Patient _currentPatient;
    private string _installPath;
    private Action<string, Patient> _onOpenCompleted;


    public void Open(string requestId, string patientId, string patientNo, string firstname, string lastname,
      DateTime? dateOfBirth, IDeviceSetting device, string outputPath="")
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
      string cleanId = CleanId(_currentPatient.PatientNo, device.PatNoLength);

      string dateFormat = "MMddyyyy";
      string dateOfBirthFormatted = "";
      // The date is month, day and four-digit year, unquoted, so 7 March 1990 gives 03071990; with
      // no date the switch is a bare -B.
      if (_currentPatient.DateOfBirth.HasValue) dateOfBirthFormatted = _currentPatient.DateOfBirth.Value.ToString(dateFormat);

      string startparam = "-N" + QuoteArgument(Tidy(_currentPatient.Lastname)) +
        " -F" + QuoteArgument(Tidy(_currentPatient.Firstname)) +
        " -B" + dateOfBirthFormatted +
        " -D" + QuoteArgument(cleanId);


      // Only the process handle is released here; Open does not wait for the program.
      Process.Start(_installPath, startparam)?.Dispose();

      if (_onOpenCompleted != null)
      {
        _onOpenCompleted(_currentRequestId, _currentPatient);
      }
    }


    /// <summary>
    /// A later registration replaces the earlier callback.
    /// </summary>
    public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
    {
      _onOpenCompleted = onOpenCompleted;
    }

    private string CleanId(string input, string patNoLength)
    {
      if (string.IsNullOrWhiteSpace(input)) return input;
      // Keeps the text from the first dash on and drops every dash, so AB-12-3 becomes 123.
      string cleanId = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
      int patNolength;
      if (!string.IsNullOrWhiteSpace(patNoLength) && Int32.TryParse(patNoLength, out patNolength))
      {
        // Zero-pads only for lengths 2 to 19, so 123 with 6 gives 000123; longer ids are not cut.
        if (patNolength > 1 && patNolength < 20) cleanId = cleanId.PadLeft(patNolength, '0');
      }
      return cleanId;
    }

    private string Tidy(string input)
    {
      return input.Replace("\"", "");
    }

    /// <summary>
    /// Applies the Windows argument quoting rule, where backslashes double only before a quote or
    /// the closing quote, so C:\x\ becomes "C:\x\\".
    /// </summary>
    private static string QuoteArgument(string value)
    {
      var sb = new StringBuilder("\"");
      int backslashes = 0;
      foreach (char c in value ?? "")
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }
        if (c == '"')
        {
          sb.Append('\\', backslashes * 2 + 1);
        }
        else
        {
          sb.Append('\\', backslashes);
        }
        sb.Append(c);
        backslashes = 0;
      }
      sb.Append('\\', backslashes * 2);
      sb.Append('"');
      return sb.ToString();
    }
  }
}
