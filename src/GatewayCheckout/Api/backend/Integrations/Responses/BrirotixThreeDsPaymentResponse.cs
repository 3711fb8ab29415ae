/*
 * Debit reply; the authorization part is absent when the 3DS step asks for a challenge.
 */
namespace GatewayCheckout.Api.backend.Integrations.Responses;

public class BrirotixThreeDsPaymentResponse
{
    public BrirotixPaymentResponse? PaymentAuthorization { get; set; }
    public BrirotixThreeDsResponse? ThreeDs { get; set; }
}
