/*
 * Unit tests that call each destructuring attribute's TryCreateLogEventProperty directly, outside
 * any logger, and check the value it yields. They cover masking by position, hashing and ciphering
 * against the same extension methods, dropping with NotLogged, and capturing a mutable object's
 * text at logging time. The factory argument is null!, so these cases pass only while the
 * attributes build their values without it.
 */
using System.Text;
using Melnoren.Extensions.Cipher;
using Melnoren.Logging.Attributes;
using Melnoren.Logging.Attributes.Abstractions;
using Serilog.Events;

namespace Melnoren.Logging.Tests;

public class AttributeRuleTests
{
    private static LogEventPropertyValue Create(MelnorenPropertyDestructuringAttribute attribute, object? value)
    {
        // Every attribute but NotLogged is expected to accept the value.
        Assert.True(attribute.TryCreateLogEventProperty("Value", value, null!, out var property));
        return property.Value;
    }

    private static object? Scalar(MelnorenPropertyDestructuringAttribute attribute, object? value) =>
        Assert.IsType<ScalarValue>(Create(attribute, value)).Value;

    private static object?[] Sequence(MelnorenPropertyDestructuringAttribute attribute, object? value) =>
        Assert.IsType<SequenceValue>(Create(attribute, value)).Elements
            .Select(element => Assert.IsType<ScalarValue>(element).Value).ToArray();

    /// <summary>
    /// A string no longer than ShowFirst plus ShowLast stays whole, as in 5 + 4 = 9 for the
    /// nine-character case; the empty string stays empty.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "123456789", "*********")]
    [InlineData(2, 0, "123456789", "12*******")]
    [InlineData(0, 3, "123456789", "******789")]
    [InlineData(2, 3, "123456789", "12****789")]
    [InlineData(5, 4, "123456789", "123456789")]
    [InlineData(2, 3, "", "")]
    public void LogMasked_masks_a_string(int showFirst, int showLast, string value, string expected)
    {
        var attribute = new LogMaskedAttribute { ShowFirst = showFirst, ShowLast = showLast };

        Assert.Equal(expected, Scalar(attribute, value));
    }

    [Fact]
    public void LogMasked_masks_sequences_by_element_keeps_dates_and_drops_other_types()
    {
        var attribute = new LogMaskedAttribute { ShowLast = 1 };
        var date = new DateTime(2026, 1, 2, 3, 4, 5);

        // Each element is masked on its own: "abc" with ShowLast 1 gives "**c".
        Assert.Equal(new object?[] { "**c", "*e" }, Sequence(attribute, new[] { "abc", "de" }));
        Assert.Equal(date, Scalar(attribute, date));
        // A value that is neither a string nor a date yields a scalar holding null.
        Assert.Null(Scalar(attribute, 12345));
    }

    public static TheoryData<MelnorenPropertyDestructuringAttribute, Func<string, string>> Transforms => new()
    {
        { new LogMd5Attribute(), value => value.Md5Hashing() },
        { new LogSha256Attribute(), value => value.Sha256Hashing() },
        { new LogCipherAttribute(), value => value.RijndaelEncrypt() },
    };

    [Theory]
    [MemberData(nameof(Transforms))]
    public void Hash_and_cipher_attributes_transform_strings_sequences_and_json(
        MelnorenPropertyDestructuringAttribute attribute, Func<string, string> transform)
    {
        Assert.Equal(transform("secret"), Scalar(attribute, "secret"));
        // An empty string passes through as it is instead of being hashed or ciphered.
        Assert.Equal("", Scalar(attribute, ""));
        Assert.Equal(new object?[] { transform("a"), transform("b") }, Sequence(attribute, new List<string> { "a", "b" }));
        // A non-string object is serialized to JSON first, so the anonymous object becomes
        // {"Id":7} before the transform.
        Assert.Equal(transform("{\"Id\":7}"), Scalar(attribute, new { Id = 7 }));
    }

    [Fact]
    public void NotLogged_declines_with_no_property()
    {
        Assert.False(new NotLoggedAttribute().TryCreateLogEventProperty("Value", "x", null!, out var property));
        Assert.Null(property);
    }

    [Fact]
    public void LogAsScalar_when_mutable_keeps_the_text_of_logging_time()
    {
        var builder = new StringBuilder("before");
        var value = Scalar(new LogAsScalarAttribute(isMutable: true), builder);
        builder.Append(" and after");

        // The text is taken when the property is created, so the later Append does not reach it.
        Assert.Equal("before", value);
    }
}
