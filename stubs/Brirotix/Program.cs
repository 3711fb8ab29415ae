// Stand-in for the Brirotix payment gateway, an outside billing service that can't be had here.
// It is not the real gateway: it answers the routes that the checkout calls, in the JSON that the
// checkout reads, and decides from the input it receives and from its own settings (login, token
// lifetime, decline limit, 3DS challenge threshold, ACS URL). Everything is held in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var settings = app.Configuration;

var tokens = new ConcurrentDictionary<string, DateTime>();
var heldPayments = new ConcurrentDictionary<string, string>();
using var rsa = RSA.Create(2048);
var publicKey = rsa.ExportSubjectPublicKeyInfoPem();

app.MapPost("api/auth/token", (LoginRequest login) =>
{
    if (login.UserName != settings["Login:UserName"] || login.Password != settings["Login:Password"])
        return Results.Ok(new { authenticated = false, message = "Usuário ou senha inválidos." });

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    var expiration = DateTime.UtcNow.AddMinutes(settings.GetValue<double>("TokenLifetimeMinutes"));
    tokens[token] = expiration;
    return Results.Ok(new { authenticated = true, accessToken = token, expiration });
});

// Every v1 route needs a bearer token that this stand-in issued and that has not expired.
var v1 = app.MapGroup("v1").AddEndpointFilter(async (context, next) =>
{
    var header = context.HttpContext.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ") ? header["Bearer ".Length..] : "";
    return tokens.TryGetValue(token, out var expiration) && expiration > DateTime.UtcNow
        ? await next(context)
        : Results.Unauthorized();
});

v1.MapGet("cards/public-key", () => Results.Ok(new { key = publicKey }));

v1.MapPost("payments", (PaymentRequest payment) =>
    CheckFields(payment) ?? Results.Ok(Authorize(payment.Amount)));

v1.MapPost("payments/3ds", (PaymentRequest payment) =>
{
    if (CheckFields(payment) is { } invalid)
        return invalid;

    if (payment.Amount < settings.GetValue<decimal>("ChallengeFrom"))
        return Results.Ok(new
        {
            paymentAuthorization = Authorize(payment.Amount),
            threeDs = new { status = "AUY", threeDsStatus = "Y" }
        });

    var authenticationTransactionId = Guid.NewGuid().ToString();
    var paymentToken = Guid.NewGuid().ToString("N");
    heldPayments[authenticationTransactionId] = paymentToken;
    return Results.Ok(new
    {
        threeDs = new
        {
            status = "AUC",
            threeDsStatus = "C",
            acsUrl = settings["AcsUrl"],
            pareq = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)),
            paymentToken,
            authenticationTransactionId
        }
    });
});

v1.MapPost("payments/3ds/validate-v2", (ValidateRequest request) =>
{
    var released = request.AuthenticationTransactionId is { } id
        && heldPayments.TryGetValue(id, out var paymentToken)
        && paymentToken == request.PaymentToken
        && heldPayments.TryRemove(id, out _);

    return Results.Ok(new
    {
        paymentAuthorization = released
            ? Approved()
            : new { returnCode = "14", description = "Autenticação 3DS não encontrada." }
    });
});

app.Run();

object Authorize(decimal amount) => amount > settings.GetValue<decimal>("DeclineAbove")
    ? new { returnCode = "51", paymentId = NewPaymentId(), description = "Pagamento recusado: limite insuficiente." }
    : Approved();

object Approved() => new { returnCode = "0", paymentId = NewPaymentId(), description = "Pagamento autorizado." };

string NewPaymentId() => Guid.NewGuid().ToString();

// A 400 with one { tag, description } per bad field, or null when every field passes.
IResult? CheckFields(PaymentRequest payment)
{
    var errors = new List<object>();
    var card = payment.Card;
    var now = DateTime.UtcNow;

    if (payment.Amount <= 0)
        errors.Add(new { tag = "amount", description = "O valor deve ser maior que zero." });
    if (!PassesLuhn(card?.Number))
        errors.Add(new { tag = "card.number", description = "Número do cartão inválido." });
    if (card?.ExpirationMonth is not (>= 1 and <= 12) || card.ExpirationYear is not { } year
        || year * 12 + card.ExpirationMonth < now.Year * 12 + now.Month)
        errors.Add(new { tag = "card.expiration", description = "Cartão vencido ou validade inválida." });
    if (card?.SecurityCode is not { Length: 3 or 4 } code || !code.All(char.IsAsciiDigit))
        errors.Add(new { tag = "card.securityCode", description = "Código de segurança inválido." });

    return errors.Count > 0 ? Results.BadRequest(errors) : null;
}

// The card number's check digit: every second digit from the right is doubled.
static bool PassesLuhn(string? number)
{
    if (string.IsNullOrEmpty(number) || number.Length < 12 || !number.All(char.IsAsciiDigit))
        return false;

    var sum = 0;
    for (var i = 0; i < number.Length; i++)
    {
        var digit = number[^(i + 1)] - '0';
        sum += i % 2 == 1 ? (digit * 2 > 9 ? digit * 2 - 9 : digit * 2) : digit;
    }
    return sum % 10 == 0;
}

record LoginRequest(string? UserName, string? Password);
record Card(string? Number, int? ExpirationMonth, int? ExpirationYear, string? SecurityCode);
record PaymentRequest(decimal Amount, Card? Card);
record ValidateRequest(string? AuthenticationTransactionId, string? PaymentToken);
