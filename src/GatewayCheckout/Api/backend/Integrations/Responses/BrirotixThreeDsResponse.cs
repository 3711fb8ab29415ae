namespace GatewayCheckout.Api.backend.Integrations.Responses;

/// <summary>
/// The gateway's 3-D Secure data. A challenge carries the ACS URL, the Pareq, and the two ids
/// that a caller later sends to 3ds/validate.
/// </summary>
public class BrirotixThreeDsResponse
{
    public string? Status { get; set; }
    public string? ThreeDsStatus { get; set; }
    public string? AcsUrl { get; set; }
    public string? Pareq { get; set; }
    public string? PaymentToken { get; set; }
    public string? AuthenticationTransactionId { get; set; }
}
