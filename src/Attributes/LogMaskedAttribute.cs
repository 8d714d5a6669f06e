/*
 * Logs a marked string property with all but the ShowFirst leading and ShowLast trailing
 * characters replaced by asterisks.
 */
using System;
using System.Linq;
using Melnoren.Logging.Attributes.Abstractions;
using Serilog.Core;
using Serilog.Events;

namespace Melnoren.Logging.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class LogMaskedAttribute : MelnorenPropertyDestructuringAttribute
{
    private const char MASK_CHARACTER = '*';
    public int ShowFirst { get; set; } = 0;
    public int ShowLast { get; set; } = 0;

    /// <summary>
    /// Null or empty input stays as it is. On "123456": both zero gives "******", ShowFirst 2 gives
    /// "12****", ShowLast 2 gives "****56", and ShowFirst 1 with ShowLast 2 gives "1***56". When
    /// both are set and together cover the whole length, or when either is negative, the text is
    /// left unmasked.
    /// </summary>
    private object? FormatMaskedValue(string? val)
    {
        if (string.IsNullOrEmpty(val))
            return val;

        return ShowFirst switch
        {
            0 when ShowLast == 0 => new string(MASK_CHARACTER, val.Length),
            0 when ShowLast > 0 => FormatShowLastCase(val),
            > 0 when ShowLast == 0 => FormatShowFirstCase(val),
            > 0 when ShowLast > 0 => ShowFirst + ShowLast < val.Length ? FormatShowBoth(val) : val,
            _ => val
        };
    }

    /// <summary>
    /// A ShowFirst equal to or above the length leaves the whole value visible; for example,
    /// ShowFirst 8 on "abc" gives "abc".
    /// </summary>
    private string FormatShowFirstCase(string val) =>
        ShowFirst > val.Length ? $"{val[..Math.Min(ShowFirst, val.Length)]}"
        : $"{val[..Math.Min(ShowFirst, val.Length)]}{new string(MASK_CHARACTER, val.Length - ShowFirst)}";

    private string FormatShowLastCase(string val) =>
        ShowLast > val.Length ? val
        : $"{new string(MASK_CHARACTER, val.Length - ShowLast)}{val[^ShowLast..]}";

    private string FormatShowBoth(string val) => $"{val[..ShowFirst]}{new string(MASK_CHARACTER, val.Length - ShowFirst - ShowLast)}{val[^ShowLast..]}";

    public override bool TryCreateLogEventProperty(string name,
        object? value,
        ILogEventPropertyValueFactory propertyValueFactory,
        out LogEventProperty property)
    {
        property = new LogEventProperty(name, CreateValue(value));

        return true;
    }

    /// <summary>
    /// Only string sequences, strings and DateTime values are kept; every other value, null
    /// included, is logged as a null scalar.
    /// </summary>
    private LogEventPropertyValue CreateValue(object? value) =>
        value switch {
            IEnumerable<string> stringList =>
                new SequenceValue(stringList.Select(s => new ScalarValue(FormatMaskedValue(s)))),
            string str =>
                new ScalarValue(FormatMaskedValue(str)),
            DateTime dt =>
                new ScalarValue(dt),
            _ =>
                new ScalarValue(null) 
        };
}
