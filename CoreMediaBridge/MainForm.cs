/*
 * Builds the main window: a right-to-left menu strip of service items sits above the log view,
 * which fills the rest of the form. The controllers come from GetController. The log view goes to
 * the hub client twice, once as the log and once, by cast, as the file list, so the cast throws if
 * it does not implement IFileListView. The connectivity status is refreshed when the form is first
 * shown and after each click on a top-level menu item.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CoreMediaBridge.Menu;
using CoreMediaBridge.Properties;
using CoreMediaBridge.View;
using Galrerio.Clients.Contract;

namespace CoreMediaBridge
{
    public class MainForm : BaseForm, IMainForm
    {
        private readonly ServiceMenuItems _serviceMenuItems;

        public MainForm()
        {
            Text = Resources.AppDisplayName;
            ClientSize = new Size(640, 360);

            var hubClient = GetController<IHubClient>();
            var logView = GetController<ILogView>();
            _serviceMenuItems = GetController<ServiceMenuItems>();

            var menuStrip = new MenuStrip { RightToLeft = RightToLeft.Yes };
            menuStrip.Items.AddRange(_serviceMenuItems.GetItems(true));
            // Only ToolStripMenuItem entries get the refresh handler; any other kind of item that
            // GetItems returns is skipped.
            foreach (var menuItem in menuStrip.Items.OfType<ToolStripMenuItem>())
            {
                menuItem.Click += async (sender, e) => await _serviceMenuItems.UpdateConnectivityStatus();
            }

            var logControl = (Control)logView;
            logControl.Dock = DockStyle.Fill;
            Controls.Add(logControl);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;

            hubClient.SetLogView(logView);
            hubClient.SetFileListView((IFileListView)logView);
            Shown += async (sender, e) => await _serviceMenuItems.UpdateConnectivityStatus();
        }

        public void GetFocus()
        {
            if (InvokeRequired)
            {
                // When called off the UI thread, the call re-posts itself to the UI thread and
                // returns at once, before the window is raised.
                BeginInvoke(new Action(GetFocus));
                return;
            }
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }
    }
}
