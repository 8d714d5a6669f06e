/*
 * Base for attributes that turn one marked property's name and value into a Serilog
 * LogEventProperty; returning true means the property was produced and is non-null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Destructurama.Attributed;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Attributes.Abstractions;

public abstract class MelnorenPropertyDestructuringAttribute : Attribute, IPropertyDestructuringAttribute
{
    public abstract bool TryCreateLogEventProperty(string name,
        object? value,
        ILogEventPropertyValueFactory propertyValueFactory,
        [NotNullWhen(true)] out LogEventProperty? property);
}
