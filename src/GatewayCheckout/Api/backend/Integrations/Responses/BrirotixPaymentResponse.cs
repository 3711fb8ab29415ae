namespace GatewayCheckout.Api.backend.Integrations.Responses;

/// <summary>
/// The gateway's authorization: ReturnCode "0" approves, any other code declines.
/// </summary>
public class BrirotixPaymentResponse
{
    public string? ReturnCode { get; set; }
    public string? PaymentId { get; set; }
    public string? Description { get; set; }
}
