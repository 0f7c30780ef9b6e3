/*
 * Layout wrapped around every routed page: the Fluent UI toast, dialog and menu providers, then a
 * flex row of navigation links, then the page body inside main.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace FiskalniPrevoditelj.Components
{
    public class MainLayout : LayoutComponentBase
    {
        private static readonly (string Href, string Naziv)[] Linkovi =
        {
            ("", "Početna"), ("settings", "Postavke"), ("counter", "Counter"), ("racun", "Zadnji račun"), ("weather", "Weather")
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The providers are rendered here once, so toasts, dialogs and menus opened from any
            // page have a host to appear in.
            builder.OpenComponent<FluentToastProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<FluentDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<FluentMenuProvider>(2);
            builder.CloseComponent();

            builder.OpenElement(3, "nav");
            builder.AddAttribute(4, "style", "display:flex; gap:16px; padding:8px;");
            // Each link reuses sequence numbers 5 to 7, as loop bodies do. Hrefs are relative to
            // the base href "/", so "" is the home page.
            foreach (var link in Linkovi)
            {
                builder.OpenElement(5, "a");
                builder.AddAttribute(6, "href", link.Href);
                builder.AddContent(7, link.Naziv);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(8, "main");
            builder.AddContent(9, Body);
            builder.CloseElement();
        }
    }
}
