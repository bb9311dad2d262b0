/*
 * Builds a status label and Stop, Start and Reconnect menu items that drive a hub client, and
 * keeps them in step with connectivity. GetItems hands the same four item instances to a host
 * menu, in either order. UpdateConnectivityStatus shows a pending text, then awaits
 * GetConnectivityStatus, which calls the media API first and then reads the hub state, enabling
 * either Start or Stop and Reconnect to match. API failures are wrapped in
 * CheckConnectivityException so the label can show a short message in the error color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreMediaBridge.Properties;
using Galrerio.Clients.Contract;


namespace CoreMediaBridge.Menu
{
    /// <summary>
    /// Pairs a short message for the label with a separate title built from the base exception's
    /// type and, for a WebException, its status.
    /// </summary>
    public class CheckConnectivityException : Exception
    {
        public string ErrorTitle { get; private set; }

        /// <summary>
        /// The message becomes Exception.Message, which UpdateConnectivityStatus puts in the label;
        /// the title is kept only in ErrorTitle.
        /// </summary>
        public CheckConnectivityException(Exception innerException, string message, string title) : base(message, innerException)
        {
            ErrorTitle = title;
        }
    }

    public class ServiceMenuItems
    {
        private readonly IHubClient _hubClient;
        private readonly IMediaApiProvider _mediaApiProvider;
        /// <summary>
        /// The label and three menu items are created once in the constructor and returned by every
        /// GetItems call, so Enabled and text changes made here show wherever they are placed.
        /// </summary>
        private readonly ToolStripLabel _connectivityStateLabel;
        private readonly ToolStripMenuItem _serviceStopMenu;
        private readonly ToolStripMenuItem _serviceStartMenu;
        private readonly ToolStripMenuItem _serviceReconnectMenu;

        public string ServiceName { get; set; }

        public string ApiClientId { get; set; }

        public string ServiceIpcUri { get; set; }

        public ServiceMenuItems(IHubClient hubClient, IMediaApiProvider mediaApiProvider)
        {
            _mediaApiProvider = mediaApiProvider;
            _hubClient = hubClient;

            // StatusLabel
            _connectivityStateLabel = new ToolStripLabel();
            // Builds a new font from the label's current one, keeping family and size but
            // replacing the style with bold italic.
            _connectivityStateLabel.Font = new Font(_connectivityStateLabel.Font,
                FontStyle.Bold | FontStyle.Italic);

            // Stop Menu
            _serviceStopMenu = new ToolStripMenuItem("Stop");
            _serviceStopMenu.Image = Resources.StopIcon;
            _serviceStopMenu.Click += StopMenuOnClick;

            // Start Menu
            _serviceStartMenu = new ToolStripMenuItem("Start");
            _serviceStartMenu.Image = Resources.PlayIcon;
            _serviceStartMenu.Click += StartMenuOnClick;

            // Reconnect Menu
            _serviceReconnectMenu = new ToolStripMenuItem("Reconnect");
            _serviceReconnectMenu.Image = Resources.Reconnect;
            _serviceReconnectMenu.Click += ReconnectMenuOnClick;
        }

        /// <summary>
        /// With reverse the order is Reconnect, Start, Stop, label, and each item gets
        /// RightToLeft.No; the other branch leaves RightToLeft as it was, so a setting from an
        /// earlier reverse call stays.
        /// </summary>
        public ToolStripItem[] GetItems(bool reverse = false)
        {
            var result = new List<ToolStripItem>();

            if (reverse)
            {
                _serviceReconnectMenu.RightToLeft = RightToLeft.No;
                _serviceStartMenu.RightToLeft = RightToLeft.No;
                _serviceStopMenu.RightToLeft = RightToLeft.No;
                _connectivityStateLabel.RightToLeft = RightToLeft.No;

                result.Add(_serviceReconnectMenu);
                result.Add(_serviceStartMenu);
                result.Add(_serviceStopMenu);
                result.Add(_connectivityStateLabel);
            }
            else
            {
                result.Add(_connectivityStateLabel);
                result.Add(_serviceStopMenu);
                result.Add(_serviceStartMenu);
                result.Add(_serviceReconnectMenu);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only CheckConnectivityException is caught here, so any other exception, such as one from
        /// reading the hub state, reaches the caller with the label still showing the pending text.
        /// </summary>
        public async Task UpdateConnectivityStatus()
        {
            // Update status to pending first due to action taken to theapi
            _connectivityStateLabel.Text = "Checking, please wait...";
            // Pending and disconnected share the warning color; only the text tells them apart.
            _connectivityStateLabel.ForeColor = Settings.Default.WarningColor;

            try
            {
                var status = await GetConnectivityStatus();

                // True only when the API list is non-null and the hub reports state 1 or 2.
                if (status)
                {
                    _connectivityStateLabel.Text = Resources.ConnectedToWelviBexMessage;
                    _connectivityStateLabel.ForeColor = Settings.Default.SuccessColor;
                }
                else
                {
                    _connectivityStateLabel.Text = Resources.DisconnectedFromWelviBexMessage;
                    _connectivityStateLabel.ForeColor = Settings.Default.WarningColor;
                }
            }
            catch (CheckConnectivityException ex)
            {
                _connectivityStateLabel.Text = ex.Message;
                _connectivityStateLabel.ForeColor = Settings.Default.ErrorColor;
            }
        }

        // Check the availability of CoreMedia cloud services
        private async Task<bool> GetConnectivityStatus()
        {
            // Check api availability
            try
            {
                // A null list returns false before the hub check, so the menu Enabled states are
                // left untouched in that case.
                var mediaDevices = await _mediaApiProvider.ListAsync();

                if (mediaDevices == null)
                    return false;
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception, so a WebException nested inside other
                // exceptions is still recognised.
                var baseException = ex.GetBaseException();

                var errorDisplay = "Failed to make connection to server";
                var tipTitle = baseException.GetType().Name;
                var webException = baseException as WebException;

                if (webException != null)
                {
                    // For a timed-out request the title becomes "WebException (Status: Timeout)".
                    tipTitle = $"{tipTitle} (Status: {webException.Status})";

                    // Other WebException statuses and non-web exceptions keep the generic "Failed
                    // to make connection to server" text.
                    if (webException.Status == WebExceptionStatus.ConnectFailure ||
                        webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        errorDisplay = "Network failure";
                    }
                    else if(webException.Status == WebExceptionStatus.Timeout)
                    {
                        errorDisplay = "Connection timeout";
                    }
                }

                throw new CheckConnectivityException(baseException, errorDisplay, tipTitle);
            }

            //Check signalR availability
            var result = _hubClient.GetConnectionStatus();
            Console.WriteLine($"Hub Connection: {result}");

            if (result == 1 || result == 2) // 1: Connection opened || 2: Reconnecting
            {
                _serviceStartMenu.Enabled = false;
                _serviceStopMenu.Enabled = _serviceReconnectMenu.Enabled = true;
                return true;
            }

            // Any other state value leaves only Start clickable.
            _serviceStartMenu.Enabled = true;
            _serviceStopMenu.Enabled = _serviceReconnectMenu.Enabled = false;
            return false;
        }

        private void StopMenuOnClick(object sender, EventArgs eventArgs)
        {
            // Start is not re-enabled here; it becomes clickable again on the next status check
            // that finds the hub down.
            _serviceStopMenu.Enabled = _serviceReconnectMenu.Enabled = false;
            
            // The scheduler is disposed before the hub stops, so the drop caused by StopHub is not
            // met by the reconnect scheduler.
            _hubClient.DisposeScheduler(); // Task schedular to reconnect once the connection goes down
            _hubClient.StopHub();

            // Shown whenever StopHub returns without throwing; menu states are not refreshed here.
            MessageBox.Show("The connection is successfully stopped", Resources.AppDisplayName,
                MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Returns focus to the main form once the modal message box closes.
            var mainForm = _hubClient.GetMainForm();
            mainForm.GetFocus();
        }

        /// <summary>
        /// Enabled states are not changed here; they stay as they were until the next status check.
        /// </summary>
        private void StartMenuOnClick(object sender, EventArgs eventArgs)
        {
            _hubClient.InitScheduler(); // Task schedular to reconnect once the connection goes down
            _hubClient.StartHub();

            MessageBox.Show("The connection is successfully started", Resources.AppDisplayName,
                MessageBoxButtons.OK, MessageBoxIcon.Information);

            var mainForm = _hubClient.GetMainForm();
            mainForm.GetFocus();
        }

        private void ReconnectMenuOnClick(object sender, EventArgs eventArgs)
        {
            // Stop and Reconnect stay disabled through the call and the message box, and are
            // re-enabled only after both return; if Reconnect throws they remain disabled.
            _serviceStopMenu.Enabled = _serviceReconnectMenu.Enabled = false;
            _hubClient.Reconnect();

            MessageBox.Show("The connection is successfully reconnected", Resources.AppDisplayName,
                MessageBoxButtons.OK, MessageBoxIcon.Information);

            var mainForm = _hubClient.GetMainForm();
            mainForm.GetFocus();

            _serviceStopMenu.Enabled = _serviceReconnectMenu.Enabled = true;
        }
    }
}
