using GatewayCheckout.Api.backend.Models.Constants;

namespace GatewayCheckout.Api.backend.Models.Requests;

/// <summary>
/// The checkout's payment data. Properties are nullable so that the payment validator, not model
/// binding, answers for missing fields.
/// </summary>
public class CheckoutViewModel
{
    public PaymentType? PaymentType { get; set; }
    public decimal? Amount { get; set; }
    public CustomerViewModel? Customer { get; set; }
    public CardViewModel? Card { get; set; }
    public ThreeDsViewModel? ThreeDs { get; set; }
}
