/*
 * Snapshots a response's status code, headers and protocol version, dropping any authorization
 * header.
 */
using System.Linq;
using System.Net.Http;

namespace Melnoren.Logging.Models;

internal class AspNetCoreResponse
{
    public AspNetCoreResponse(HttpResponseMessage message)
    {
        StatusCode = (int)message.StatusCode;
        // Header names are compared ignoring case, and each header's values are joined with
        // commas, so values a and b become "a,b".
        Headers = message.Headers
            .Where(x => !"authorization".Equals(x.Key, System.StringComparison.CurrentCultureIgnoreCase))
            .ToDictionary(x => x.Key, x => string.Join(",", x.Value.ToList()));
        Version = message.Version;
    }

    public int StatusCode { get; }
    public System.Collections.Generic.Dictionary<string, string> Headers { get; }
    public System.Version Version { get; }
}
