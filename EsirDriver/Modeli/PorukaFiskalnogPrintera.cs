/*
 * Status of one ESIR call or service event, as sent through MessageReceived.
 */
namespace EsirDriver.Modeli
{
    public class PorukaFiskalnogPrintera
    {
        public bool IsError { get; set; }
        public bool MozeNastaviti { get; set; }
        public LogLevel LogLevel { get; set; }
        public string Poruka { get; set; }
    }
}
