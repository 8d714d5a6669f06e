/*
 * Hosts the test controllers in-process with TestServer, wired the way an app would wire the
 * library, and turns the captured console output back into events. StartAsync swaps Console.Out
 * for a StringWriter before building the app, and DisposeAsync puts the old writer back after the
 * app is gone. One app must therefore be disposed before the next one starts. The tab-separated
 * test template is what lets Events split each line into level, message and a JSON object of the
 * remaining properties.
 */
using System.Text.Json;
using Melnoren.Logging.Services.Abstractions;
using Melnoren.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Melnoren.Logging.Tests;

/// <summary>
/// An app on a TestServer that uses the library as the README shows, with the console captured.
/// </summary>
internal sealed class TestApp : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly TextWriter _originalOut;
    private readonly StringWriter _console;

    private TestApp(WebApplication app, TextWriter originalOut, StringWriter console)
    {
        _app = app;
        _originalOut = originalOut;
        _console = console;
    }

    public HttpClient Client => _app.GetTestClient();
    public IServiceProvider Services => _app.Services;
    public string Output => _console.ToString();

    public static async Task<TestApp> StartAsync(bool withTemplate = true)
    {
        var originalOut = Console.Out;
        var console = new StringWriter();
        Console.SetOut(console);

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // ApplicationName on every event comes from this setting, as the tests check.
        builder.Configuration["service_name"] = "melnoren-tests";
        // Under a test runner the test assembly is not the entry assembly, so its controllers have
        // to be added as an application part.
        builder.Services.AddControllers().AddApplicationPart(typeof(TestApp).Assembly);
        builder.Services.AddMelnorenLogging();
        builder.Services.AddSingleton<IAspNetCoreTransformService, TestTransformService>();
        // With withTemplate false the console keeps Serilog's default format, which Events cannot
        // parse.
        if (withTemplate)
            builder.Services.AddSingleton<ISerilogTemplateService, TestTemplateService>();

        var app = builder.Build();
        app.MapControllers();
        await app.StartAsync();
        return new TestApp(app, originalOut, console);
    }

    /// <summary>
    /// The events written with the test template: level, message and the other properties as JSON.
    /// </summary>
    public List<(string Level, string Message, JsonElement Properties)> Events() =>
        Output.Split(Environment.NewLine)
            .Select(line => line.Split('\t'))
            .Where(parts => parts.Length == 3)
            .Select(parts => (parts[0], parts[1], JsonDocument.Parse(parts[2]).RootElement))
            .ToList();

    public List<(string Level, string Message, JsonElement Properties)> ResponseEvents() =>
        Events().Where(e => e.Message.StartsWith("[HTTP] response")).ToList();

    public async ValueTask DisposeAsync()
    {
        // The app is disposed before the console is restored, so output written during shutdown
        // still lands in the captured writer.
        await _app.DisposeAsync();
        Console.SetOut(_originalOut);
    }
}

internal class TestTransformService : IAspNetCoreTransformService
{
    public Task<MessageResponse?> TransformAsync(FilterContext context, MessageResponse response) =>
        Task.FromResult<MessageResponse?>(new MessageResponse { Code = $"T-{response.Code}", Message = response.Message });
}

internal class TestTemplateService : ISerilogTemplateService
{
    /// <summary>
    /// Tabs separate the level, the message and {Properties:j}, which is the JSON of every property
    /// not used elsewhere in the template.
    /// </summary>
    public string GetTemplate() => "{Level:u3}\t{Message:lj}\t{Properties:j}{NewLine}";
}
