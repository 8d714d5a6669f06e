/*
 * Adds request details to each log event by resolving IRequestContextService from a fresh DI scope
 * per event. RequestStartTime is always set, first to the current local time. When the service is
 * missing or has no request context, that is all the event gets. Otherwise the request fields are
 * copied, and RequestStartTime is replaced by the service's own value.
 */
using System;
using Melnoren.Logging.Services.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Enrichers;

internal class RequestEnricher : Serilog.Core.ILogEventEnricher
{
    private IServiceProvider _serviceProvider;

    public RequestEnricher(IServiceProvider provider)
    {
        _serviceProvider = provider;
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // The scope lives only for this call; each value is read inside GetProperty before the
        // scope is disposed.
        using var scope = _serviceProvider.CreateScope();
        var service = scope.ServiceProvider.GetService<IRequestContextService>();

        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestStartTime", () => DateTime.Now));

        if (service == null)
            return;

        if (!service.HasContext())
            return;

        // AddOrUpdateProperty overwrites any same-named property already on the event.
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestHeaders", () => service.Headers));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestPath", () => service.Path));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestQueryString", () => service.Query));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestMethod", () => service.Method));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestContentType", () => service.ContentType));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestContentLength", () => service.ContentLength));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestPayload", () => service.Payload));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestHost", () => service.Host));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestIp", () => service.Ip));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestUserAgent", () => service.UserAgent));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestStartTime", () => service.StartTime));
        logEvent.AddOrUpdateProperty(GetProperty(propertyFactory, "RequestOriginalPath", () => service.OriginalPath));
    }

    /// <summary>
    /// The delegate is invoked at once, and destructureObjects set to true lets Headers and Payload
    /// be captured as structure rather than text.
    /// </summary>
    static LogEventProperty GetProperty(ILogEventPropertyFactory factory, string key, Func<object?> func) =>
        factory.CreateProperty(key, func.Invoke(), true);
}
