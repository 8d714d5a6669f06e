/*
 * Logs a marked property as RijndaelEncrypt output instead of its plain value; the attribute
 * always reports success.
 */
using Melnoren.Extensions.Cipher;
using Melnoren.Logging.Attributes.Abstractions;
using Newtonsoft.Json;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class LogCipherAttribute : MelnorenPropertyDestructuringAttribute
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
    /// Null and empty strings are returned unchanged rather than encrypted.
    /// </summary>
    static string? FormatEncryptedValue(string? val) =>
        string.IsNullOrEmpty(val) ? val : val.RijndaelEncrypt();

    /// <summary>
    /// A string sequence becomes a sequence of encrypted elements and a single string is encrypted
    /// directly; anything else, null included, is first serialized to JSON with Newtonsoft and the
    /// JSON text is encrypted.
    /// </summary>
    static LogEventPropertyValue CreateValue(object? value) =>
        value switch {
            IEnumerable<string> stringList =>
                new SequenceValue(stringList.Select(s => new ScalarValue(FormatEncryptedValue(s)))),
            string str =>
                new ScalarValue(FormatEncryptedValue(str)),
            _ =>
                new ScalarValue(FormatEncryptedValue(JsonConvert.SerializeObject(value)))
        };
}
