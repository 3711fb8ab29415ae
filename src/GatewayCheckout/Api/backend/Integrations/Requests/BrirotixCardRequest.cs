/*
 * Card fields sent to the gateway, copied unchanged from the checkout card; any may be null.
 */
namespace GatewayCheckout.Api.backend.Integrations.Requests;

public class BrirotixCardRequest
{
    public string? Number { get; set; }
    public string? HolderName { get; set; }
    public int? ExpirationMonth { get; set; }
    public int? ExpirationYear { get; set; }
    public string? SecurityCode { get; set; }
}
