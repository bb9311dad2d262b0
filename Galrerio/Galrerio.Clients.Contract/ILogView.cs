/*
 * Log view marker; it declares no members.
 */
namespace Galrerio.Clients.Contract
{
    public interface ILogView
    {
    }
}
