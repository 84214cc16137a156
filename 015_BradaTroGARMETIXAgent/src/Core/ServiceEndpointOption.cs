/*
 * Four endpoint variants: anonymous or Windows authentication, each over HTTP or HTTPS.
 */
namespace BradaTro.GARMETIX.Agent.Core
{
    public enum ServiceEndpointOption
    {
        AnonymousHttp,
        AnonymousHttps,
        WindowsHttp,
        WindowsHttps
    }
}
