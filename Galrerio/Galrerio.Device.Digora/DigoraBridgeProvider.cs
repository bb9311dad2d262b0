using Galrerio.Device.Generic;

namespace Galrerio.Device.Digora
{
    /// <summary>
    /// Provider for Digora: the patient is handed to the application as GenericBridgeProvider passes it.
    /// </summary>
    public class DigoraBridgeProvider : GenericBridgeProvider
    {
    }
}
