/*
 * Marks a class or property to be logged as one scalar instead of being destructured, optionally
 * stored as its text.
 */
using Destructurama.Attributed;
using Melnoren.Logging.Attributes.Abstractions;
using Serilog.Core;
using Serilog.Events;
using System;

namespace Melnoren.Logging.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public sealed class LogAsScalarAttribute : MelnorenPropertyDestructuringAttribute, ITypeDestructuringAttribute
{
    private bool _isMutable;

    public LogAsScalarAttribute(bool isMutable = false)
    {
        _isMutable = isMutable;
    }

    public LogEventPropertyValue CreateLogEventPropertyValue(object? value, ILogEventPropertyValueFactory propertyValueFactory)
    {
        // With isMutable the value is captured as its ToString text at logging time, and a null
        // stays null; otherwise the object itself is wrapped.
        return new ScalarValue(_isMutable ? value?.ToString() : value);
    }

    public override bool TryCreateLogEventProperty(string name, object? value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventProperty property)
    {
        property = new LogEventProperty(name, CreateLogEventPropertyValue(value, propertyValueFactory));
        return true;
    }
}
