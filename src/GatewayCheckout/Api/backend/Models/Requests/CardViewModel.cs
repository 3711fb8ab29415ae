/*
 * Card data as posted by the checkout; every field is nullable, so the validator reports what is
 * missing.
 */
namespace GatewayCheckout.Api.backend.Models.Requests;

public class CardViewModel
{
    public string? Number { get; set; }
    public string? HolderName { get; set; }
    public int? ExpirationMonth { get; set; }
    public int? ExpirationYear { get; set; }
    public string? SecurityCode { get; set; }
}
