/*
 * Token endpoint reply; when Authenticated is false, its Message becomes the app's error message.
 */
namespace GatewayCheckout.Api.backend.Integrations.Responses;

public class BearerTokenResponse
{
    public bool Authenticated { get; set; }
    public string? AccessToken { get; set; }
    public DateTime Expiration { get; set; }
    public string? Message { get; set; }
}
