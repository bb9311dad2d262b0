/*
 * Provides an IDeviceSetting for device tests whose application is a shell script that records its
 * arguments, together with a poller that reads that recording back.
 */
using System;
using System.IO;
using System.Threading;
using Galrerio.Entity.Clients.Configuration;

namespace Galrerio.Tests
{
    public class TestDevice : IDeviceSetting
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string File { get; set; }
        public string Setting { get; set; }
        public string PatNoLength { get; set; }
        public string DateFormat { get; set; }
        public string Source { get; set; }

        // A device whose application is a script that records the arguments it gets, and whose setting file sits beside it.
        public static TestDevice Recording(string patNoLength = "5", string folder = null)
        {
            // Without a folder argument, each call gets a fresh temporary folder.
            folder = folder ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var script = Path.Combine(folder, "app.sh");
            // A recording left by an earlier run in the same folder is removed, so RecordedArgs
            // cannot read stale arguments.
            System.IO.File.Delete(script + ".args");
            // Each argument is written followed by '|', so the arguments a and "b c" are recorded
            // as a|b c|. The output file is the script path plus .args, which is where
            // RecordedArgs looks.
            System.IO.File.WriteAllText(script, "#!/bin/sh\nprintf '%s|' \"$@\" > \"$0.args\"\n");
            // chmod requires a Unix-like host before the script can be started.
            System.Diagnostics.Process.Start("chmod", $"+x \"{script}\"").WaitForExit();
            return new TestDevice { File = script, Setting = Path.Combine(folder, "patient.ini"), PatNoLength = patNoLength };
        }

        public string RecordedArgs()
        {
            var path = File + ".args";
            // Polls up to 100 times at 50 ms, about five seconds. The extra sleep gives the script
            // time to finish writing, and ReadAllText throws if the file never appeared.
            for (var i = 0; i < 100 && !System.IO.File.Exists(path); i++)
                Thread.Sleep(50);
            Thread.Sleep(50);
            return System.IO.File.ReadAllText(path);
        }
    }
}
