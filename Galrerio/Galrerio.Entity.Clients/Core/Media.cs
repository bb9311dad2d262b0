/*
 * Media record from the API: its identifier and its upload uri.
 */
namespace Galrerio.Entity.Clients.Core
{
    public class Media
    {
        public string Identifier { get; set; }
        public string AccessKeyUri { get; set; }
    }
}
