/*
 * Unit tests that open each device bridge provider with one fixed patient against a recording test
 * device. They check what the device application received: its arguments, the setting file the
 * provider wrote, and the request id and Patient passed to the open-completed callback. A further
 * theory checks how the patient number is shortened and padded to the device's configured length.
 */
using System;
using System.IO;
using Galrerio.Device.Carestream;
using Galrerio.Device.Contract;
using Galrerio.Device.Digora;
using Galrerio.Device.Durr;
using Galrerio.Device.Generic;
using Galrerio.Device.Kavo;
using Galrerio.Device.Meyer;
using Galrerio.Device.MyRay;
using Galrerio.Device.NewTom;
using Galrerio.Device.Romexis;
using Galrerio.Device.Scanora;
using Galrerio.Device.Sirona;
using Galrerio.Device.Sopro;
using Galrerio.Device.Vatech;
using Galrerio.Device.VistaSoft;
using Galrerio.Entity.Clients.Medical;
using Xunit;

namespace Galrerio.Tests
{
    public class BridgeProviderTests
    {
        /// <summary>
        /// 1 February 1980. Depending on the provider, the expected strings show it as 01-Feb-1980,
        /// 02011980, 1/2/1980, 19800201, 1,2,1980, 1980-02-01 or 1.2.1980.
        /// </summary>
        private static readonly DateTime Dob = new DateTime(1980, 2, 1);

        // {setting} stands for the device's setting file; null args: the application is not started.
        [Theory]
        [InlineData(typeof(CSImagingBridgeProvider), "-NDoe|-FJohn|-B02011980|-D00042|", null)]
        [InlineData(typeof(CarestreamBridgeProvider), "-I{setting}|", "[PATIENT]\r\nID=00042\r\nFIRSTNAME=John\r\nLASTNAME=Doe")]
        [InlineData(typeof(VixWinBridgeProvider), "-I|00042|-N|John^Doe|", null)]
        [InlineData(typeof(GenericBridgeProvider), "00042|Doe|John|01-Feb-1980|", null)]
        [InlineData(typeof(DigoraBridgeProvider), "00042|Doe|John|01-Feb-1980|", null)]
        [InlineData(typeof(SidexisBridgeProvider), "00042|Doe|John|01-Feb-1980|", null)]
        [InlineData(typeof(CerecBridgeProvider), "00042|Doe|John|01-Feb-1980|", null)]
        [InlineData(typeof(RomexisBridgeProvider), "00042|Doe|John|01-Feb-1980|", null)]
        [InlineData(typeof(NewTomNNTBridgeProvider), "00042|Doe|John|01-Feb-1980|", null)]
        [InlineData(typeof(CliniviewBridgeProvider), "00042;John;Doe;00042;01/02/1980|", null)]
        [InlineData(typeof(DexisBridgeProvider), "@{setting}|", "PN=00042\r\nLN=Doe\r\nFN=John\r\nBD=1/2/1980")]
        [InlineData(typeof(MeyerBridgeProvider), "--Ultimo|", "Name=John Doe\r\nID=00042\r\n")]
        [InlineData(typeof(ScanoraBridgeProvider), "|", "PATID = 00042\r\n\r\nPATLNAME = Doe\r\nPATMNAME = 0\r\nPATFNAME = John")]
        [InlineData(typeof(SoproBridgeProvider), "00042|Doe|John|", null)]
        [InlineData(typeof(EzdentBridgeProvider), "|", "<Patient LastName=\"Doe\" FirstName=\"John\" ChartNumber=\"00042\">\r\n      <Birthday>1980-02-01</Birthday>")]
        [InlineData(typeof(VistaSoftBridgeProvider), "{setting}|", "PATID=00042\r\nLASTNAME=Doe\r\nFIRSTNAME=John\r\nBIRTHDAY=19800201")]
        [InlineData(typeof(RayMageBridgeProvider), "/PATID|00042|/NAME|John|/SURNAME|Doe|/DATEB|1,2,1980|", null)]
        public void OpenHandsThePatientToTheApplication(Type providerType, string args, string settingContent)
        {
            var device = TestDevice.Recording();
            // The provider is created through its parameterless constructor, so each listed type
            // must have a public one.
            var provider = (IPmsBridgeProvider)Activator.CreateInstance(providerType);
            string completedId = null;
            Patient completed = null;
            // The assertions run right after Open returns, so the callback is expected to have run
            // by then.
            provider.RegisterOpenCompleted((id, patient) => { completedId = id; completed = patient; });

            provider.Open("r-1", "pid-1", "P-4-2", "John", "Doe", Dob, device);

            Assert.Equal(args.Replace("{setting}", device.Setting), device.RecordedArgs());
            if (settingContent != null)
                Assert.Contains(settingContent.Replace("\r", ""), File.ReadAllText(device.Setting).Replace("\r", ""));
            AssertCompleted(completedId, completed);
        }

        [Fact]
        public void DBSWinWritesThePatientIntoItsInfoFile()
        {
            var device = TestDevice.Recording();
            // DBSWin is checked through the file it writes, here placed at the setting path: one
            // semicolon-separated line with the date as d.M.yyyy.
            device.File = device.Setting;
            var provider = new DBSWinBridgeProvider();
            string completedId = null;
            Patient completed = null;
            provider.RegisterOpenCompleted((id, patient) => { completedId = id; completed = patient; });

            provider.Open("r-1", "pid-1", "P-4-2", "John", "Doe", Dob, device);

            Assert.Equal("Doe;John;1.2.1980;00042;", File.ReadAllText(device.File));
            AssertCompleted(completedId, completed);
        }

        [Theory]
        [InlineData("P-4-2", "5", "00042")]
        [InlineData("1234", "5", "01234")]
        [InlineData("1-2", "", "2")]
        [InlineData("1-2", "1", "2")]
        [InlineData("1-2", "20", "2")]
        [InlineData("1-2", "x", "2")]
        public void PatientNumberIsCleanedAndPadded(string patientNo, string patNoLength, string expected)
        {
            var device = TestDevice.Recording(patNoLength);

            new SoproBridgeProvider().Open("r-1", "pid-1", patientNo, "John", "Doe", Dob, device);

            // Sopro's arguments hold only the number, the last name and the first name, so the
            // number is read from the start of the recorded string.
            Assert.Equal(expected + "|Doe|John|", device.RecordedArgs());
        }

        /// <summary>
        /// The Patient must carry the raw number P-4-2, not the padded one sent to the application,
        /// together with the identifier, the names and the birth date.
        /// </summary>
        internal static void AssertCompleted(string completedId, Patient completed)
        {
            Assert.Equal("r-1", completedId);
            Assert.Equal(("pid-1", "P-4-2", "John", "Doe", (DateTime?)Dob),
                (completed.Identifier, completed.PatientNo, completed.Firstname, completed.Lastname, completed.DateOfBirth));
        }
    }
}
