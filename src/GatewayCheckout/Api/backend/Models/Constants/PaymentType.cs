/*
 * Payment kinds; only Debit makes the controller add 3DS device data.
 */
namespace GatewayCheckout.Api.backend.Models.Constants;

public enum PaymentType
{
    Credit = 1,
    Debit = 2
}
