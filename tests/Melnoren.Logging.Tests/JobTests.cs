/*
 * Integration tests that drive ThingsController through a TestApp and read back what the console
 * sink wrote, as parsed by TestApp.Events. They check the request properties and attribute-shaped
 * payload on the response event, the application name and trace ids, and the rewriting of results
 * by the transform service. They also check which actions produce a response event, the choice of
 * console template, and the destructuring of HttpResponseMessage and Stream.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Melnoren.Extensions.Cipher;
using Melnoren.Models;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Melnoren.Logging.Tests;

/// <summary>
/// The jobs, each through AddMelnorenLogging in a TestServer app. They capture the console, so
/// they stay in this one class, which xunit runs one test at a time.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Sends one POST that exercises most rules at once: a query string, a route value for {group},
    /// a body whose fields each meet a different attribute on Thing, an Authorization header that
    /// must not be logged and a two-valued header that must be joined. EnsureSuccessStatusCode
    /// makes any non-2xx answer fail the calling test.
    /// </summary>
    private static async Task PostThingAsync(TestApp app)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/g1/things?page=2")
        {
            Content = JsonContent.Create(new
            {
                name = "lamp", card = "12345678", email = "a@b.c", phone = "555", secret = "s3cret",
                password = "hunter2", tag = new { prefix = "AB", number = 12 }
            })
        };
        request.Headers.Add("Authorization", "Bearer token");
        request.Headers.Add("X-Tag", new[] { "a", "b" });
        (await app.Client.SendAsync(request)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Events_of_a_request_carry_the_request_with_its_payload_following_the_attributes()
    {
        await using var app = await TestApp.StartAsync();
        await PostThingAsync(app);

        // The POST is expected to yield exactly one response event.
        var properties = app.ResponseEvents().Single().Properties;
        Assert.Equal("/api/g1/things", properties.GetProperty("RequestPath").GetString());
        Assert.Equal("?page=2", properties.GetProperty("RequestQueryString").GetString());
        Assert.Equal("POST", properties.GetProperty("RequestMethod").GetString());
        // The route template, unlike RequestPath above, which holds the concrete path.
        Assert.Equal("api/{group}/things", properties.GetProperty("RequestOriginalPath").GetString());
        var headers = properties.GetProperty("RequestHeaders");
        // The two values sent separately come back joined with a comma.
        Assert.Equal("a,b", headers.GetProperty("X-Tag").GetString());
        Assert.False(headers.TryGetProperty("Authorization", out _));

        var payload = properties.GetProperty("RequestPayload");
        // The payload holds the action's bound arguments by name, in order, and leaves out the
        // IConfiguration argument taken from services.
        Assert.Equal(new[] { "group", "thing" }, payload.EnumerateObject().Select(p => p.Name));
        var thing = payload.GetProperty("thing");
        Assert.Equal("lamp", thing.GetProperty("Name").GetString());
        // Eight characters with ShowLast = 2 give six stars, then "78".
        Assert.Equal("******78", thing.GetProperty("Card").GetString());
        Assert.Equal("a@b.c".Md5Hashing(), thing.GetProperty("Email").GetString());
        Assert.Equal("555".Sha256Hashing(), thing.GetProperty("Phone").GetString());
        Assert.Equal("s3cret".RijndaelEncrypt(), thing.GetProperty("Secret").GetString());
        Assert.False(thing.TryGetProperty("Password", out _));
        // Tag carries LogAsScalar, so it logs as its ToString text rather than as an object.
        Assert.Equal("AB-12", thing.GetProperty("Tag").GetString());
    }

    [Fact]
    public async Task Events_carry_the_application_name_from_the_service_name_setting()
    {
        await using var app = await TestApp.StartAsync();
        await PostThingAsync(app);

        // Every captured event, not only those of the request, must carry the name set from the
        // "service_name" setting.
        Assert.All(app.Events(), e =>
            Assert.Equal("melnoren-tests", e.Properties.GetProperty("ApplicationName").GetString()));
    }

    [Fact]
    public async Task Events_of_a_request_carry_its_trace()
    {
        await using var app = await TestApp.StartAsync();
        await PostThingAsync(app);

        var properties = app.ResponseEvents().Single().Properties;
        // W3C lengths in hex: a 32-character trace id and 16-character span ids.
        Assert.Equal(32, properties.GetProperty("TraceId").GetString()!.Length);
        Assert.Equal(16, properties.GetProperty("SpanId").GetString()!.Length);
        Assert.Equal(16, properties.GetProperty("ParentSpanId").GetString()!.Length);
    }

    [Fact]
    public async Task MessageResponse_and_ProblemDetails_results_are_rewritten_through_the_transform_service()
    {
        await using var app = await TestApp.StartAsync();
        await PostThingAsync(app);

        // "missing" returns Problem with a title and status 404. "unknown" returns ProblemDetails
        // with only a Detail and no status, yet the client is expected to see 400. Code is built
        // from the status; Message comes from the title in the first case and the detail in the
        // second.
        var cases = new[] { ("missing", HttpStatusCode.NotFound, "T-404", "not found"),
                            ("unknown", HttpStatusCode.BadRequest, "T-400", "no status") };
        foreach (var (path, status, code, message) in cases)
        {
            var response = await app.Client.GetAsync($"/api/g1/things/{path}");
            var body = await response.Content.ReadFromJsonAsync<MessageResponse>();
            Assert.Equal(status, response.StatusCode);
            Assert.Equal(code, body!.Code);
            Assert.Equal(message, body.Message);
        }
    }

    [Fact]
    public async Task One_response_event_is_written_per_result_unless_the_endpoint_is_not_logged()
    {
        await using var app = await TestApp.StartAsync();
        await PostThingAsync(app);
        await app.Client.GetAsync("/api/g1/things/missing");
        await app.Client.GetAsync("/api/g1/things/quiet");
        await app.Client.GetAsync("/api/g1/things/hidden");

        var events = app.ResponseEvents();
        Assert.Equal(2, events.Count);
        var (level, message, properties) = events[0];
        // A 201 is logged at INF and the 404 at ERR.
        Assert.Equal("INF", level);
        Assert.StartsWith("[HTTP] response with status 201 in duration ", message);
        // Both the app code and the logged payload hold the transformed code, so the logged
        // response is the one after the transform.
        Assert.Equal("T-CREATED", properties.GetProperty("ResponseAppCode").GetString());
        Assert.Equal("T-CREATED", properties.GetProperty("ResponsePayload").GetProperty("Code").GetString());
        Assert.Equal("ERR", events[1].Level);
        Assert.Equal("T-404", events[1].Properties.GetProperty("ResponseAppCode").GetString());
    }

    [Fact]
    public async Task The_console_uses_the_template_of_the_app_else_its_own_default()
    {
        // The first app is disposed, and Console.Out restored, before the second starts, so each
        // app captures into its own writer.
        await using (var app = await TestApp.StartAsync())
        {
            app.Services.GetRequiredService<ILogger>().Information("hello");
            Assert.Equal(("INF", "hello"), app.Events().Select(e => (e.Level, e.Message)).Single());
        }

        await using (var app = await TestApp.StartAsync(withTemplate: false))
        {
            app.Services.GetRequiredService<ILogger>().Information("hello");
            // Without a template service the default Serilog console format applies, which opens
            // with the time and level in brackets.
            Assert.Matches(@"^\[\d\d:\d\d:\d\d INF\] hello", app.Output);
        }
    }

    [Fact]
    public async Task HttpResponseMessage_and_Stream_are_logged_by_their_transforms()
    {
        await using var app = await TestApp.StartAsync();
        var message = new HttpResponseMessage(HttpStatusCode.Accepted);
        message.Headers.Add("X-Tag", new[] { "a", "b" });
        // Authorization is a request header, so Add on response headers would throw.
        // TryAddWithoutValidation puts it in anyway so the test can check that the transform drops
        // it.
        message.Headers.TryAddWithoutValidation("Authorization", "Bearer token");

        // destructureObjects: true routes both objects through the destructuring policies
        // registered in AddMelnorenLogging.
        app.Services.GetRequiredService<ILogger>()
            .ForContext("Response", message, destructureObjects: true)
            .ForContext("Stream", new MemoryStream(new byte[5]), destructureObjects: true)
            .Information("logged objects");

        var properties = app.Events().Single(e => e.Message == "logged objects").Properties;
        var logged = properties.GetProperty("Response");
        Assert.Equal(202, logged.GetProperty("StatusCode").GetInt32());
        Assert.Equal("a,b", logged.GetProperty("Headers").GetProperty("X-Tag").GetString());
        Assert.False(logged.GetProperty("Headers").TryGetProperty("Authorization", out _));
        // The stream content is not read; it shows as "<binary>" beside its length of 5.
        Assert.Equal("<binary>", properties.GetProperty("Stream").GetProperty("Content").GetString());
        Assert.Equal(5, properties.GetProperty("Stream").GetProperty("Length").GetInt64());
    }
}
