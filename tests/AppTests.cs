/*
 * Integration tests that load the program's own container bindings, act as the main form
 * themselves, and drive the client through the server found at the HubConnectionUrl setting.
 * Bridge requests are posted through HubServerProviderTests.PostBridgeRequest, and the hub calls
 * the client made in reply are read back from the server's bridge/notifications list. Each test
 * gets a new instance with a fresh kernel, a started hub and ping scheduler, and a random request
 * id; Dispose stops both. Parallel runs are disabled for the assembly because all tests share that
 * server and the TWAIN folder.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreMediaBridge.ioc;
using CoreMediaBridge.Menu;
using CoreMediaBridge.View;
using Galrerio.Clients.ApiProvider;
using Galrerio.Clients.ApiProvider.Common;
using Galrerio.Clients.Contract;
using Galrerio.Clients.Service;
using Galrerio.MediaModule.ImageProcessing;
using Newtonsoft.Json.Linq;
using Ninject;
using Ninject.Parameters;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galrerio.Tests
{
    // The program as Module.cs joins it, against the cloud stand-in.
    public class AppTests : IDisposable, IMainForm
    {
        private readonly IKernel _kernel = new StandardKernel();
        private readonly IHubClient _hubClient;
        /// <summary>
        /// Each test appends its own suffix to this id, so its notifications can be told apart from
        /// those of other tests on the same server.
        /// </summary>
        private readonly string _rId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Counts the GetFocus calls the hub client makes on this instance, which acts as its main
        /// form.
        /// </summary>
        private int _focused;

        public AppTests()
        {
            // Loads every Ninject module in the program's assembly, so the tests resolve the same
            // bindings the program uses.
            _kernel.Load(typeof(Module).Assembly);
            _hubClient = _kernel.Get<IHubClient>();
            _hubClient.SetMainForm(this);
            _hubClient.InitScheduler();
            _hubClient.StartHub();
        }

        public void GetFocus() => _focused++;

        public void Dispose()
        {
            _hubClient.DisposeScheduler();
            _hubClient.StopHub();
        }

        private static void PostBridgeRequest(string rId, string bId) =>
            HubServerProviderTests.PostBridgeRequest($"{{\"rId\":\"{rId}\",\"bId\":\"{bId}\",\"patientId\":\"pid-1\",\"patientNo\":\"P-4-2\",\"firstName\":\"John\",\"lastName\":\"Doe\",\"dateOfBirth\":\"1980-02-01T00:00:00\"}}");

        /// <summary>
        /// Polls the server every 100 ms until at least count calls of the given method carry rId
        /// as their first argument. It gives up after the 101st read, about ten seconds in, and
        /// returns whatever it has. With count 0 it returns after the first read, so an empty
        /// result only describes that moment.
        /// </summary>
        private static JToken[] Notified(string rId, string method, int count = 1)
        {
            for (var i = 0; ; i++)
            {
                var notified = JArray.Parse(new WebClient().DownloadString(ConfigurationManager.AppSettings["HubConnectionUrl"] + "bridge/notifications"))
                    .Where(n => (string)n["Method"] == method && (string)n["Arguments"][0] == rId).Select(n => n["Arguments"]).ToArray();
                if (notified.Length >= count || i == 100)
                    return notified;
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void BridgeRequestOpensTheDeviceApplicationAndIgnoresASecondWithinFiveSeconds()
        {
            var device = TestDevice.Recording("5", "recorder");

            PostBridgeRequest(_rId + "-1", "Generic");
            PostBridgeRequest(_rId + "-2", "Generic");

            // P-4-2 reaches the application as 42 padded to the length 5 given to the device,
            // followed by the last name, the first name and the birth date as dd-MMM-yyyy.
            Assert.Equal("00042|Doe|John|01-Feb-1980|", device.RecordedArgs());
            Assert.Equal(new[] { "Device is ready! Launching application...", "Application started!" },
                Notified(_rId + "-1", "NotifyBridgeProgress", 2).Select(a => (string)a[1]));
            // The second request comes within five seconds of the first and must produce no
            // progress. Because a count of 0 returns on the first read, this check follows the
            // wait above for the first request's two messages.
            Assert.Empty(Notified(_rId + "-2", "NotifyBridgeProgress", 0));
        }

        [Fact]
        public void BridgeRequestForUnknownDeviceIsAnswered()
        {
            PostBridgeRequest(_rId + "-3", "Panorama");

            // Single requires exactly one progress message for an unknown device name.
            Assert.Equal("Device not found! Please setup device before continue.", (string)Notified(_rId + "-3", "NotifyBridgeProgress").Single()[1]);
        }

        [Fact]
        public void TwainRequestUploadsTheAcquiredImageAndListsIt()
        {
            // A new LogView takes the place of the file list, so the test can read its rows.
            var logView = new LogView();
            _hubClient.SetFileListView(logView);
            var device = ConfigurationManager.AppSettings["TwainDeviceFolder"];
            Directory.CreateDirectory(device);
            // The TWAIN data source hands over and then deletes each image file in this folder, so
            // this scan is what the request acquires.
            new Bitmap(8, 6).Save(Path.Combine(device, "scan.bmp"), ImageFormat.Bmp);

            PostBridgeRequest(_rId + "-4", "Scanner");

            var report = Notified(_rId + "-4", "NotifyBridgeReport").Single();
            // The report arguments are the request id, the message, the patient identifier and the
            // media identifier; the patient identifier is the request's patientId.
            Assert.Equal(new[] { "Media uploaded! Start image processing...", "pid-1" }, report.Skip(1).Take(2).Select(a => (string)a));
            var items = ((ListView)logView.Controls[0]).Items;
            // The row can arrive after the report, so the test polls for up to five seconds before
            // asserting.
            for (var i = 0; i < 50 && items.Count == 0; i++) Thread.Sleep(100);
            Assert.Equal("P-4-2 John Doe", items.Cast<ListViewItem>().Single().Text);
            // The stored file lands under the acquired folder, with a name that starts with the
            // raw patient number and an underscore.
            Assert.StartsWith(Path.Combine("acquired", "P-4-2_"), items[0].SubItems[1].Text);
            var media = Task.Run(() => _kernel.Get<IMediaApiProvider>().ListAsync()).Result.Single(m => m.Identifier == (string)report[3]);
            // The media is looked up by the identifier the report carried, and its blob must hold
            // exactly the bytes of the listed file.
            Assert.Equal(File.ReadAllBytes(items[0].SubItems[1].Text), new WebClient().DownloadData(media.AccessKeyUri));
            Assert.Equal(2, _focused);
        }

        [Fact]
        public void TwainUploadFailureIsReportedAndNotListed()
        {
            _hubClient.StopHub();
            var unreachableApi = new MediaApiProvider("http://127.0.0.1:1/api", _kernel.Get<IApiClientTokenProvider>(), new JsonSerializeProvider(), new ImageHelper());
            var kernel = new StandardKernel();
            kernel.Load(typeof(Module).Assembly);
            // The ConstructorArgument named mediaService replaces the bound media service for this
            // one resolution, while every other dependency keeps its binding.
            var hubClient = (IHubClient)kernel.Get(typeof(IHubClient), null,
                new[] { new ConstructorArgument("mediaService", new MediaService(unreachableApi, _kernel.Get<IBlobStorageProvider>())) });
            var logView = new LogView();
            hubClient.SetMainForm(this);
            hubClient.SetFileListView(logView);
            hubClient.StartHub();
            try
            {
                var device = ConfigurationManager.AppSettings["TwainDeviceFolder"];
                Directory.CreateDirectory(device);
                new Bitmap(8, 6).Save(Path.Combine(device, "scan.bmp"), ImageFormat.Bmp);

                PostBridgeRequest(_rId + "-5", "Scanner");

                Assert.Equal(new[] { "Device is ready! Waiting to Acquire...", "Media acquired! Uploading media...", "Media upload failed!" },
                    Notified(_rId + "-5", "NotifyBridgeProgress", 3).Select(a => (string)a[1]));
                // A failed upload must leave the file list without any row.
                Assert.Empty(((ListView)logView.Controls[0]).Items);
            }
            finally
            {
                hubClient.StopHub();
            }
        }

        [Fact]
        public async Task ConnectivityStatusShowsTheConnectionOrTheNetworkFailure()
        {
            var menu = _kernel.Get<ServiceMenuItems>();
            var json = new JsonSerializeProvider();
            var unreachableApi = new MediaApiProvider("http://127.0.0.1:1/api", _kernel.Get<IApiClientTokenProvider>(), json, new ImageHelper());
            var unreachableMenu = new ServiceMenuItems(_hubClient, unreachableApi);

            // The status label shows the hub's connection text when the API answers, and "Network
            // failure" when the API cannot be reached.
            await menu.UpdateConnectivityStatus();
            await unreachableMenu.UpdateConnectivityStatus();

            Assert.Equal("Connected to WelviBex", menu.GetItems().OfType<ToolStripLabel>().Single().Text);
            Assert.Equal("Network failure", unreachableMenu.GetItems().OfType<ToolStripLabel>().Single().Text);
        }

        [Fact]
        public async Task StopStartAndReconnectChangeTheConnection()
        {
            var menu = _kernel.Get<ServiceMenuItems>();

            _hubClient.StopHub();
            await menu.UpdateConnectivityStatus();
            // 3 is Disconnected and 1 is Connected in SignalR's numbering. The checks right after
            // StartHub and Reconnect rely on the start having completed by the time those calls
            // return.
            Assert.Equal(3, _hubClient.GetConnectionStatus());
            Assert.Equal("Disconnected from WelviBex", menu.GetItems().OfType<ToolStripLabel>().Single().Text);
            _hubClient.StartHub();
            Assert.Equal(1, _hubClient.GetConnectionStatus());
            _hubClient.Reconnect();
            Assert.Equal(1, _hubClient.GetConnectionStatus());
        }

        [Fact]
        public void PingCheckReconnectsALostConnection()
        {
            _hubClient.DisposeScheduler();
            _hubClient.StopHub();
            _hubClient.InitScheduler();

            // With the hub stopped and a new scheduler running, the connection must come back by
            // itself; the test polls every 100 ms for up to 15 seconds.
            for (var i = 0; i < 150 && _hubClient.GetConnectionStatus() != 1; i++) Thread.Sleep(100);

            Assert.Equal(1, _hubClient.GetConnectionStatus());
        }
    }
}
