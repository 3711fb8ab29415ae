namespace GatewayCheckout.Api.backend.Integrations.Requests;

/// <summary>
/// A credit payment as the gateway takes it.
/// </summary>
public class BrirotixPaymentRequest
{
    public decimal Amount { get; set; }
    public BrirotixCardRequest Card { get; set; } = new();
    public BrirotixCustomerRequest Customer { get; set; } = new();
}
