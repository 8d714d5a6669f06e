/*
 * Before each MVC action runs, captures the bound action arguments, the start time and the route
 * template into HttpContext.Items for later logging code to read, then continues the pipeline.
 * Parameters bound from services, custom or special sources are excluded, so only request-supplied
 * data is stored.
 */
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Melnoren.Logging.Filters;

/// <summary>
/// Filter responsible for making the request body available to the exception filter.
/// </summary>
internal sealed class SerilogExecutionFilter : IAsyncActionFilter
{
    /// <inheritdoc />
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var parameters = context.ActionDescriptor.Parameters
            .Where(CanHandleBinding)
            .Select(x => x.Name)
            .ToList();
        
        // Arguments that MVC did not bind are absent from ActionArguments, so they are missing
        // from the payload as well.
        var logData = context.ActionArguments
            .Where(pair => parameters.Contains(pair.Key))
            .ToDictionary(x => x.Key, x => x.Value);
        
        context.HttpContext.Items["RequestStartTime"] = DateTime.Now;
        context.HttpContext.Items["RequestPayload"] = logData;
        context.HttpContext.Items["RequestOriginalPath"] = 
            context.ActionDescriptor.AttributeRouteInfo?.Template ?? string.Empty;
        
        await next();
    }
    
    private static bool CanHandleBinding(ParameterDescriptor descriptor)
    {
        // Parameters with no declared binding source are included by default.
        if (descriptor.BindingInfo?.BindingSource is null) 
            return true;

        var bindingSource = descriptor.BindingInfo.BindingSource;
        
        return bindingSource != BindingSource.Services &&
               bindingSource != BindingSource.Custom &&
               bindingSource != BindingSource.Special;
    }
}
