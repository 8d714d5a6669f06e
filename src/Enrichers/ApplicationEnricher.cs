/*
 * Stamps each event with ApplicationName, read from the service_name setting or, when that key is
 * absent, from the machine name.
 */
using Microsoft.Extensions.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Enrichers;

internal class ApplicationEnricher : Serilog.Core.ILogEventEnricher
{
    private IConfiguration _configuration;
    
    public ApplicationEnricher(IConfiguration configuration) {
        _configuration = configuration;
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // AddPropertyIfAbsent keeps an ApplicationName already present on the event.
        logEvent.AddPropertyIfAbsent(GetProperty(propertyFactory, "ApplicationName",
            () => _configuration.GetValue<string>("service_name", Environment.MachineName)));
    }

    /// <summary>
    /// Setting destructureObjects to true lets non-scalar values be captured as structure.
    /// </summary>
    static LogEventProperty GetProperty(ILogEventPropertyFactory factory, string key, Func<object?> func) =>
        factory.CreateProperty(key, func.Invoke(), true);
}
