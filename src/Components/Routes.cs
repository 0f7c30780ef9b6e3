/*
 * Root router: it finds routable components in this assembly and renders the matched one through
 * RouteView, with MainLayout as the default layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace FiskalniPrevoditelj.Components
{
    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, "AppAssembly", typeof(Routes).Assembly);
            // The Found fragment receives the matched route's data and passes it on to RouteView.
            builder.AddComponentParameter(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
            {
                found.OpenComponent<RouteView>(0);
                found.AddComponentParameter(1, "RouteData", routeData);
                found.AddComponentParameter(2, "DefaultLayout", typeof(MainLayout));
                found.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
