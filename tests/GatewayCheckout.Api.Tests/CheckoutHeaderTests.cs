/*
 * Renders checkout pages and checks the step header: the number of completed steps, the current
 * step number, the title id, and a divider image that must also be served.
 */
namespace GatewayCheckout.Api.Tests;

public class CheckoutHeaderTests
{
    [Theory]
    [InlineData("/3", 3, "payment-title", "line-divider.svg")]
    [InlineData("/", 1, "checkout-title", "personal-data-divider.svg")]
    public async Task Header_MarksTheStepsAndShowsTheDividerForTheStep(
        string path, int current, string titleId, string divider)
    {
        using var app = new CheckoutApp();
        var client = app.CreateClient();

        var html = await client.GetStringAsync(path);

        // Splitting gives one more piece than there are markers; for "/3", steps 1 and 2 are
        // complete, which gives 3 pieces, minus 1 equals 2.
        Assert.Equal(current - 1, html.Split("checkout-step is-complete").Length - 1);
        // The expected markup includes a CRLF and fixed indentation, so the test depends on the
        // exact whitespace the page emits.
        Assert.Contains($"is-current\" aria-current=\"step\">\r\n            <span class=\"checkout-step-number\">{current}<", html);
        Assert.Contains($"<h1 id=\"{titleId}\">", html);
        Assert.Contains($"src=\"/assets/checkout/{divider}\"", html);
        Assert.True((await client.GetAsync("/assets/checkout/" + divider)).IsSuccessStatusCode);
    }
}
