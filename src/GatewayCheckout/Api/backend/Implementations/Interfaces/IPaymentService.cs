/*
 * Contract for the payment operations behind the controller: processing a checkout, validating a
 * 3DS challenge and fetching the public key. Each returns its result or a ServiceError.
 */
using GatewayCheckout.Api.backend.Integrations.Requests;
using GatewayCheckout.Api.backend.Models.Errors;
using GatewayCheckout.Api.backend.Models.Requests;
using GatewayCheckout.Api.backend.Models.Responses;
using OneOf;

namespace GatewayCheckout.Api.backend.Implementations.Interfaces;

public interface IPaymentService
{
    Task<OneOf<PaymentResponse, ServiceError>> ProcessPaymentAsync(
        CheckoutViewModel checkout);

    Task<OneOf<PaymentResponse, ServiceError>> ValidateThreeDsAsync(
        BrirotixThreeDsRequest request);

    Task<OneOf<string, ServiceError>> GetPublicKeyAsync();
}
