/*
 * Read-only view of one device's settings; every value, numbers included, is a string.
 */
namespace Galrerio.Entity.Clients.Configuration
{
    public interface IDeviceSetting
    {
        string Name { get; }
        string Type { get; }
        string File { get; }
        string Setting { get; }
        string PatNoLength { get; }
        string DateFormat { get; }
        string Source { get; }
    }
}
