namespace EsirDriver
{
    /// <summary>
    /// The printers of this machine. Declared here so that the engine can print; the app implements it.
    /// </summary>
    public interface IPrinterService
    {
        List<string> ListPrinters();

        /// <summary>
        /// Prints a base64 PDF or PNG at the scale (1 = a pixel per PDF point) as ESC/POS raster
        /// with a cut; says whether the printer took it.
        /// </summary>
        bool PrintajSliku(string base64, string printerName, float scale);
    }
}
