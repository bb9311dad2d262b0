/*
 * Opens a scanning source for one patient request and reports each transferred file through a
 * single registered callback.
 */
using System;
using Galrerio.Entity.Clients.Core;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Device.Contract
{
    public interface IPmsTwainProvider
    {
        void Open(string requestId, string source, string patientId, string patientNo, string firstname, string lastname, DateTime? dateOfBirth, string outputPath = "");

        void RegisterDataTransferred(Action<string, Patient, TemporaryFile> onDataTransferred);
    }
}
