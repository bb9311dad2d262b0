/*
 * Contract that looks up a TWAIN provider by its name.
 */
namespace Galrerio.Device.Contract
{
    public interface IPmsTwainFactory
    {
        IPmsTwainProvider GetBridge(string name);
    }
}
