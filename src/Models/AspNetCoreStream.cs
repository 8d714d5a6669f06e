/*
 * Describes binary content only by its byte length, paired with fixed placeholder text instead of
 * the data itself.
 */
using System.IO;

namespace Melnoren.Logging.Models;

internal class AspNetCoreStream
{
    public string Content { get; } = "<binary>";

    public AspNetCoreStream(byte[] buffer)
    {
        this.Length = buffer.Length;
    }

    public AspNetCoreStream(Stream stream)
    {
        this.Length = stream.Length;
    }

    public long Length { get; }
}
