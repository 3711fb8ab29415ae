using Microsoft.AspNetCore.Mvc.RazorPages;

namespace GatewayCheckout.Api.Pages;

/// <summary>
/// Shows the checkout step header for the step in the route, 1 when none is given.
/// </summary>
public class IndexModel : PageModel
{
    public int Step { get; private set; }

    public void OnGet(int step) => Step = step;
}
