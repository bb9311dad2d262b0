/*
 * Ping status values; Successful is the zero default.
 */
namespace Galrerio.Entity.Clients.Common
{
    public enum StatusEnum
    {
        Successful = 0,
        OnRequest = 1
    }
}
