/*
 * Runs the hub connection and its scheduler, and is handed the main form, the log view and the
 * file list view.
 */
namespace Galrerio.Clients.Contract
{
    public interface IHubClient
    {
        void InitScheduler();

        void DisposeScheduler();

        void StartHub();

        void StopHub();

        void Reconnect();

        int GetConnectionStatus();

        void SetMainForm(IMainForm form);

        IMainForm GetMainForm();

        void SetLogView(ILogView logView);

        void SetFileListView(IFileListView fileListView);
    }
}
