/*
 * Contract that looks up a bridge provider by its name.
 */
namespace Galrerio.Device.Contract
{
    public interface IPmsBridgeFactory
    {
        IPmsBridgeProvider GetBridge(string name);
    }
}
