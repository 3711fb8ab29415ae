/*
 * Covers the 3DS follow-up endpoints: validating a finished challenge through the gateway, and the
 * return page the challenge posts back to. Validation needs both ids to be non-blank before any
 * call is made, and it counts as approved only with return code 0 and a payment id, read from
 * either a nested or a flat reply. The return page passes the challenge result to the parent
 * window.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using static GatewayCheckout.Api.Tests.CheckoutApp;

namespace GatewayCheckout.Api.Tests;

public class ThreeDsTests
{
    /// <summary>
    /// Both ids are filled, so the request passes validation and reaches the gateway.
    /// </summary>
    private static readonly object Ids = new { authenticationTransactionId = "auth-1", paymentToken = "token-3ds" };

    [Fact]
    public async Task Validation_ApprovesTheAuthenticatedPayment()
    {
        using var app = new CheckoutApp();
        app.Gateway.Answer("v1/payments/3ds/validate-v2", HttpStatusCode.OK,
            new { paymentAuthorization = new { returnCode = "0", paymentId = "pay-6" } });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment/3ds/validate", Ids);

        var body = await ReadJson(response);
        Assert.True((bool)body["success"]!);
        Assert.Equal("pay-6", (string?)body["transactionId"]);
        var sent = app.Gateway.Calls.Single(c => c.Path == "v1/payments/3ds/validate-v2").Body!;
        // The ids go to the gateway unchanged and under the same names.
        Assert.Equal("auth-1", (string?)sent["authenticationTransactionId"]);
        Assert.Equal("token-3ds", (string?)sent["paymentToken"]);
    }

    [Fact]
    public async Task Validation_WithABlankId_Answers400WithoutCallingTheGateway()
    {
        using var app = new CheckoutApp();

        // A whitespace-only token counts as blank, so the request stops at 400 without a gateway
        // call.
        var response = await app.CreateClient().PostAsJsonAsync("api/payment/3ds/validate",
            new { authenticationTransactionId = "auth-1", paymentToken = " " });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("validation_error", (string?)(await ReadJson(response))["status"]);
        Assert.Empty(app.Gateway.Calls);
    }

    /// <summary>
    /// Row one shows a reply without the paymentAuthorization wrapper is read as the authorization
    /// itself; row two shows code 0 without a payment id is not approved and answers 500.
    /// </summary>
    [Theory]
    [InlineData("""{ "returnCode": "0", "paymentId": "pay-7" }""", HttpStatusCode.OK, true)]
    [InlineData("""{ "paymentAuthorization": { "returnCode": "0" } }""", HttpStatusCode.InternalServerError, false)]
    public async Task Validation_ReadsAFlatReply_AndNeedsAPaymentId(string reply, HttpStatusCode expected, bool success)
    {
        using var app = new CheckoutApp();
        app.Gateway.Answer("v1/payments/3ds/validate-v2", HttpStatusCode.OK, JsonNode.Parse(reply)!);

        var response = await app.CreateClient().PostAsJsonAsync("api/payment/3ds/validate", Ids);

        Assert.Equal(expected, response.StatusCode);
        Assert.Equal(success, (bool)(await ReadJson(response))["success"]!);
    }

    [Fact]
    public async Task Return_PostsTheChallengeResultToTheParentWindow()
    {
        using var app = new CheckoutApp();

        // The challenge result can arrive as query values on a GET.
        var response = await app.CreateClient().GetAsync("api/payment/3ds/return?cres=cres-1&validateToken=val-1");

        Assert.Equal("text/html", response.Content.Headers.ContentType!.MediaType);
        // The page calls postMessage with one JSON object holding cres and validateToken.
        Assert.Contains("""postMessage({"cres":"cres-1","validateToken":"val-1"}""", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Return_FormValuesReplaceQueryValues()
    {
        using var app = new CheckoutApp();

        // When a name appears in both form and query, the form's cres wins, while validateToken
        // still comes from the query.
        var response = await app.CreateClient().PostAsync("api/payment/3ds/return?cres=query&validateToken=val-1",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["cres"] = "form" }));

        Assert.Contains("""{"cres":"form","validateToken":"val-1"}""", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Return_WithoutChallengeData_Answers400()
    {
        using var app = new CheckoutApp();

        // An empty form with no query values answers 400.
        var response = await app.CreateClient().PostAsync("api/payment/3ds/return", new FormUrlEncodedContent([]));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
