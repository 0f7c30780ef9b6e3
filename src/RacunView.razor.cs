/*
 * Shows the receipt PDF inside a full-height iframe. On initialization the component asks the ESIR
 * driver held by the injected FiskalPrevoditeljToEsir for the last invoice in PDF form and wraps
 * its base64 content in a data URL. BuildRenderTree puts that URL into the iframe's src attribute.
 */
using System.Threading.Tasks;
using FiskalniPrevoditelj.Servisi;
using EsirDriver;
using EsirDriver.Modeli.esir;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace FiskalniPrevoditelj.Components.Pages
{
    [Route("/racun")]
    public class RacunView : ComponentBase
    {
        [Inject]
        private StateServis _stateServis { get; set; }

        [Inject]
        private FiskalPrevoditeljToEsir _engin { get; set; }

        /// <summary>
        /// Stays empty until OnInitializedAsync finishes, so the first render shows an iframe with
        /// an empty src; Blazor renders again once the awaited call completes.
        /// </summary>
        private string PdfDataUrl = string.Empty;

        private const string Stil =
            "<style>\r\n    .pdf-container {\r\n        display: flex;\r\n        flex-direction: column;\r\n        height: calc(100vh - 50px); /* subtract toolbar height */\r\n        margin-top: 10px;\r\n    }\r\n\r\n    .pdf-frame {\r\n        flex: 1;\r\n        width: 100%;\r\n        border: none;\r\n    }\r\n</style>\r\n";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers come from one counter in a fixed order with no branches, so each
            // element gets the same number on every render, which Blazor's diffing relies on.
            int seq = 0;
            builder.AddMarkupContent(seq++, Stil);

            builder.OpenElement(seq++, "div");
            builder.AddAttribute(seq++, "class", "pdf-container");

            builder.OpenElement(seq++, "iframe");
            builder.AddAttribute(seq++, "src", PdfDataUrl);
            builder.AddAttribute(seq++, "class", "pdf-frame");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            InvoiceResponseModel slika = await _engin._esir.LastInvoice(false, ReceiptLayoutType.l57mm, ReceptImageFormat.pdf, true);

            // If there is no response or no PDF content, the URL stays empty and the frame stays
            // blank.
            if (slika != null && !string.IsNullOrEmpty(slika.invoiceImagePdfBase64))
            {
               PdfDataUrl = $"data:application/pdf;base64,{slika.invoiceImagePdfBase64}";
            }
        }
    }
}
