/*
 * Hosts the real app in memory for tests and sends every HttpClient call it makes to one
 * FakeGateway, which records the call and replies according to its path. Each test creates its own
 * app, registers answers on Gateway before the first request, and then inspects the JSON reply and
 * Calls.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace GatewayCheckout.Api.Tests;

/// <summary>
/// The app as Program.cs joins it, with only the outside gateway replaced by FakeGateway.
/// </summary>
public sealed class CheckoutApp : WebApplicationFactory<Program>
{
    public FakeGateway Gateway { get; } = new();

    /// <summary>
    /// ConfigureHttpClientDefaults covers every client, so both typed gateway clients reach this
    /// one handler and keep their configured base address.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureTestServices(services => services.ConfigureHttpClientDefaults(
            client => client.ConfigurePrimaryHttpMessageHandler(() => Gateway)));

    /// <summary>
    /// An anonymous checkout that passes validation; paymentType picks the flow, and threeDs is
    /// serialized as null when omitted.
    /// </summary>
    public static object Checkout(int paymentType, object? threeDs = null) => new
    {
        paymentType,
        amount = 150.00m,
        customer = new { name = "Maria Silva", email = "maria@example.com", document = "12345678909" },
        card = new
        {
            number = "4111111111111111", holderName = "MARIA SILVA",
            expirationMonth = 12, expirationYear = 2030, securityCode = "123"
        },
        threeDs
    };

    public static async Task<JsonNode> ReadJson(HttpResponseMessage response) =>
        JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
}

/// <summary>
/// Stands in for the gateway behind the app's HttpClients: records each call and answers with
/// what the test set for its path. Login succeeds unless a test says otherwise.
/// </summary>
public sealed class FakeGateway : HttpMessageHandler
{
    /// <summary>
    /// Keyed by path without the leading slash or query; a later Answer for the same path replaces
    /// the earlier one.
    /// </summary>
    private readonly Dictionary<string, Func<HttpResponseMessage>> _answers = [];

    public List<(string Path, string? Authorization, JsonNode? Body)> Calls { get; } = [];

    public FakeGateway() => Answer("api/auth/token", HttpStatusCode.OK,
        new { authenticated = true, accessToken = "token-1", expiration = DateTime.UtcNow.AddHours(1) });

    public void Answer(string path, HttpStatusCode status, object body) =>
        _answers[path] = () => new HttpResponseMessage(status) { Content = JsonContent.Create(body) };

    public IEnumerable<string> Paths => Calls.Select(c => c.Path);

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A path with no registered answer throws KeyNotFoundException at the lookup below.
        var path = request.RequestUri!.AbsolutePath.TrimStart('/');
        var body = request.Content is null
            ? null
            : JsonNode.Parse(await request.Content.ReadAsStringAsync(cancellationToken));
        Calls.Add((path, request.Headers.Authorization?.ToString(), body));
        // The factory runs on every call, so each reply is a fresh message.
        return _answers[path]();
    }
}
