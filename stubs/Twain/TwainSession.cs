// Stand-in for a TWAIN session and its data sources (no TWAIN library or device exists here): a data source
// hands over, as the images it acquired, the image files that a person put in the folder that the appSetting
// "TwainDeviceFolder" names, taking each once.
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Twain
{
    public class TwainSession
    {
        public DataSource OpenSource(string name)
        {
            return new DataSource(name, ConfigurationManager.AppSettings["TwainDeviceFolder"]);
        }
    }

    public class DataSource
    {
        private readonly string _folder;

        public DataSource(string name, string folder)
        {
            Name = name;
            _folder = folder;
        }

        public string Name { get; }

        public event EventHandler<DataTransferredEventArgs> DataTransferred;

        public void Acquire()
        {
            if (!Directory.Exists(_folder)) return;
            foreach (var file in Directory.GetFiles(_folder).OrderBy(f => f))
            {
                Bitmap image;
                using (var original = Image.FromFile(file))
                {
                    image = new Bitmap(original);
                }
                File.Delete(file);
                DataTransferred?.Invoke(this, new DataTransferredEventArgs(image));
            }
        }
    }

    public class DataTransferredEventArgs : EventArgs
    {
        public DataTransferredEventArgs(Image image)
        {
            Image = image;
        }

        public Image Image { get; }
    }
}
