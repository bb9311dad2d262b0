/*
 * Supplies the bearer token that MediaApiProvider puts on each request.
 */
namespace Galrerio.Clients.ApiProvider
{
    public interface IApiClientTokenProvider
    {
        string GetAccessToken();
    }
}
