/*
 * 3DS block of a debit checkout; without DeviceInfo the mapper refuses the debit.
 */
namespace GatewayCheckout.Api.backend.Models.Requests;

public class ThreeDsViewModel
{
    public string? Code3Ds { get; set; }
    public DeviceInfoViewModel? DeviceInfo { get; set; }
}
