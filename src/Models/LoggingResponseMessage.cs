/*
 * Pairs an optional HTTP status with a response value for logging, and copies out the code when
 * the value is a MessageResponse.
 */
using Melnoren.Logging.Attributes;
using Melnoren.Models;

namespace Melnoren.Logging.Models;

[LogAsScalar(false)]
internal class LoggingResponseMessage
{
    public LoggingResponseMessage(int? status, object value)
    {
        this.StatusCode = status;
        this.Response = value;

        if (value is MessageResponse messageResponse)
        {
            this.ResponseCode = messageResponse.Code;
        }
    }

    public int? StatusCode { get; }
    public object Response { get; }
    /// <summary>
    /// Stays null unless the constructor received a MessageResponse.
    /// </summary>
    public string ResponseCode { get; }
}
