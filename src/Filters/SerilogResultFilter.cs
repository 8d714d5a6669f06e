/*
 * Result filter that rewrites message-style responses and logs one event per response. Before the
 * result runs, an ObjectResult carrying a MessageResponse or ProblemDetails is replaced by the
 * transform service's output. After next() executes it, the final payload, status, content details
 * and time elapsed since the RequestStartTime item are pushed onto LogContext and written, unless
 * the endpoint opts out. As an always-run filter, it also sees results produced by
 * short-circuiting filters.
 */
using Melnoren.Extensions.Cipher;
using Melnoren.Logging.Services.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog.Context;
using Serilog;
using Serilog.Events;
using Microsoft.Extensions.DependencyInjection;
using Melnoren.Helpers;
using Melnoren.Logging.Attributes;
using System.Linq;
using Melnoren.Models;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

namespace Melnoren.Logging.Filters;

internal sealed class SerilogResultFilter : IAsyncAlwaysRunResultFilter
{
    public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
    {
        // 1) Capture start time
        var start = context.HttpContext.Items["RequestStartTime"]
                    .GetDateTime();

        // 2) Handle Response Asynchronously
        context.Result = await HandleResponseAsync(context, context.Result);

        // 3) Next
        var executed = await next();

        // 4) Capture and transform response
        var (appCode, payload) = GetResponse(executed.Result);

        var stop  = DateTime.Now;
        // Wall-clock difference; a start 0.25 s before stop gives 250.0.
        var ms    = GetElapsedMilliseconds(start, stop);
        var status = executed.HttpContext.Response.StatusCode;

        // 5) Skip logging when it is disabled for the endpoint
        if (CheckLogDisabled(executed))
            return;
        
        // …then push properties & write log
        var logger = context.HttpContext
            .RequestServices
            .GetRequiredService<ILogger>()
            .ForContext<SerilogResultFilter>();

        LogContext.PushProperty("LogType", "RESPONSE");
        // Passing destructureObjects: true records the payload as structure rather than its
        // ToString text.
        LogContext.PushProperty("ResponsePayload", payload, destructureObjects: true);
        LogContext.PushProperty("ResponseStatusCode", status);
        LogContext.PushProperty("ResponseDuration", ms);
        LogContext.PushProperty("ResponseContentType", executed.HttpContext.Response.ContentType);
        // A response without a Content-Length is logged as 0.
        LogContext.PushProperty("ResponseContentLength",
                                executed.HttpContext.Response.ContentLength.GetValueOrDefault());
        LogContext.PushProperty("ResponseAppCode", appCode);

        // pick the right log level based on the actual status code
        var level = status >= StatusCodes.Status400BadRequest
                    ? LogEventLevel.Error
                    : LogEventLevel.Information;

        // The arguments fill the three template holes in order; the 0.0000 format prints 250 as
        // 250.0000.
        logger.Write(level,
                            "[HTTP] {LogType} with status {ResponseStatusCode} in duration {ResponseDuration:0.0000} ms",
                            "response", status, ms);
    }

    /// <summary>
    /// Returns true when the endpoint carries NotLoggedAttribute, or when its first
    /// ApiExplorerSettingsAttribute has IgnoreApi set.
    /// </summary>
    private static bool CheckLogDisabled(ActionContext context)
    {
        // 1) Endpoints marked with [NotLogged]:
        if (context.ActionDescriptor.EndpointMetadata
                .Any(meta => meta is NotLoggedAttribute))
        {
            return true;
        }

        // 2) Endpoints hidden from the API explorer:
        var apiSettings = context.ActionDescriptor.EndpointMetadata
                    .OfType<ApiExplorerSettingsAttribute>()
                    .FirstOrDefault();
        return apiSettings != null && apiSettings.IgnoreApi;
    }

    private static double GetElapsedMilliseconds(DateTime start, DateTime end) =>
        (end - start).TotalMilliseconds;

    private static ObjectResult Create(int status, object? value) =>
        new (value) { StatusCode = status };

    /// <summary>
    /// A non-ObjectResult, or an ObjectResult holding any other value, comes back untouched. A
    /// ProblemDetails is turned into a MessageResponse whose Code is the status as text, so status
    /// 404 gives Code "404". Either branch yields a new ObjectResult, whose value is null if the
    /// transform returns null.
    /// </summary>
    private static async Task<IActionResult> HandleResponseAsync(FilterContext context, IActionResult? result)
    {
        // --- Only ObjectResult values are transformed ---
        if (result is not ObjectResult obj)
            return result!;

        var transformService = context.HttpContext.RequestServices
                                        .GetRequiredService<IAspNetCoreTransformService>();
                                        
        // If it’s already a standard MessageResponse, just transform it:
        switch (obj.Value)
        {
            case MessageResponse msg:
            {
                var status = obj.StatusCode ?? StatusCodes.Status400BadRequest;       // default to 400 if nothing
                var transformed = await transformService.TransformAsync(context, msg);
                return Create(status, transformed);
            }

            case ProblemDetails pd:
            {
                var status = obj.StatusCode ?? StatusCodes.Status400BadRequest;       // default to 400 if nothing
                // The message prefers Title, then Detail, then empty.
                var transformed = await transformService.TransformAsync(context, new MessageResponse
                {
                    Code = $"{status}",
                    Message = pd.Title ?? pd.Detail ?? string.Empty
                });
                return Create(status, transformed);
            }

            default:
                return result!;
        }
    }

    /// <summary>
    /// Runs on the result that was executed, which is the one set above, so a transformed
    /// MessageResponse supplies its Code as appCode; non-object results log "&lt;binary&gt;", and
    /// other values log with an empty code.
    /// </summary>
    private static (string appCode, object? response) GetResponse(IActionResult result)
    {
        if (result is not ObjectResult obj)
            return (string.Empty, "<binary>");
        
        if (obj.Value is MessageResponse mr)
        {
            return (mr.Code, mr);
        }

        return (string.Empty, obj.Value);
    }
}
