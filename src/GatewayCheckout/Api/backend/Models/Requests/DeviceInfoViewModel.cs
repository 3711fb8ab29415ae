/*
 * Browser device data posted with a debit; the app sends connection values instead.
 */
namespace GatewayCheckout.Api.backend.Models.Requests;

public class DeviceInfoViewModel
{
    public string? IpAddress { get; set; }
    public string? UserAgentBrowserValue { get; set; }
}
