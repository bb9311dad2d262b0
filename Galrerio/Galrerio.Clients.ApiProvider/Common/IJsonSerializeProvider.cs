/*
 * Turns objects into JSON text and back; the API providers take it injected.
 */
namespace Galrerio.Clients.ApiProvider.Common
{
    public interface IJsonSerializeProvider
    {
        string Serialize(object value);

        T Deserialize<T>(string json);
    }
}
