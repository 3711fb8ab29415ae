/*
 * Sends checkout payments to the Brirotix gateway over HTTP and turns every outcome into either a
 * PaymentResponse or a ServiceError, never both. ProcessPaymentAsync validates the checkout first,
 * then sends debit checkouts through the 3DS endpoint and all others through the plain payment
 * endpoint. A debit that needs a 3DS challenge comes back with RequiresChallenge set, and
 * ValidateThreeDsAsync later completes it. Each gateway call first gets a bearer token from the
 * auth service. Three methods store that token on the shared client's default headers, while
 * GetPublicKeyAsync puts it on its own request only.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using FluentValidation;
using GatewayCheckout.Api.backend.Implementations.Interfaces;
using GatewayCheckout.Api.backend.Integrations.Requests;
using GatewayCheckout.Api.backend.Integrations.Responses;
using GatewayCheckout.Api.backend.Models.Configurations;
using GatewayCheckout.Api.backend.Models.Constants;
using GatewayCheckout.Api.backend.Models.Errors;
using GatewayCheckout.Api.backend.Models.Mapper;
using GatewayCheckout.Api.backend.Models.Requests;
using GatewayCheckout.Api.backend.Models.Responses;
using Microsoft.Extensions.Options;
using OneOf;

namespace GatewayCheckout.Api.backend.Implementations.Services;

public class PaymentService : IPaymentService
{
    /// <summary>
    /// Every call uses a relative path such as v1/payments, so it resolves against this client's
    /// BaseAddress.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly IBrirotixAuthService _authService;
    private readonly IValidator<CheckoutViewModel> _validator;
    /// <summary>
    /// Read once from IOptions.Value at construction; only the debit path uses it, passing
    /// UrlSite3DS to the mapper.
    /// </summary>
    private readonly ThreeDsOptions _threeDsOptions;

    public PaymentService(
        HttpClient httpClient,
        IBrirotixAuthService authService,
        IValidator<CheckoutViewModel> validator,
        IOptions<ThreeDsOptions> threeDsOptions)
    {
        _httpClient = httpClient;
        _authService = authService;
        _validator = validator;
        _threeDsOptions = threeDsOptions.Value;
    }

    public async Task<OneOf<PaymentResponse, ServiceError>> ProcessPaymentAsync(CheckoutViewModel checkout)
    {
        // A failed check returns 400 before any token or gateway call. ToDictionary groups the
        // validator's messages by property name.
        var validation = await _validator.ValidateAsync(checkout);
        
        if (!validation.IsValid)
        {
            return new ServiceError
            {
                StatusCode = (int)HttpStatusCode.BadRequest,
                Status = "validation_error",
                Message = "Confira os dados do pagamento.",
                Errors = validation.ToDictionary()
            };
        }

        // Only PaymentType.Debit takes the 3DS route; every other value, not just credit, goes to
        // ProcessCreditAsync.
        if (checkout.PaymentType == PaymentType.Debit)
            return await ProcessDebitAsync(checkout);
        
        return await ProcessCreditAsync(checkout);
    }

    private async Task<OneOf<PaymentResponse, ServiceError>> ProcessCreditAsync(CheckoutViewModel checkout)
    {
        var request = PaymentMapper.MapCredit(checkout);

        var token = await _authService.GetBearerTokenAsync();
        // TryPickT1 succeeds when the auth service returned an error, which is passed back
        // unchanged; otherwise accessToken holds the token string.
        if (token.TryPickT1(out ServiceError authError, out string accessToken))
        {
            return authError;
        }

        // This replaces the default header on the shared client, so it stays in place for any
        // later request made through this client instance.
        _httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", accessToken);

        using var response = await _httpClient.PostAsJsonAsync("v1/payments", request);

        // An error body is read as a list of entries. Status 500 or above maps to "unknown",
        // anything lower to "gateway_error". For example, entries {Tag "card", "A"} and {Tag null,
        // "B"} give Message "A B" and Errors {"card":["A"], "__general__":["B"]}. An empty list
        // gives the fallback message and an empty dictionary, while a null body leaves Errors
        // null.
        if (!response.IsSuccessStatusCode)
        {
            var errors = await response.Content.ReadFromJsonAsync<List<BrirotixErrorResponse>>();
            return new ServiceError
            {
                StatusCode = (int)response.StatusCode,
                Status = response.StatusCode >= HttpStatusCode.InternalServerError ? "unknown" : "gateway_error",
                Message = errors?.Count > 0
                    ? string.Join(" ", errors.Select(x => x.Description))
                    : "Não foi possível concluir o pagamento.",
                Errors = errors?
                    .GroupBy(x => string.IsNullOrWhiteSpace(x.Tag) ? "__general__" : x.Tag!)
                    .ToDictionary(x => x.Key, x => x.Select(e => e.Description).ToArray())
            };
        }

        var result = await response.Content.ReadFromJsonAsync<BrirotixPaymentResponse>();
        // A 2xx reply without a ReturnCode is still treated as a failure; StatusCode is left at
        // its default here.
        if (result == null || string.IsNullOrWhiteSpace(result.ReturnCode))
        {
            return new ServiceError
            {
                Status = "unknown",
                Message = "A Brirotix retornou uma resposta de pagamento incompleta."
            };
        }

        // Only ReturnCode "0" counts as approval. Any other code becomes a ServiceError with HTTP
        // 200, the gateway's code as Status and its PaymentId, so the caller can still refer to
        // the declined transaction.
        if (result.ReturnCode != "0")
        {
            return new ServiceError
            {
                StatusCode = (int)HttpStatusCode.OK,
                Status = result.ReturnCode,
                TransactionId = result.PaymentId,
                Message = string.IsNullOrWhiteSpace(result.Description)
                    ? "Pagamento recusado pela operadora."
                    : result.Description
            };
        }

        return new PaymentResponse
        {
            Success = true,
            Message = result.Description,
            TransactionId = result.PaymentId,
            Status = result.ReturnCode
        };
    }

    private async Task<OneOf<PaymentResponse, ServiceError>> ProcessDebitAsync(CheckoutViewModel checkout)
    {
        // Mapping for a debit can fail, and that error returns before a token is requested. The
        // third argument is passed as null.
        var mapped = PaymentMapper.MapDebit(
            checkout,
            _threeDsOptions.UrlSite3DS,
            null);
        if (mapped.TryPickT1(out var mappingError, out var debitRequest))
            return mappingError;

        var token = await _authService.GetBearerTokenAsync();
        if (token.TryPickT1(out ServiceError authError, out string accessToken))
            return authError;

        _httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", accessToken);

        using var response = await _httpClient.PostAsJsonAsync("v1/payments/3ds", debitRequest);

        if (!response.IsSuccessStatusCode)
        {
            var errors = await response.Content.ReadFromJsonAsync<List<BrirotixErrorResponse>>();
            return new ServiceError
            {
                StatusCode = (int)response.StatusCode,
                Status = response.StatusCode >= HttpStatusCode.InternalServerError ? "unknown" : "gateway_error",
                Message = errors?.Count > 0
                    ? string.Join(" ", errors.Select(x => x.Description))
                    : "Não foi possível concluir o pagamento.",
                Errors = errors?
                    .GroupBy(x => string.IsNullOrWhiteSpace(x.Tag) ? "__general__" : x.Tag!)
                    .ToDictionary(x => x.Key, x => x.Select(e => e.Description).ToArray())
            };
        }

        // PaymentAuthorization can be null at this point. It is checked only after the challenge
        // branch, because a challenge reply is accepted without it.
        var debitResult = await response.Content.ReadFromJsonAsync<BrirotixThreeDsPaymentResponse>();
        var result = debitResult?.PaymentAuthorization;
        var threeDs = debitResult?.ThreeDs;
        // Missing 3DS data is always an error, even when an authorization came back.
        if (threeDs == null)
            return new ServiceError
            {
                Status = "unknown",
                Message = "A Brirotix não retornou os dados de autenticação 3DS."
            };

        // Any one of five signals triggers a challenge. For example, Status "auc" matches because
        // the comparison ignores case, and a reply whose only 3DS field is a PaymentToken also
        // counts.
        var challenge = string.Equals(threeDs.Status, "AUC", StringComparison.OrdinalIgnoreCase)
            || string.Equals(threeDs.ThreeDsStatus, "C", StringComparison.OrdinalIgnoreCase)
            || !string.IsNullOrWhiteSpace(threeDs.AcsUrl)
            || !string.IsNullOrWhiteSpace(threeDs.Pareq)
            || !string.IsNullOrWhiteSpace(threeDs.PaymentToken);

        if (challenge)
        {
            // A challenge is usable only with an absolute https AcsUrl and a non-blank Pareq. An
            // http URL or a missing Pareq returns an error instead.
            if (!Uri.TryCreate(threeDs.AcsUrl, UriKind.Absolute, out var acsUri)
                || acsUri.Scheme != Uri.UriSchemeHttps
                || string.IsNullOrWhiteSpace(threeDs.Pareq))
            {
                return new ServiceError
                {
                    Status = "unknown",
                    Message = "A Brirotix retornou os dados do desafio 3DS incompletos."
                };
            }

            // This is a pending result: Success is false and TransactionId may be null. It
            // requires checkout.ThreeDs to be non-null, because Code3Ds is read through it.
            return new PaymentResponse
            {
                Success = false,
                RequiresChallenge = true,
                Status = "authentication_required",
                Message = "É necessário concluir a autenticação 3DS antes de confirmar o pagamento.",
                TransactionId = result?.PaymentId,
                Code3Ds = checkout.ThreeDs!.Code3Ds,
                ThreeDs = threeDs
            };
        }

        // This is the frictionless path, with no challenge. From here on an authorization with a
        // ReturnCode is required.
        if (result == null || string.IsNullOrWhiteSpace(result.ReturnCode))
        {
            return new ServiceError
            {
                Status = "unknown",
                Message = "A Brirotix retornou uma resposta de pagamento incompleta."
            };
        }

        if (result.ReturnCode != "0")
        {
            return new ServiceError
            {
                StatusCode = (int)HttpStatusCode.OK,
                Status = result.ReturnCode,
                TransactionId = result.PaymentId,
                Message = string.IsNullOrWhiteSpace(result.Description)
                    ? "Pagamento recusado pela operadora."
                    : result.Description
            };
        }


        // Only two exact pairs count as authenticated: Status AUY with ThreeDsStatus Y, or Status
        // Silent with AUTHENTICATION_SUCCESSFUL. For example, AUY with N fails this check.
        var authenticated = (string.Equals(threeDs.Status, "AUY", StringComparison.OrdinalIgnoreCase)
                && string.Equals(threeDs.ThreeDsStatus, "Y", StringComparison.OrdinalIgnoreCase))
            || (string.Equals(threeDs.Status, "Silent", StringComparison.OrdinalIgnoreCase)
                && string.Equals(threeDs.ThreeDsStatus, "AUTHENTICATION_SUCCESSFUL", StringComparison.OrdinalIgnoreCase));

        // The payment is rejected here even when the gateway approved it with ReturnCode "0". The
        // PaymentId is kept in the error.
        if (!authenticated)
            return new ServiceError
            {
                Status = "unknown",
                TransactionId = result.PaymentId,
                Message = "A resposta da Brirotix não confirmou a autenticação 3DS."
            };

        return new PaymentResponse
        {
            Success = true,
            Message = result.Description,
            TransactionId = result.PaymentId,
            Status = result.ReturnCode,
            Code3Ds = checkout.ThreeDs!.Code3Ds,
            ThreeDs = threeDs
        };
    }

    public async Task<OneOf<PaymentResponse, ServiceError>> ValidateThreeDsAsync(
        BrirotixThreeDsRequest request)
    {
        // Both identifiers must be non-blank. The request is then forwarded unchanged to the
        // validation endpoint.
        if (string.IsNullOrWhiteSpace(request.AuthenticationTransactionId)
            || string.IsNullOrWhiteSpace(request.PaymentToken))
        {
            return new ServiceError
            {
                StatusCode = (int)HttpStatusCode.BadRequest,
                Status = "validation_error",
                Message = "Informe a identificação da autenticação e o token do pagamento."
            };
        }

        var token = await _authService.GetBearerTokenAsync();
        if (token.TryPickT1(out ServiceError authError, out string accessToken))
        {
            return authError;
        }

        _httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", accessToken);

        using var response = await _httpClient.PostAsJsonAsync(
            "v1/payments/3ds/validate-v2", request);

        if (!response.IsSuccessStatusCode)
        {
            // Classified like the payment errors above; only the fallback message differs.
            var errors = await response.Content.ReadFromJsonAsync<List<BrirotixErrorResponse>>();

            return new ServiceError
            {
                StatusCode = (int)response.StatusCode,
                Status = response.StatusCode >= HttpStatusCode.InternalServerError ? "unknown" : "gateway_error",
                Message = errors?.Count > 0
                    ? string.Join(" ", errors.Select(x => x.Description))
                    : "Não foi possível validar o pagamento 3DS.",
                Errors = errors?
                    .GroupBy(x => string.IsNullOrWhiteSpace(x.Tag) ? "__general__" : x.Tag!)
                    .ToDictionary(x => x.Key, x => x.Select(e => e.Description).ToArray())
            };
        }

        // The body is read as a raw JsonElement so that two shapes are accepted: an object
        // wrapping the fields under "paymentAuthorization", or the fields at the top level.
        // TryGetProperty matches that name case-sensitively.
        var validation = await response.Content.ReadFromJsonAsync<JsonElement>();
        var authorization = validation.ValueKind == JsonValueKind.Object
            && validation.TryGetProperty("paymentAuthorization", out var nestedAuthorization)
            ? nestedAuthorization
            : validation;
        // A body that is not an object, such as an array or null, leaves result null and produces
        // the incomplete-response error. Web defaults make property matching case-insensitive with
        // camelCase names.
        var result = authorization.ValueKind == JsonValueKind.Object
            ? JsonSerializer.Deserialize<BrirotixPaymentResponse>(
                authorization,
                new JsonSerializerOptions(JsonSerializerDefaults.Web))
            : null;
        if (result == null || string.IsNullOrWhiteSpace(result.ReturnCode))
        {
            return new ServiceError
            {
                Status = "unknown",
                Message = "A Brirotix retornou uma resposta de validação 3DS incompleta."
            };
        }

        if (result.ReturnCode != "0")
        {
            return new ServiceError
            {
                StatusCode = (int)HttpStatusCode.OK,
                Status = result.ReturnCode,
                TransactionId = result.PaymentId,
                Message = string.IsNullOrWhiteSpace(result.Description)
                    ? "Pagamento recusado pela operadora."
                    : result.Description
            };
        }

        // Unlike the credit path, a successful validation also requires a PaymentId.
        if (string.IsNullOrWhiteSpace(result.PaymentId))
        {
            return new ServiceError
            {
                Status = "unknown",
                Message = "A Brirotix não retornou a identificação do pagamento validado."
            };
        }

        return new PaymentResponse
        {
            Success = true,
            Message = result.Description,
            TransactionId = result.PaymentId,
            Status = result.ReturnCode
        };
    }

    /// <summary>
    /// Returns the gateway's card public key as a plain string, or a ServiceError.
    /// </summary>
    public async Task<OneOf<string, ServiceError>> GetPublicKeyAsync()
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "v1/cards/public-key");

        var token = await _authService.GetBearerTokenAsync();
        if (token.TryPickT1(out ServiceError authError, out string accessToken))
        {
            return authError;
        }

        // The token is set on this request message only, so the client's DefaultRequestHeaders are
        // not changed.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        using var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            var errors = await response.Content.ReadFromJsonAsync<List<BrirotixErrorResponse>>();
            // Unlike the payment paths, this error sets neither Status nor Errors; it only joins
            // the descriptions into Message.
            return new ServiceError
            {
                StatusCode = (int)response.StatusCode,
                Message = errors?.Count > 0
                    ? string.Join(" ", errors.Select(x => x.Description))
                    : "Não foi possível obter a chave pública do pagamento."
            };
        }

        var result = await response.Content.ReadFromJsonAsync<BrirotixPublicKeyResponse>();
        // A reply without a key, or with a blank one, becomes an error with no StatusCode set.
        if (result == null || string.IsNullOrWhiteSpace(result.Key))
        {
            return new ServiceError
            {
                Message = "A Brirotix não retornou uma chave pública válida."
            };
        }

        // The string converts implicitly to the first case of the OneOf.
        return result.Key;
    }
}
