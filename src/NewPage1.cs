using Microsoft.Maui.Controls;

namespace FiskalniPrevoditelj
{
    /// <summary>
    /// A MAUI window's page showing a base64 PDF.
    /// </summary>
    public class NewPage1 : ContentPage
    {
        public NewPage1(string pdfBase64)
        {
            Content = new WebView { Source = new UrlWebViewSource { Url = $"data:application/pdf;base64,{pdfBase64}" } };
        }
    }
}
