using Galrerio.Device.Generic;

namespace Galrerio.Device.NewTom
{
    /// <summary>
    /// Provider for NewTom NNT: the patient is handed to the application as GenericBridgeProvider passes it.
    /// </summary>
    public class NewTomNNTBridgeProvider : GenericBridgeProvider
    {
    }
}
