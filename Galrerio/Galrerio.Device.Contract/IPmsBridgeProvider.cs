/*
 * Contract for a device bridge: Open hands one patient to a device application, and the callback
 * given to RegisterOpenCompleted receives the request id and the resulting Patient.
 */
using System;
using Galrerio.Entity.Clients.Configuration;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Contract
{
    public interface IPmsBridgeProvider
    {
        void Open(string requestId, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, IDeviceSetting device, string outputPath = "");

        void RegisterOpenCompleted(Action<string, Patient> onOpenCompleted);
    }
}
