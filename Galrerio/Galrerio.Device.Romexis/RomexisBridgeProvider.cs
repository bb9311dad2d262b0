using Galrerio.Device.Generic;

namespace Galrerio.Device.Romexis
{
    /// <summary>
    /// Provider for Romexis: the patient is handed to the application as GenericBridgeProvider passes it.
    /// </summary>
    public class RomexisBridgeProvider : GenericBridgeProvider
    {
    }
}
