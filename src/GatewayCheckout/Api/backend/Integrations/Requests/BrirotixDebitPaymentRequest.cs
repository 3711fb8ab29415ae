namespace GatewayCheckout.Api.backend.Integrations.Requests;

/// <summary>
/// A debit payment with 3-D Secure: the credit fields plus the device and the challenge return.
/// </summary>
public class BrirotixDebitPaymentRequest : BrirotixPaymentRequest
{
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
    public string? Code3Ds { get; set; }
    public string? UrlSite3DS { get; set; }
    public string? ReferenceId { get; set; }
}
