/*
 * Credentials posted to the gateway's token endpoint; both default to empty strings.
 */
namespace GatewayCheckout.Api.backend.Integrations.Requests;

public class BearerTokenRequest
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
