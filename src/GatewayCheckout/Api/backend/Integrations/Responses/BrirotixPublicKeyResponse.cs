/*
 * Gateway reply whose Key the public-key endpoint passes straight back to the caller.
 */
namespace GatewayCheckout.Api.backend.Integrations.Responses;

public class BrirotixPublicKeyResponse
{
    public string? Key { get; set; }
}
