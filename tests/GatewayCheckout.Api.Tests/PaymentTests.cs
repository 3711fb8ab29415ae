/*
 * Drives the payment endpoints end to end against FakeGateway and asserts both the app's JSON
 * reply and the exact gateway calls it made. The tests fix the flow: validation and debit mapping
 * run before login, login precedes the first gateway call and its token is cached, credit posts to
 * the payments path and debit to the 3DS path, and a result counts as success only with return
 * code 0 and, for debit, a confirming 3DS status.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using static GatewayCheckout.Api.Tests.CheckoutApp;

namespace GatewayCheckout.Api.Tests;

public class PaymentTests
{
    /// <summary>
    /// The body's device ip differs from what the test connection reports, so the debit tests can
    /// tell which ip the app forwards; the block has no user agent.
    /// </summary>
    private static readonly object Device = new { code3Ds = "pedido-1", deviceInfo = new { ipAddress = "body-ip" } };

    [Fact]
    public async Task PublicKey_LogsInAndReturnsTheGatewaysKey()
    {
        using var app = new CheckoutApp();
        // Only the key path needs an answer; the login reply comes from FakeGateway's default.
        app.Gateway.Answer("v1/cards/public-key", HttpStatusCode.OK, new { key = "PEM-KEY" });

        var response = await app.CreateClient().GetAsync("api/payment/public-key");

        Assert.Equal("PEM-KEY", (string?)(await ReadJson(response))["key"]);
        // Login comes first, and a single key request needs exactly one login.
        Assert.Equal(["api/auth/token", "v1/cards/public-key"], app.Gateway.Paths);
        // The login body carries the user name bound from the Login configuration section.
        Assert.Equal("checkout", (string?)app.Gateway.Calls[0].Body!["userName"]);
        Assert.Equal("Bearer token-1", app.Gateway.Calls[1].Authorization);
    }

    [Fact]
    public async Task CreditPayment_IsSentToTheGatewayAndApproved()
    {
        using var app = new CheckoutApp();
        // Return code 0 marks a credit as approved, and the payment id becomes transactionId.
        app.Gateway.Answer("v1/payments", HttpStatusCode.OK,
            new { returnCode = "0", paymentId = "pay-1", description = "Aprovado" });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(1));

        var body = await ReadJson(response);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.True((bool)body["success"]!);
        Assert.Equal("pay-1", (string?)body["transactionId"]);
        // Single also proves there was exactly one payments call; the body fields come straight
        // from PaymentMapper.Fill.
        var sent = app.Gateway.Calls.Single(c => c.Path == "v1/payments").Body!;
        Assert.Equal(150.00m, (decimal)sent["amount"]!);
        Assert.Equal("4111111111111111", (string?)sent["card"]!["number"]);
        Assert.Equal("maria@example.com", (string?)sent["customer"]!["email"]);
    }

    [Fact]
    public async Task DebitPayment_WithChallenge_ReturnsTheThreeDsData()
    {
        using var app = new CheckoutApp();
        // Status AUC with threeDsStatus C and an https ACS url is a challenge; the reply has no
        // paymentAuthorization.
        app.Gateway.Answer("v1/payments/3ds", HttpStatusCode.OK, new
        {
            threeDs = new
            {
                status = "AUC", threeDsStatus = "C", acsUrl = "https://acs.test/challenge", pareq = "pareq-1",
                paymentToken = "token-3ds", authenticationTransactionId = "auth-1"
            }
        });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(2, Device));

        var body = await ReadJson(response);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // A challenge answers 200 with requiresChallenge set and status authentication_required,
        // and code3Ds echoes the value the browser sent.
        Assert.True((bool)body["requiresChallenge"]!);
        Assert.Equal("authentication_required", (string?)body["status"]);
        Assert.Equal("pedido-1", (string?)body["code3Ds"]);
        Assert.Equal("auth-1", (string?)body["threeDs"]!["authenticationTransactionId"]);
        var sent = app.Gateway.Calls.Single(c => c.Path == "v1/payments/3ds").Body!;
        // The return URL sent to the gateway is absolute and points at this app's 3DS return
        // route.
        Assert.Equal("http://127.0.0.1:5000/api/payment/3ds/return", (string?)sent["urlSite3DS"]);
        Assert.Equal("pedido-1", (string?)sent["code3Ds"]);
    }

    [Fact]
    public async Task Login_TokenIsCachedWithoutItsBearerPrefix()
    {
        using var app = new CheckoutApp();
        // This login reply already includes a Bearer prefix; the app must strip it before caching,
        // or the header would read Bearer twice.
        app.Gateway.Answer("api/auth/token", HttpStatusCode.OK,
            new { authenticated = true, accessToken = "Bearer token-2", expiration = DateTime.UtcNow.AddHours(1) });
        app.Gateway.Answer("v1/cards/public-key", HttpStatusCode.OK, new { key = "PEM-KEY" });
        var client = app.CreateClient();

        await client.GetAsync("api/payment/public-key");
        await client.GetAsync("api/payment/public-key");

        // One login for two key requests shows the token is reused from the cache while it is
        // unexpired.
        Assert.Equal(["api/auth/token", "v1/cards/public-key", "v1/cards/public-key"], app.Gateway.Paths);
        Assert.All(app.Gateway.Calls.Skip(1), c => Assert.Equal("Bearer token-2", c.Authorization));
    }

    [Fact]
    public async Task Login_Refused_ComesBackAsTheError()
    {
        using var app = new CheckoutApp();
        // The status is OK but authenticated is false, which the app treats as a login failure.
        app.Gateway.Answer("api/auth/token", HttpStatusCode.OK, new { authenticated = false, message = "Usuário bloqueado." });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(1));

        // A refused login answers 500, passes the gateway's message through unchanged, and no
        // payment call follows.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("Usuário bloqueado.", (string?)(await ReadJson(response))["message"]);
        Assert.Equal(["api/auth/token"], app.Gateway.Paths);
    }

    [Fact]
    public async Task InvalidCheckout_Answers400ByField_WithoutCallingTheGateway()
    {
        using var app = new CheckoutApp();

        // Zero type and amount, a customer with only a malformed email, and no card make every
        // rule group fail at once.
        var response = await app.CreateClient().PostAsJsonAsync("api/payment",
            new { paymentType = 0, amount = 0, customer = new { email = "maria" } });

        var body = await ReadJson(response);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("validation_error", (string?)body["status"]);
        // One key per field: the missing card gives a single Card key because the nested card
        // rules are skipped. The keys are sorted before comparing, so the test does not depend on
        // the order of the reply.
        Assert.Equal(
            ["Amount", "Card", "Customer.Document", "Customer.Email", "Customer.Name", "PaymentType"],
            body["errors"]!.AsObject().Select(e => e.Key).Order());
        // No calls at all, not even login, so validation runs before authentication.
        Assert.Empty(app.Gateway.Calls);
    }

    [Fact]
    public async Task DebitWithoutDeviceInfo_GetsTheMapperError_WithoutCallingTheGateway()
    {
        using var app = new CheckoutApp();

        // A 3DS block with a code but no device info passes the validator, which has no 3DS rules,
        // and so reaches the mapper; the empty call list shows mapping happens before login.
        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(2, new { code3Ds = "pedido-1" }));

        var body = await ReadJson(response);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("validation_error", (string?)body["status"]);
        Assert.NotNull(body["errors"]!["ThreeDs.DeviceInfo"]);
        Assert.Empty(app.Gateway.Calls);
    }

    /// <summary>
    /// A decline with code 51 keeps the gateway's 200 and reports the code as its status; a 502
    /// passes through as unknown; a 200 without a return code becomes a 500 unknown.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, """{ "returnCode": "51", "paymentId": "pay-2" }""", HttpStatusCode.OK, "51")]
    [InlineData(HttpStatusCode.BadGateway, "[]", HttpStatusCode.BadGateway, "unknown")]
    [InlineData(HttpStatusCode.OK, """{ "paymentId": "pay-3" }""", HttpStatusCode.InternalServerError, "unknown")]
    public async Task GatewayAnswer_WithoutApproval_IsNotASuccess(
        HttpStatusCode gatewayStatus, string gatewayBody, HttpStatusCode expected, string status)
    {
        using var app = new CheckoutApp();
        // Parsing raw JSON lets a row send a bare array where an object is expected.
        app.Gateway.Answer("v1/payments", gatewayStatus, JsonNode.Parse(gatewayBody)!);

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(1));

        var body = await ReadJson(response);
        Assert.Equal(expected, response.StatusCode);
        Assert.False((bool)body["success"]!);
        Assert.Equal(status, (string?)body["status"]);
    }

    [Fact]
    public async Task GatewayErrors_AreGroupedByTag_UntaggedUnderGeneral()
    {
        using var app = new CheckoutApp();
        // A 400 carrying an array of errors is read as gateway errors rather than as a payment
        // reply.
        app.Gateway.Answer("v1/payments", HttpStatusCode.BadRequest, new object[]
        {
            new { tag = "card.number", description = "Inválido." },
            new { tag = "card.number", description = "Bandeira recusada." },
            new { tag = (string?)null, description = "Tente de novo." }
        });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(1));

        var body = await ReadJson(response);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("gateway_error", (string?)body["status"]);
        // Two descriptions with the same tag land in one array under that tag, and a null tag goes
        // under __general__.
        Assert.Equal(2, body["errors"]!["card.number"]!.AsArray().Count);
        Assert.Equal("Tente de novo.", (string?)body["errors"]!["__general__"]![0]);
    }

    [Fact]
    public async Task Debit_FillsDeviceIpAndUserAgentFromTheConnection()
    {
        using var app = new CheckoutApp();
        app.Gateway.Answer("v1/payments/3ds", HttpStatusCode.OK, new
        {
            paymentAuthorization = new { returnCode = "0", paymentId = "pay-4" },
            threeDs = new { status = "AUY", threeDsStatus = "Y" }
        });
        var client = app.CreateClient();
        // The user agent set on the test client reaches the app as the real request header.
        client.DefaultRequestHeaders.UserAgent.ParseAdd("CheckoutBrowser/1.0");

        await client.PostAsJsonAsync("api/payment", Checkout(2, Device));

        var sent = app.Gateway.Calls.Single(c => c.Path == "v1/payments/3ds").Body!;
        Assert.Equal("CheckoutBrowser/1.0", (string?)sent["userAgent"]);
        // The body's device ip is not forwarded; the device ip must equal the customer ip the app
        // also filled, since the checkout gave no customer ip.
        Assert.NotEqual("body-ip", (string?)sent["ipAddress"]);
        Assert.Equal((string?)sent["customer"]!["ipAddress"], (string?)sent["ipAddress"]);
    }

    [Fact]
    public async Task Debit_ChallengeWithoutHttpsAcsUrl_IsRefused()
    {
        using var app = new CheckoutApp();
        app.Gateway.Answer("v1/payments/3ds", HttpStatusCode.OK, new
        {
            threeDs = new { status = "AUC", threeDsStatus = "C", acsUrl = "http://acs.test/challenge", pareq = "pareq-1" }
        });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(2, Device));

        // A challenge whose ACS url is plain http is answered as an unknown failure with 500
        // instead of a challenge.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("unknown", (string?)(await ReadJson(response))["status"]);
    }

    /// <summary>
    /// AUY with Y is approved, while AUN with N fails with 500 even though the authorization's
    /// return code is 0.
    /// </summary>
    [Theory]
    [InlineData("AUY", "Y", HttpStatusCode.OK, true)]
    [InlineData("AUN", "N", HttpStatusCode.InternalServerError, false)]
    public async Task Debit_Frictionless_IsApprovedOnlyWhenThreeDsConfirms(
        string status, string threeDsStatus, HttpStatusCode expected, bool success)
    {
        using var app = new CheckoutApp();
        app.Gateway.Answer("v1/payments/3ds", HttpStatusCode.OK, new
        {
            paymentAuthorization = new { returnCode = "0", paymentId = "pay-5" },
            threeDs = new { status, threeDsStatus }
        });

        var response = await app.CreateClient().PostAsJsonAsync("api/payment", Checkout(2, Device));

        var body = await ReadJson(response);
        Assert.Equal(expected, response.StatusCode);
        Assert.Equal(success, (bool)body["success"]!);
        // Neither row is a challenge, and the payment id is returned even when the debit is
        // refused.
        Assert.False((bool)body["requiresChallenge"]!);
        Assert.Equal("pay-5", (string?)body["transactionId"]);
    }
}
