/*
 * Test controller and models that cover each logging rule. They supply the {group} route value, a
 * Thing body with one property per attribute, and a Tag logged as text. The actions return a 201
 * MessageResponse, a Problem, and a ProblemDetails with no status, and include a NotLogged action
 * and one hidden from API exploration.
 */
using Melnoren.Logging.Attributes;
using Melnoren.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Melnoren.Logging.Tests;

/// <summary>
/// Logged through ToString, so Prefix "AB" and Number 12 give "AB-12".
/// </summary>
[LogAsScalar]
public class Tag
{
    public string Prefix { get; set; } = string.Empty;
    public int Number { get; set; }
    public override string ToString() => $"{Prefix}-{Number}";
}

public class Thing
{
    public string Name { get; set; } = string.Empty;
    [LogMasked(ShowLast = 2)] public string Card { get; set; } = string.Empty;
    [LogMd5] public string Email { get; set; } = string.Empty;
    [LogSha256] public string Phone { get; set; } = string.Empty;
    [LogCipher] public string Secret { get; set; } = string.Empty;
    [NotLogged] public string Password { get; set; } = string.Empty;
    public Tag Tag { get; set; } = new();
}

[ApiController]
[Route("api/{group}/things")]
public class ThingsController : ControllerBase
{
    [HttpPost]
    public IActionResult Create(string group, Thing thing, [FromServices] IConfiguration configuration) =>
        StatusCode(201, new MessageResponse { Code = "CREATED", Message = thing.Name });

    [HttpGet("missing")]
    public IActionResult Missing() => Problem(title: "not found", statusCode: 404);

    /// <summary>
    /// No status code is set here, yet the tests expect the client to see 400.
    /// </summary>
    [HttpGet("unknown")]
    public IActionResult Unknown() => new ObjectResult(new ProblemDetails { Detail = "no status" });

    [NotLogged]
    [HttpGet("quiet")]
    public IActionResult Quiet() => Ok(new MessageResponse { Code = "QUIET" });

    [ApiExplorerSettings(IgnoreApi = true)]
    [HttpGet("hidden")]
    public IActionResult Hidden() => Ok(new MessageResponse { Code = "HIDDEN" });
}
