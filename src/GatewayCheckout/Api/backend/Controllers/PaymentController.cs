/*
 * Exposes the HTTP endpoints of the checkout: fetching the payment public key, submitting a
 * checkout, validating a 3DS challenge and receiving the 3DS return. Each service call yields
 * either a result or a ServiceError. Match sends a result back as 200 OK and sends an error
 * through ErrorResponse with the error's own status code. Before a checkout is submitted, its
 * customer and 3DS device data are filled in from the incoming connection and headers. The 3DS
 * return page forwards the challenge data to the window that embeds it.
 */
using GatewayCheckout.Api.backend.Implementations.Interfaces;
using GatewayCheckout.Api.backend.Integrations.Requests;
using GatewayCheckout.Api.backend.Models.Constants;
using GatewayCheckout.Api.backend.Models.Errors;
using GatewayCheckout.Api.backend.Models.Requests;
using GatewayCheckout.Api.backend.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;

namespace GatewayCheckout.Api.backend.Controllers;

[Route("api/[controller]")]
[ApiController]
public class PaymentController : ControllerBase
{
    private readonly IPaymentService _paymentService;

    public PaymentController(IPaymentService paymentService)
    {
        _paymentService = paymentService;
    }

    [HttpGet("public-key")]
    public async Task<ActionResult> GetPublicKey()
    {
        var publicKey = await _paymentService.GetPublicKeyAsync();

        return publicKey.Match<ActionResult>(
            key => Ok(new { key }),
            error => ErrorResponse(error));
    }

    [HttpPost]
    public async Task<ActionResult<PaymentResponse>> ProcessPayment(
        [FromBody] CheckoutViewModel checkout)
    {
        // Behind a proxy this is the address of the nearest hop, not necessarily the buyer's.
        var remoteIp = HttpContext.Connection.RemoteIpAddress;

        // An IPv4 client seen on an IPv6 socket is reduced to plain IPv4 form; a missing remote
        // address becomes an empty string rather than null.
        var ipAddress = remoteIp?.IsIPv4MappedToIPv6 == true
            ? remoteIp.MapToIPv4().ToString()
            : remoteIp?.ToString() ?? string.Empty;

        // A checkout without a Customer is passed on unchanged instead of failing here.
        if (checkout.Customer is not null)
            checkout.Customer.IpAddress = ipAddress;

        // Only debit payments with device info get the IP and browser user agent, since that
        // device data feeds the 3DS flow; credit payments skip this.
        if (checkout.PaymentType == PaymentType.Debit &&
            checkout.ThreeDs?.DeviceInfo is { } device)
        {
            device.IpAddress = ipAddress;
            device.UserAgentBrowserValue = Request.Headers["User-Agent"].ToString();
        }

        var result = await _paymentService.ProcessPaymentAsync(checkout);

        return result.Match<ActionResult<PaymentResponse>>(
            payment => Ok(payment),
            error => ErrorResponse(error));
    }

    [HttpPost("3ds/validate")]
    public async Task<ActionResult<PaymentResponse>> ValidateThreeDs(
        [FromBody] BrirotixThreeDsRequest request)
    {
        var result = await _paymentService.ValidateThreeDsAsync(request);

        return result.Match<ActionResult<PaymentResponse>>(
            payment => Ok(payment),
            error => ErrorResponse(error));
    }

    /// <summary>
    /// Both verbs are accepted because the challenge data may arrive as query parameters or as a
    /// posted form.
    /// </summary>
    [AcceptVerbs("GET", "POST")]
    [Route("3ds/return")]
    public async Task<ActionResult> ThreeDsReturn()
    {
        var cres = Request.Query["cres"].ToString();
        var validateToken = Request.Query["validateToken"].ToString();

        if (Request.HasFormContentType)
        {
            var form = await Request.ReadFormAsync();

            // A form field, when present, overrides the query value of the same name.
            if (form.ContainsKey("cres"))
                cres = form["cres"].ToString();

            if (form.ContainsKey("validateToken"))
                validateToken = form["validateToken"].ToString();
        }

        // Keeps the page carrying challenge data from being cached.
        Response.Headers.CacheControl = "no-store";

        // Rejects only when both values are blank; either one alone is enough to continue.
        if (string.IsNullOrWhiteSpace(cres) &&
            string.IsNullOrWhiteSpace(validateToken))
        {
            return BadRequest("O retorno 3DS não contém os dados do challenge.");
        }

        // Produces a JSON object literal that is placed directly into the script below, with a
        // blank value kept as an empty string.
        var message = JsonSerializer.Serialize(new { cres, validateToken });

        // postMessage targets window.location.origin, so only a parent page at this page's own
        // origin receives the data.
        return Content(
            $$"""
            <!doctype html>
            <html lang="pt-BR">
            <head><meta charset="utf-8"><title>Retorno 3DS</title></head>
            <body>
                <p>Autenticação recebida. Aguarde a confirmação do pagamento.</p>
                <script>
                    window.parent.postMessage({{message}}, window.location.origin);
                </script>
            </body>
            </html>
            """,
            "text/html; charset=utf-8");
    }

    /// <summary>
    /// Turns a ServiceError into a failed PaymentResponse that keeps the error's message,
    /// transaction, status and error list, returned with the error's HTTP status code.
    /// </summary>
    private ObjectResult ErrorResponse(ServiceError error)
    {
        return StatusCode(error.StatusCode, new PaymentResponse
        {
            Success = false,
            Message = error.Message,
            TransactionId = error.TransactionId,
            Status = error.Status,
            Errors = error.Errors
        });
    }
}
