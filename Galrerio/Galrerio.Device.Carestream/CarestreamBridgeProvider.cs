/*
 * Starts an imaging program for one patient by handing it a patient file rather than passing the
 * data on the command line. Open records the request and patient and overwrites the file at the
 * device Setting path with a [PATIENT] section holding the cleaned number and tidied names. It
 * then launches the program with that path after -I and calls the callback from
 * RegisterOpenCompleted, if one is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using Galrerio.Device.Contract;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Carestream
{
  public class CarestreamBridgeProvider : IPmsBridgeProvider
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
      // The using block closes the file before the launch below, so the program reads complete
      // content; the birth date is not written.
      using (var writer = new StreamWriter(device.Setting, false))
      {
        writer.WriteLine("[PATIENT]");
        writer.WriteLine("ID=" + cleanId);
        writer.WriteLine("FIRSTNAME=" + Tidy(_currentPatient.Firstname, 255));
        writer.WriteLine("LASTNAME=" + Tidy(_currentPatient.Lastname, 255));
      }

      // Open does not wait for the program to exit.
      Process.Start(_installPath, "-I\"" + device.Setting + "\"")?.Dispose();

      if (_onOpenCompleted != null)
      {
        _onOpenCompleted(_currentRequestId, _currentPatient);
      }
    }


    public void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted)
    {
      _onOpenCompleted = onOpenCompleted;
    }

    private string CleanId(string input, string patNoLength)
    {
      if (string.IsNullOrWhiteSpace(input)) return input;
      // Keeps the text from the first dash on with all dashes removed, then zero-pads when the
      // configured length is 2 to 19.
      string cleanId = input.IndexOf("-") < 0 ? input : input.Substring(input.IndexOf("-")).Replace("-", "");
      int patNolength;
      if (!string.IsNullOrWhiteSpace(patNoLength) && Int32.TryParse(patNoLength, out patNolength))
      {
        if (patNolength > 1 && patNolength < 20) cleanId = cleanId.PadLeft(patNolength, '0');
      }
      return cleanId;
    }

    private static string Tidy(string input, int maxLength)
    {
      // Strips semicolons and every space, then cuts to maxLength, so Van Der Berg is written as
      // VanDerBerg.
      string trimmedInput = input.Replace(";", "");
      trimmedInput = trimmedInput.Replace(" ", "");
      if (maxLength > 0 && trimmedInput.Length > maxLength)
      {
        trimmedInput = trimmedInput.Substring(0, maxLength);
      }
      return trimmedInput;
    }
  }
}
