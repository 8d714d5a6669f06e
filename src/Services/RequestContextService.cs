/*
 * Exposes the current request to log enrichment. Each property reads the HttpContext afresh on
 * every access, so the values follow whichever request is current. Context asserts the context is
 * not null, so callers check HasContext first; a read with no current request throws.
 */
using Melnoren.Helpers;
using Melnoren.Logging.Services.Abstractions;
using Microsoft.AspNetCore.Http;

namespace Melnoren.Logging.Services;

/// <summary>
/// Reads the current request, and the items that SerilogExecutionFilter sets on its HttpContext.
/// </summary>
internal class RequestContextService : IRequestContextService
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public RequestContextService(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    private HttpContext Context => _httpContextAccessor.HttpContext!;

    /// <summary>
    /// Authorization is left out; several values of one header are joined with commas.
    /// </summary>
    public Dictionary<string, string> Headers => Context.Request.Headers
        .Where(x => !"authorization".Equals(x.Key, StringComparison.CurrentCultureIgnoreCase))
        .ToDictionary(x => x.Key, x => x.Value.ToString());

    public string Path => Context.Request.Path;
    /// <summary>
    /// Includes the leading "?", e.g. "?page=2".
    /// </summary>
    public string? Query => Context.Request.QueryString.Value;
    public string Method => Context.Request.Method;
    public string? ContentType => Context.Request.ContentType;
    /// <summary>
    /// A request without a Content-Length reads as 0.
    /// </summary>
    public long ContentLength => Context.Request.ContentLength ?? 0;
    public object? Payload => Context.Items["RequestPayload"];
    public string? Host => Context.Request.Host.Value;
    public string? Ip => Context.Connection.RemoteIpAddress?.ToString();
    public string? UserAgent => Context.Request.Headers.UserAgent;
    /// <summary>
    /// A missing or non-DateTime item falls back to DateTime.Now.
    /// </summary>
    public DateTime StartTime => Context.Items["RequestStartTime"].GetDateTime();
    public string? OriginalPath => Context.Items["RequestOriginalPath"] as string;

    public bool HasContext() => _httpContextAccessor.HttpContext is not null;
}
