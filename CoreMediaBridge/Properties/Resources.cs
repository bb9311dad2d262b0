using System.Drawing;

namespace CoreMediaBridge.Properties
{
    // The program's resources: its strings, and blank placeholders for the menu images whose art is missing.
    internal static class Resources
    {
        internal static string AppDisplayName => "Media Bridge";

        internal static string ConnectedToWelviBexMessage => "Connected to WelviBex";

        internal static string DisconnectedFromWelviBexMessage => "Disconnected from WelviBex";

        /// <summary>
        /// Each read creates a new 16 by 16 bitmap. Nothing here caches it, so every caller
        /// receives its own instance.
        /// </summary>
        internal static Bitmap StopIcon => new Bitmap(16, 16);

        internal static Bitmap PlayIcon => new Bitmap(16, 16);

        internal static Bitmap Reconnect => new Bitmap(16, 16);
    }
}
