/*
 * A file on disk, known by its bare name and its full path.
 */
namespace Galrerio.Entity.Clients.Core
{
    public class TemporaryFile
    {
        public string FileName { get; set; }
        public string FullPath { get; set; }
    }
}
