/*
 * Obtains a bearer token for the payment provider and caches it in memory until shortly before it
 * expires. A cached non-blank token is returned without any HTTP call. Otherwise configured
 * credentials are posted to the token endpoint. A failed status, an empty body, an unauthenticated
 * reply or a blank token each become a ServiceError instead of an exception. Only the HTTP failure
 * carries a status code. A "Bearer " prefix is removed so callers get the bare token.
 */
using GatewayCheckout.Api.backend.Implementations.Interfaces;
using GatewayCheckout.Api.backend.Integrations.Requests;
using GatewayCheckout.Api.backend.Integrations.Responses;
using GatewayCheckout.Api.backend.Models.Configurations;
using GatewayCheckout.Api.backend.Models.Errors;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using OneOf;
using System.Net.Http.Json;

namespace GatewayCheckout.Api.backend.Implementations.Services;

public class BrirotixAuthService : IBrirotixAuthService
{
    private readonly HttpClient _httpClient;
    private readonly LoginOptions _options;
    private readonly IMemoryCache _cache;

    /// <summary>
    /// One shared key, so every caller using the same IMemoryCache reuses a single token.
    /// </summary>
    private const string AccessTokenCacheKey = "Login.AccessToken";

    public BrirotixAuthService(
        HttpClient httpClient,
        IOptions<LoginOptions> options,
        IMemoryCache cache)
    {
        _httpClient = httpClient;
        _options = options.Value;
        _cache = cache;
    }

    public async Task<OneOf<string, ServiceError>> GetBearerTokenAsync()
    {
        // A cached blank value is treated as a miss and triggers a new request.
        if (_cache.TryGetValue(AccessTokenCacheKey, out string? cachedToken) &&
            !string.IsNullOrWhiteSpace(cachedToken))
        {
            return cachedToken;
        }

        var request = new BearerTokenRequest
        {
            UserName = _options.UserName,
            Password = _options.Password
        };

        // The relative path depends on the HttpClient's configured base address.
        using var response = await _httpClient.PostAsJsonAsync("api/auth/token", request);

        if (!response.IsSuccessStatusCode)
        {
            return new ServiceError
            {
                StatusCode = (int)response.StatusCode,
                Message = "Não foi possível autenticar o serviço de pagamento."
            };
        }

        var result = await response.Content.ReadFromJsonAsync<BearerTokenResponse>();

        if (result is null)
        {
            return new ServiceError
            {
                Message = "A Brirotix não retornou os dados de autenticação."
            };
        }

        // The provider's own message is preferred when it sends one; otherwise a generic
        // authentication message is used.
        if (!result.Authenticated || string.IsNullOrWhiteSpace(result.AccessToken))
        {
            return new ServiceError
            {
                Message = string.IsNullOrWhiteSpace(result.Message)
                    ? "Não foi possível autenticar o serviço de pagamento."
                    : result.Message
            };
        }

        var token = result.AccessToken;

        // Case-insensitive, so "bearer abc" and "Bearer abc" both become "abc".
        if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            token = token["Bearer ".Length..];
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            return new ServiceError
            {
                Message = "A Brirotix não retornou um token de acesso válido."
            };
        }

        // The token is cached until one minute before its reported expiry; an expiration of 12:30
        // UTC keeps it until 12:29 UTC.
        var cacheExpiration = result.Expiration.ToUniversalTime().AddMinutes(-1);

        // A token whose margin is already past is still returned but not cached, so the next call
        // requests a new one.
        if (cacheExpiration > DateTime.UtcNow)
        {
            _cache.Set(AccessTokenCacheKey, token, cacheExpiration);
        }

        return token;
    }
}
