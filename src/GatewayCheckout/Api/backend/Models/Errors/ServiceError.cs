namespace GatewayCheckout.Api.backend.Models.Errors;

/// <summary>
/// A failed service call, which the controller answers with StatusCode and a PaymentResponse.
/// </summary>
public class ServiceError
{
    public int StatusCode { get; set; } = 500;
    public string? Status { get; set; }
    public string? Message { get; set; }
    public string? TransactionId { get; set; }
    public IDictionary<string, string[]>? Errors { get; set; }
}
