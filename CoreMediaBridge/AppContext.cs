using System.Windows.Forms;
using Galrerio.Clients.Contract;

namespace CoreMediaBridge
{
    public class AppContext : ApplicationContext
    {
        public AppContext(MainForm mainForm, IHubClient hubClient)
        {
            MainForm = mainForm;
            // The form is set before StartHub so bridge callbacks that bring it into focus already
            // have a form to use.
            hubClient.SetMainForm(mainForm);
            hubClient.InitScheduler(); // Task schedular to reconnect once the connection goes down
            hubClient.StartHub();
        }
    }
}
