/*
 * The invoice request body sent to api/invoices, in the shape NapraviRacun fills it: an
 * InvoiceRequest with items and payments, plus print and layout options copied from
 * EsirConfigModel. JsonOpcije applies camelCase, which leaves these already lower-case property
 * names unchanged.
 */
namespace EsirDriver.Modeli.esir
{
    /// <summary>
    /// Body of POST /api/invoices: the invoice and how the ESIR should print or render it.
    /// </summary>
    public class InvoiceRequestModel
    {
        public InvoiceRequest invoiceRequest { get; set; }
        public bool print { get; set; }
        public bool renderReceiptImage { get; set; }
        public ReceiptLayoutType receiptLayout { get; set; }
        public ReceptImageFormat receiptImageFormat { get; set; }
        public int receiptSlipWidth { get; set; }
        public int receiptSlipFontSizeNormal { get; set; }
        public int receiptSlipFontSizeLarge { get; set; }
    }

    public class InvoiceRequest
    {
        public InvoiceType invoiceType { get; set; }
        public TransactionType transactionType { get; set; }
        /// <summary>
        /// Both lists start empty, so callers can Add to them without creating them first.
        /// </summary>
        public List<Payment> payment { get; set; } = new();
        public List<Item> items { get; set; } = new();
    }

    public class Payment
    {
        public decimal amount { get; set; }
        public PaymentType paymentType { get; set; }
    }

    public class Item
    {
        public string name { get; set; }
        public List<string> labels { get; set; } = new();
        public decimal unitPrice { get; set; }
        public decimal quantity { get; set; }
        public decimal totalAmount { get; set; }
    }
}
