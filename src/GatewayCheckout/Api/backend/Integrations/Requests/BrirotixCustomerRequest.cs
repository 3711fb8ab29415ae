/*
 * Customer fields sent to the gateway with each payment, copied unchanged from the checkout.
 */
namespace GatewayCheckout.Api.backend.Integrations.Requests;

public class BrirotixCustomerRequest
{
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Document { get; set; }
    public string? IpAddress { get; set; }
}
