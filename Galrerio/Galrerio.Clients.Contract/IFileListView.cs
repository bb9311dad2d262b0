/*
 * Receives each transferred file together with its patient.
 */
using Galrerio.Entity.Clients.Core;
using Galrerio.Entity.Clients.Medical;

namespace Galrerio.Clients.Contract
{
    public interface IFileListView
    {
        void AddLineItem(Patient patient, TemporaryFile file);
    }
}
