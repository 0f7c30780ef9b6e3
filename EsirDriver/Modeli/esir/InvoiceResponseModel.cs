/*
 * Invoice and report answers from the ESIR, read case-insensitively through EsirApi.JsonOpcije.
 */
namespace EsirDriver.Modeli.esir
{
    public class InvoiceResponseModel
    {
        public string invoiceNumber { get; set; }
        public decimal totalAmount { get; set; }
        public string messages { get; set; }
        public string tin { get; set; }
        public string invoiceImagePdfBase64 { get; set; }
        public string invoiceImagePngBase64 { get; set; }
    }

    public class PresjekStanjaModel
    {
        /// <summary>
        /// Reads 0 both for an empty till and for a failed call.
        /// </summary>
        public decimal totalCash { get; set; }
    }
}
