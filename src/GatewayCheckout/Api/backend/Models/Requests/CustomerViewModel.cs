/*
 * Customer data as posted; the validator requires name, email and document, but not the ip.
 */
namespace GatewayCheckout.Api.backend.Models.Requests;

public class CustomerViewModel
{
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Document { get; set; }
    public string? IpAddress { get; set; }
}
