using Galrerio.Device.Generic;

namespace Galrerio.Device.Sirona
{
    /// <summary>
    /// Provider for CEREC: the patient is handed to the application as GenericBridgeProvider passes it.
    /// </summary>
    public class CerecBridgeProvider : GenericBridgeProvider
    {
    }
}
