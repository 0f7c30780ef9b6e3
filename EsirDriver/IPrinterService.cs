namespace EsirDriver
{
    /// <summary>
    /// The printers of this machine. Declared here so that the engine can print; the app implements it.
    /// </summary>
    public interface IPrinterService
    {
        List<string> ListPirnters();
    }
}
