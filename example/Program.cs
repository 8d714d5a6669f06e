/*
 * Starts a web app whose controllers are logged through Melnoren.Logging, and shows how an app
 * plugs into it. The app supplies a transform that rewrites MessageResponse and ProblemDetails
 * results, plus its own console template. Account shows the property attributes that shape how a
 * bound request body appears in the logged payload. AccountsController gives one logged success,
 * one logged error and one endpoint kept out of the log.
 */
using Melnoren.Logging;
using Melnoren.Logging.Attributes;
using Melnoren.Logging.Services.Abstractions;
using Melnoren.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddMelnorenLogging();
builder.Services.AddSingleton<IAspNetCoreTransformService, ExampleTransformService>();
// Optional: AddMelnorenLogging looks this up with GetService when the logger is built, and without
// it the console falls back to Serilog's default format.
builder.Services.AddSingleton<ISerilogTemplateService, ExampleTemplateService>();

var app = builder.Build();
app.MapControllers();
app.Run();

/// <summary>
/// The app's own shape of a MessageResponse: the code gets the app's prefix.
/// </summary>
public class ExampleTransformService : IAspNetCoreTransformService
{
    public Task<MessageResponse?> TransformAsync(FilterContext context, MessageResponse response) =>
        Task.FromResult<MessageResponse?>(new MessageResponse { Code = $"EX-{response.Code}", Message = response.Message });
}

public class ExampleTemplateService : ISerilogTemplateService
{
    /// <summary>
    /// Every hole besides Timestamp, Level, Message, NewLine and Exception names a property the
    /// library adds, and the tests find each of them on a request's response event.
    /// </summary>
    public string GetTemplate() =>
        "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj} app={ApplicationName} trace={TraceId}{NewLine}" +
        "  request: {RequestMethod} {RequestPath}{RequestQueryString} route={RequestOriginalPath} payload={RequestPayload}{NewLine}" +
        "  response: code={ResponseAppCode} payload={ResponsePayload}{NewLine}{Exception}";
}

public class Account
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// For "123456789" only the last four characters stay visible: "*****6789".
    /// </summary>
    [LogMasked(ShowLast = 4)] public string CardNumber { get; set; } = string.Empty;
    [LogMd5] public string Email { get; set; } = string.Empty;
    [LogSha256] public string Phone { get; set; } = string.Empty;
    [LogCipher] public string TaxId { get; set; } = string.Empty;
    [NotLogged] public string Password { get; set; } = string.Empty;
}

[ApiController]
[Route("api/accounts")]
public class AccountsController : ControllerBase
{
    [HttpPost]
    public IActionResult Create(Account account) =>
        Ok(new MessageResponse { Code = "CREATED", Message = $"Account {account.Name} created" });

    /// <summary>
    /// With the transform above, the client gets Code "EX-404" and this title as Message, as the
    /// tests show for their own "T-" prefix.
    /// </summary>
    [HttpGet("{id:int}")]
    public IActionResult Get(int id) => Problem(title: $"Account {id} not found", statusCode: 404);

    /// <summary>
    /// This action writes no response event.
    /// </summary>
    [NotLogged]
    [HttpGet("health")]
    public IActionResult Health() => Ok("healthy");
}
