/*
 * Starts the program: log4net is configured from the application config, then the container is
 * initialised before AppContext is resolved from it and run as the message loop on this STA
 * thread.
 */
using System;
using System.Windows.Forms;
using CoreMediaBridge.ioc;
using log4net.Config;

namespace CoreMediaBridge
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            RootContainer.Init();
            Application.Run(RootContainer.Resolve<AppContext>());
        }
    }
}
