using Galrerio.Device.Generic;

namespace Galrerio.Device.Sirona
{
    /// <summary>
    /// Provider for Sidexis: the patient is handed to the application as GenericBridgeProvider passes it.
    /// </summary>
    public class SidexisBridgeProvider : GenericBridgeProvider
    {
    }
}
