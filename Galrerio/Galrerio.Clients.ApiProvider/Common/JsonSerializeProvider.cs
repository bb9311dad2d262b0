/*
 * Implements the JSON abstraction with JsonConvert and passes no settings of its own.
 */
using Newtonsoft.Json;

namespace Galrerio.Clients.ApiProvider.Common
{
    public class JsonSerializeProvider : IJsonSerializeProvider
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
