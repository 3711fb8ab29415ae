/*
 * Credentials bound from the Login configuration section and used for the gateway token request.
 */
namespace GatewayCheckout.Api.backend.Models.Configurations;

public class LoginOptions
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
