/*
 * Configures the web host with controllers, Razor pages, an in-memory cache, the Login and ThreeDs
 * option sections, a per-request checkout validator, and two typed HttpClients. Both clients share
 * one gateway base address, so the auth and payment services resolve their relative paths against
 * the same host. The built app serves static files, maps the controllers and pages, then runs
 * until shutdown.
 */
using FluentValidation;
using GatewayCheckout.Api.backend.Implementations.Interfaces;
using GatewayCheckout.Api.backend.Implementations.Services;
using GatewayCheckout.Api.backend.Models.Configurations;
using GatewayCheckout.Api.backend.Models.Requests;
using GatewayCheckout.Api.backend.Models.Validators;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddRazorPages();
builder.Services.AddMemoryCache();
builder.Services.Configure<LoginOptions>(builder.Configuration.GetSection("Login"));
builder.Services.Configure<ThreeDsOptions>(builder.Configuration.GetSection("ThreeDs"));
builder.Services.AddScoped<IValidator<CheckoutViewModel>, CheckoutViewModelValidator>();

// Both services talk to the gateway; its base address ends in "/" so relative paths append.
var gatewayUrl = new Uri(builder.Configuration["Brirotix:BaseUrl"]!);
builder.Services.AddHttpClient<IBrirotixAuthService, BrirotixAuthService>(c => c.BaseAddress = gatewayUrl);
builder.Services.AddHttpClient<IPaymentService, PaymentService>(c => c.BaseAddress = gatewayUrl);

var app = builder.Build();

app.UseStaticFiles();
app.MapControllers();
app.MapRazorPages();

app.Run();
