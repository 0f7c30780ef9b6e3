/*
 * Holds the ESIR connection settings used by EsirApi (address, bearer key, PIN, timeout) and the
 * invoice type. It also holds the receipt layout values copied into each invoice request.
 * PrinterName and UseMainPrinter matter only when renderReceiptImage is set.
 */
using EsirDriver.Modeli.esir;

namespace EsirDriver.Modeli
{
    public class EsirConfigModel
    {
        public InvoiceType OperationMode { get; set; }
        public int TimeoutInSec { get; set; } = 10;
        public string apiKey { get; set; }
        public string webserverAddress { get; set; }
        public int pin { get; set; }
        public bool renderReceiptImage { get; set; }
        public string PrinterName { get; set; }
        public ReceiptLayoutType receiptLayout { get; set; }
        public ReceptImageFormat receiptImageFormat { get; set; }
        public int receiptSlipWidth { get; set; }
        public int receiptSlipFontSizeNormal { get; set; }
        public int receiptSlipFontSizeLarge { get; set; }
        public bool UseMainPrinter { get; set; }
    }
}
