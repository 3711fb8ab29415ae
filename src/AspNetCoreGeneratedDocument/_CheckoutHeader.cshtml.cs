/*
 * Renders the checkout progress header for the step number given as the int model. It writes an
 * ordered list of four steps that marks the completed and current ones, then a title row whose h1
 * id and subtitle follow the current step, then a separator image chosen by step. The labels and
 * title ids are parallel arrays indexed with Model - 1, so Model must lie between 1 and 4.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Pages_Shared__CheckoutHeader), @"mvc.1.0.view", @"/Pages/Shared/_CheckoutHeader.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using GatewayCheckout.Api.Pages;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Microsoft.Extensions.Localization;
    using GatewayCheckout.Api;
    using Microsoft.Extensions.Options;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Pages/Shared/_CheckoutHeader.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Pages_Shared__CheckoutHeader : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<int>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes all markup synchronously in document order. The method is async only to match the
        /// base page, which is why warning 1998 is suppressed around it.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The order of these labels defines step numbers 1 to 4. They appear both in the list
            // and as the header subtitle.
            var steps = new[] { "Dados Pessoais", "Endereço", "Dados Pagamento", "Verificar dados" };
            var titles = new[] { "checkout-title", "address-title", "payment-title", "review-title" };
            // Only step 3 uses the plain line divider. Every other value, including out-of-range
            // ones, gets the personal-data divider.
            var divider = Model == 3 ? "line-divider.svg" : "personal-data-divider.svg";

            WriteLiteral("\r\n<ol class=\"checkout-steps\" aria-label=\"Etapas do pagamento\">\r\n");
            // The loop counts from 1 so that each step compares directly with Model.
            for (var step = 1; step <= steps.Length; step++)
            {
                WriteLiteral("        <li");
                BeginWriteAttribute("class", " class=\"", 429, "\"", 518, 2);
                WriteAttributeValue("", 437, "checkout-step", 437, 13, true);
                // For Model 2, step 1 gets is-complete, step 2 gets is-current, and steps 3 and 4
                // keep only the base class. With Model 0, or any value above 4, no step is marked
                // current.
                WriteAttributeValue(" ", 450, step == Model ? "is-current" : step < Model ? "is-complete" : "", 451, 67, false);
                EndWriteAttribute();
                BeginWriteAttribute("aria-current", " aria-current=\"", 519, "\"", 566, 1);
                // When null is the attribute's only value, Razor leaves out aria-current entirely,
                // so only the current step carries it.
                WriteAttributeValue("", 534, step == Model ? "step" : null, 534, 32, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n            <span class=\"checkout-step-number\">");
                Write(step);
                WriteLiteral("</span>\r\n            <span>");
                Write(steps[step - 1]);
                WriteLiteral("</span>\r\n        </li>\r\n");
            }
            WriteLiteral("</ol>\r\n\r\n<header class=\"checkout-header\">\r\n    <div class=\"checkout-title-row\">\r\n        <h1");
            BeginWriteAttribute("id", " id=\"", 788, "\"", 811, 1);
            // For Model outside 1..4, this index throws after the step list has already been
            // written.
            WriteAttributeValue("", 793, titles[Model - 1], 793, 18, false);
            EndWriteAttribute();
            WriteLiteral(">POC - Pagamento Brirotix</h1>\r\n        <span class=\"environment-badge\">HMG</span>\r\n    </div>\r\n    <p>");
            Write(steps[Model - 1]);
            WriteLiteral("</p>\r\n</header>\r\n\r\n<div class=\"personal-separator\" aria-hidden=\"true\">\r\n    <img");
            BeginWriteAttribute("src", " src=\"", 1011, "\"", 1061, 1);
            // The tilde path is resolved against the application's base path, so the image still
            // loads when the site is hosted under a sub-path.
            WriteAttributeValue("", 1017, Url.Content("~/assets/checkout/" + divider), 1017, 44, false);
            EndWriteAttribute();
            WriteLiteral(" width=\"436\" height=\"1\" alt=\"\" />\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// The page activator sets this before rendering, and the separator image source is its
        /// only use here.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<int> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
