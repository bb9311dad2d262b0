/*
 * Feeds TwainBridgeProvider images from the folder named by TwainDeviceFolder and checks what it
 * hands to the registered DataTransferred callback. The first test expects each acquired image to
 * be converted to the output format, saved in the output folder and reported, with the device
 * folder emptied afterwards. The second expects no callbacks and no files.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Galrerio.Device.TwainDriver;
using Galrerio.Entity.Clients.Core;
using Xunit;

namespace Galrerio.Tests
{
    public class TwainBridgeProviderTests
    {
        [Fact]
        public void EachAcquiredImageIsSavedInTheOutputFormatAndHandedOn()
        {
            var device = ConfigurationManager.AppSettings["TwainDeviceFolder"];
            Directory.CreateDirectory(device);
            new Bitmap(4, 3).Save(Path.Combine(device, "a.jpg"), ImageFormat.Jpeg);
            new Bitmap(5, 2).Save(Path.Combine(device, "b.bmp"), ImageFormat.Bmp);
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var transferred = new List<TemporaryFile>();
            // Here the output folder is passed to Open; the second test gives it to the
            // constructor instead and passes null to Open.
            var provider = new TwainBridgeProvider("png", "unused");
            provider.RegisterDataTransferred((id, patient, file) =>
            {
                BridgeProviderTests.AssertCompleted(id, patient);
                transferred.Add(file);
            });

            provider.Open("r-1", "Scanner", "pid-1", "P-4-2", "John", "Doe", new DateTime(1980, 2, 1), output);

            // The saved files and the reported paths must be the same set, so no file is saved
            // without being reported.
            Assert.Equal(Directory.GetFiles(output).OrderBy(f => f), transferred.Select(f => f.FullPath).OrderBy(f => f));
            // Sizes are compared in order, so a.jpg must be handed on before b.bmp.
            Assert.Equal(new[] { "4x3", "5x2" }, transferred.Select(f => Image.FromFile(f.FullPath)).Select(i => $"{i.Width}x{i.Height}"));
            Assert.All(transferred, f => Assert.Equal(ImageFormat.Png, Image.FromFile(f.FullPath).RawFormat));
            Assert.Empty(Directory.GetFiles(device));
        }

        [Fact]
        public void SourceWithoutImageTransfersNothing()
        {
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var provider = new TwainBridgeProvider("jpg", output);
            var transferred = 0;
            provider.RegisterDataTransferred((id, patient, file) => transferred++);

            provider.Open("r-1", "Scanner", "pid-1", "P-4-2", "John", "Doe", null);

            Assert.Equal(0, transferred);
            // GetFiles throws for a missing folder, so this also requires the provider to have
            // created the output folder.
            Assert.Empty(Directory.GetFiles(output));
        }
    }
}
