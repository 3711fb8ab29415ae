/*
 * Contract for getting a bearer token, or a ServiceError on failure.
 */
using GatewayCheckout.Api.backend.Models.Errors;
using OneOf;

namespace GatewayCheckout.Api.backend.Implementations.Interfaces;

public interface IBrirotixAuthService
{
    Task<OneOf<string, ServiceError>> GetBearerTokenAsync();
}
