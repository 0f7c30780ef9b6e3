/*
 * Sent to the ESIR by member name through EsirApi.JsonOpcije, so renaming a member changes the
 * value sent.
 */
namespace EsirDriver.Modeli.esir
{
    public enum InvoiceType { Normal, Test, Proforma, Training, Advance }

    public enum TransactionType { Sale }

    public enum PaymentType { Cash }

    public enum ReceiptLayoutType { Full, Simple, l57mm, REGULAR }

    public enum ReceptImageFormat { PNG, PDF, pdf, filePDF }
}
