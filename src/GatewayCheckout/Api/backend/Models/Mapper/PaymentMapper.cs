/*
 * Builds the gateway payment requests from a checkout. Credit and debit both go through one shared
 * filler that copies the amount, card and customer, and debit first requires the 3DS device
 * details and adds them. A debit without a device block comes back as a ServiceError instead of a
 * request, so callers must branch on the OneOf result before sending anything.
 */
using System.Net;
using GatewayCheckout.Api.backend.Integrations.Requests;
using GatewayCheckout.Api.backend.Models.Errors;
using GatewayCheckout.Api.backend.Models.Requests;
using OneOf;

namespace GatewayCheckout.Api.backend.Models.Mapper;

/// <summary>
/// Turns a validated checkout into the gateway's credit and debit requests.
/// </summary>
public static class PaymentMapper
{
    public static BrirotixPaymentRequest MapCredit(CheckoutViewModel checkout)
    {
        return Fill(new BrirotixPaymentRequest(), checkout);
    }

    /// <summary>
    /// A debit needs the 3DS block and its device details; without them the mapping fails with a
    /// validation error. The reference id goes into the request as given.
    /// </summary>
    public static OneOf<BrirotixDebitPaymentRequest, ServiceError> MapDebit(
        CheckoutViewModel checkout,
        string urlSite3DS,
        string? referenceId)
    {
        // The pattern binds device only when both ThreeDs and its DeviceInfo are non-null, so a
        // ThreeDs block that holds only a code still fails here.
        if (checkout.ThreeDs?.DeviceInfo is not { } device)
        {
            return new ServiceError
            {
                StatusCode = (int)HttpStatusCode.BadRequest,
                Status = "validation_error",
                Message = "Confira os dados do pagamento.",
                Errors = new Dictionary<string, string[]>
                {
                    ["ThreeDs.DeviceInfo"] = ["Informe os dados 3DS do dispositivo para o pagamento no débito."]
                }
            };
        }

        // The debit-only fields are set first and Fill then adds the shared ones; because Fill is
        // generic, the derived request type comes back unchanged.
        return Fill(new BrirotixDebitPaymentRequest
        {
            IpAddress = device.IpAddress,
            UserAgent = device.UserAgentBrowserValue,
            Code3Ds = checkout.ThreeDs.Code3Ds,
            UrlSite3DS = urlSite3DS,
            ReferenceId = referenceId
        }, checkout);
    }

    private static T Fill<T>(T request, CheckoutViewModel checkout) where T : BrirotixPaymentRequest
    {
        // A null amount is sent as 0.
        request.Amount = checkout.Amount ?? 0;
        // A null card or customer still yields a nested request with all fields null, so Card and
        // Customer on the request are never null.
        request.Card = new BrirotixCardRequest
        {
            Number = checkout.Card?.Number,
            HolderName = checkout.Card?.HolderName,
            ExpirationMonth = checkout.Card?.ExpirationMonth,
            ExpirationYear = checkout.Card?.ExpirationYear,
            SecurityCode = checkout.Card?.SecurityCode
        };
        request.Customer = new BrirotixCustomerRequest
        {
            Name = checkout.Customer?.Name,
            Email = checkout.Customer?.Email,
            Document = checkout.Customer?.Document,
            IpAddress = checkout.Customer?.IpAddress
        };
        return request;
    }
}
