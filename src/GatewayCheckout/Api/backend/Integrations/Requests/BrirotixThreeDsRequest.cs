/*
 * The two ids posted to the gateway to validate a finished 3DS challenge.
 */
namespace GatewayCheckout.Api.backend.Integrations.Requests;

public class BrirotixThreeDsRequest
{
    public string? AuthenticationTransactionId { get; set; }
    public string? PaymentToken { get; set; }
}
