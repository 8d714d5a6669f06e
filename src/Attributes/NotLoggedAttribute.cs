using System.Diagnostics.CodeAnalysis;
using Melnoren.Logging.Attributes.Abstractions;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Attributes;

/// <summary>
/// This attribute implies either that a class or a property shouldn't
/// be logged within any privately logged data.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
public class NotLoggedAttribute : MelnorenPropertyDestructuringAttribute
{
    /// <summary>
    /// Always declines with no property, so the marked member or class is left out of logged data.
    /// </summary>
    public override bool TryCreateLogEventProperty(string name, object value, ILogEventPropertyValueFactory propertyValueFactory, [NotNullWhen(true)] out LogEventProperty? property)
    {
        property = null;
        return false;
    }
}
