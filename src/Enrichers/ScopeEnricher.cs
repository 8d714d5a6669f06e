/*
 * Copies the trace identifiers of the ambient Activity onto each Serilog log event, so log lines
 * can be correlated with distributed traces; when no Activity is current, the event is left
 * unchanged.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Enrichers;

/// <summary>
/// Enricher that provides the current <see cref="Activity"/>/scope to Serilog.
/// </summary>
internal class ScopeEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var scope = Activity.Current;
        if (scope is null) return;

        // AddPropertyIfAbsent keeps any value already on the event under the same name, so these
        // act only as defaults.
        logEvent.AddPropertyIfAbsent(
            GetProperty(
                propertyFactory, 
                "TraceId", 
                () => scope.TraceId.ToHexString()));
        logEvent.AddPropertyIfAbsent(
            GetProperty(
                propertyFactory, 
                "SpanId", 
                () => scope.SpanId.ToHexString()));
        logEvent.AddPropertyIfAbsent(
            GetProperty(
                propertyFactory, 
                "ParentSpanId", 
                () => scope.ParentSpanId.ToHexString()));
        logEvent.AddPropertyIfAbsent(
            GetProperty(
                propertyFactory, 
                "ParentId", 
                () => scope.ParentId!));
    }
    
    /// <summary>
    /// The delegate runs at call time, and the third argument requests destructuring, so complex
    /// values are captured as structured data.
    /// </summary>
    private static LogEventProperty GetProperty(
        ILogEventPropertyFactory factory,
        string key,
        Func<object> func)
        => factory.CreateProperty(key, func.Invoke(), true);
}
