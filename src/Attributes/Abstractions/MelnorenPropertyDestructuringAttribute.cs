using System;
using System.Diagnostics.CodeAnalysis;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Attributes.Abstractions;

/// <summary>
/// Base type for attributes that replace a property's logged value. Returning true promises a
/// non-null property.
/// </summary>
public abstract class MelnorenPropertyDestructuringAttribute : Attribute
{
    public abstract bool TryCreateLogEventProperty(string name,
        object? value,
        ILogEventPropertyValueFactory propertyValueFactory,
        [NotNullWhen(true)] out LogEventProperty? property);
}
