/*
 * Logs a marked property as the Md5Hashing result of its text rather than the plain value.
 */
using Melnoren.Extensions.Cipher;
using Melnoren.Logging.Attributes.Abstractions;
using Newtonsoft.Json;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class LogMd5Attribute : MelnorenPropertyDestructuringAttribute
{
    public override bool TryCreateLogEventProperty(string name,
        object? value, 
        ILogEventPropertyValueFactory propertyValueFactory,
        out LogEventProperty property)
    {
        property = new LogEventProperty(name, CreateValue(value));

        return true;
    }

    /// <summary>
    /// Null and empty strings pass through unhashed.
    /// </summary>
    static string? FormatHashedValue(string? val) =>
        string.IsNullOrEmpty(val) ? val : val.Md5Hashing();

    /// <summary>
    /// Each element of a string sequence is hashed on its own, and a single string is hashed
    /// directly; any other value, null included, is hashed over its Newtonsoft JSON text.
    /// </summary>
    static LogEventPropertyValue CreateValue(object? value) =>
        value switch {
            IEnumerable<string> stringList =>
                new SequenceValue(stringList.Select(s => new ScalarValue(FormatHashedValue(s)))),
            string str =>
                new ScalarValue(FormatHashedValue(str)),
            _ =>
                new ScalarValue(FormatHashedValue(JsonConvert.SerializeObject(value)))
        };
}
