namespace GatewayCheckout.Api.backend.Models.Configurations;

public class ThreeDsOptions
{
    /// <summary>
    /// Where the 3DS challenge returns to: this app's api/payment/3ds/return.
    /// </summary>
    public string UrlSite3DS { get; set; } = string.Empty;
}
