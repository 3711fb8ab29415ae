/*
 * One gateway error; the app groups these by Tag, and untagged ones go under a general key.
 */
namespace GatewayCheckout.Api.backend.Integrations.Responses;

public class BrirotixErrorResponse
{
    public string? Tag { get; set; }
    public string Description { get; set; } = string.Empty;
}
