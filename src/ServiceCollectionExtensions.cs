/*
 * Registers everything the library needs in one call. It adds an HttpContext accessor and a scoped
 * request-context service for reading the request, two MVC filters on every controller action, and
 * Serilog with enrichers, attribute-driven destructuring and a console sink. The Serilog callback
 * runs against the built container, so services the app registers after this call, such as its
 * transform and template services, are still found.
 */
using Destructurama;
using Melnoren.Logging.Enrichers;
using Melnoren.Logging.Filters;
using Melnoren.Logging.Models;
using Melnoren.Logging.Services;
using Melnoren.Logging.Services.Abstractions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Melnoren.Logging;

/// <summary>
/// The start that wires the enrichers, the filters and the console sink into an app. The app
/// registers its own IAspNetCoreTransformService, and may register an ISerilogTemplateService.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMelnorenLogging(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddScoped<IRequestContextService, RequestContextService>();
        services.Configure<MvcOptions>(options =>
        {
            // These filter instances are shared by every request.
            options.Filters.Add(new SerilogExecutionFilter());
            options.Filters.Add(new SerilogResultFilter());
        });

        return services.AddSerilog((provider, configuration) =>
        {
            configuration
                .Enrich.FromLogContext()
                .Enrich.With(new ApplicationEnricher(provider.GetRequiredService<IConfiguration>()))
                .Enrich.With(new RequestEnricher(provider))
                .Enrich.With(new ScopeEnricher())
                .Destructure.UsingAttributes()
                .Destructure.ByTransforming<HttpResponseMessage>(message => new AspNetCoreResponse(message))
                .Destructure.ByTransformingWhere<Stream>(
                    type => typeof(Stream).IsAssignableFrom(type), stream => new AspNetCoreStream(stream));

            // GetService, not GetRequiredService: a missing template service just means Serilog's
            // default console format.
            var templateService = provider.GetService<ISerilogTemplateService>();
            if (templateService is null)
                configuration.WriteTo.Console();
            else
                configuration.WriteTo.Console(outputTemplate: templateService.GetTemplate());
        });
    }
}
