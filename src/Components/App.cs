/*
 * Builds the host HTML page in code. The head gets charset, viewport, base href, stylesheet, title
 * and a HeadOutlet; the body gets the Routes component and the Blazor script. HeadOutlet and
 * Routes share one interactive-server render mode with prerendering turned off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace FiskalniPrevoditelj.Components
{
    /// <summary>
    /// The html document. Routes runs interactively on the server and is never prerendered, as in a
    /// BlazorWebView.
    /// </summary>
    public class App : ComponentBase
    {
        /// <summary>
        /// With prerender false, the server sends no initial markup for these components; they
        /// appear only after blazor.web.js opens the connection.
        /// </summary>
        private static readonly IComponentRenderMode Nacin = new InteractiveServerRenderMode(prerender: false);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>\r\n");
            builder.OpenElement(1, "html");
            builder.AddAttribute(2, "lang", "bs");
            builder.OpenElement(3, "head");
            builder.AddMarkupContent(4, "<meta charset=\"utf-8\">\r\n<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n<base href=\"/\">\r\n"
                + "<link rel=\"stylesheet\" href=\"_content/Microsoft.FluentUI.AspNetCore.Components/css/reboot.css\">\r\n<title>Fiskalni prevoditelj</title>\r\n");
            builder.OpenComponent<HeadOutlet>(5);
            builder.AddComponentRenderMode(Nacin);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(6, "body");
            builder.OpenComponent<Routes>(7);
            builder.AddComponentRenderMode(Nacin);
            builder.CloseComponent();
            // Placed after Routes in the body; this script starts the interactive connection that
            // the render mode above depends on.
            builder.AddMarkupContent(8, "<script src=\"_framework/blazor.web.js\"></script>\r\n");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
