/*
 * The app's payment reply: Status holds the gateway return code or a word such as validation_error
 * or unknown, and RequiresChallenge with ThreeDs tells the browser to open a challenge.
 */
using GatewayCheckout.Api.backend.Integrations.Responses;

namespace GatewayCheckout.Api.backend.Models.Responses;

public class PaymentResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public string? TransactionId { get; set; }
    public string? Status { get; set; }
    public IDictionary<string, string[]>? Errors { get; set; }
    public bool RequiresChallenge { get; set; }
    public string? Code3Ds { get; set; }
    public BrirotixThreeDsResponse? ThreeDs { get; set; }
}
