/*
 * A main form that can be asked to take focus.
 */
namespace Galrerio.Clients.Contract
{
    public interface IMainForm
    {
        void GetFocus();
    }
}
