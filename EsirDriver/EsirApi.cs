/*
 * Wraps the ESIR's local HTTP API around one HttpClient, which Podesi builds from the settings
 * with a base address, timeout and bearer key. Every call goes through Posalji. Posalji turns an
 * unreachable ESIR, a 401 or any other non-success status into a PorukaFiskalnogPrintera with
 * IsError set, and on success puts the raw response body in Poruka. The typed methods then parse
 * that body with JsonOpcije, or use IsError to decide whether to throw, return an empty model or
 * return null.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using EsirDriver.Modeli;
using EsirDriver.Modeli.esir;

namespace EsirDriver
{
    /// <summary>
    /// The ESIR's local HTTP API. Calls that return PorukaFiskalnogPrintera report a failure in it
    /// instead of throwing; on success its Poruka holds the ESIR's answer.
    /// </summary>
    public class EsirApi
    {
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive reading, and the enum converter
        /// sends enums by member name, so InvoiceType.Normal goes out as "Normal" rather than 0.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOpcije = new(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Replaced by Podesi. Until then, relative paths such as api/attention have no base to
        /// resolve against, so SendAsync throws and Posalji reports the ESIR as unreachable.
        /// </summary>
        private HttpClient _http = new HttpClient();

        public void Podesi(EsirConfigModel config)
        {
            _http = new HttpClient
            {
                BaseAddress = new Uri(config.webserverAddress.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(config.TimeoutInSec)
            };
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.apiKey);
        }

        public Task<PorukaFiskalnogPrintera> Attention() => Posalji(HttpMethod.Get, "api/attention");

        public async Task<PorukaFiskalnogPrintera> Pin(int pin)
        {
            // D4 pads the PIN to four digits, so 42 is sent as the JSON string "0042".
            PorukaFiskalnogPrintera odgovor = await Posalji(HttpMethod.Post, "api/pin", pin.ToString("D4"));
            // The answer is read as a JSON string, and any value other than "0100" becomes an
            // error quoting the raw answer. A transport error passes through unchanged.
            if (!odgovor.IsError && JsonSerializer.Deserialize<string>(odgovor.Poruka) != "0100")
            {
                return Greska($"ESIR nije prihvatio PIN (odgovor {odgovor.Poruka})");
            }
            return odgovor;
        }

        /// <summary>
        /// Issues the invoice; throws with the ESIR's reason when it is refused or the ESIR is unreachable.
        /// </summary>
        public async Task<InvoiceResponseModel> Racun(InvoiceRequestModel zahtjev)
        {
            PorukaFiskalnogPrintera odgovor = await Posalji(HttpMethod.Post, "api/invoices", zahtjev);
            // Unlike the other calls, this one throws, so a refused invoice reaches the caller's
            // catch with the ESIR's text as the message.
            if (odgovor.IsError)
            {
                throw new InvalidOperationException(odgovor.Poruka);
            }
            return JsonSerializer.Deserialize<InvoiceResponseModel>(odgovor.Poruka, JsonOpcije);
        }

        /// <summary>
        /// Cash in the till; an empty model when the ESIR did not answer.
        /// </summary>
        public async Task<PresjekStanjaModel> PresjekStanja()
        {
            PorukaFiskalnogPrintera odgovor = await Posalji(HttpMethod.Get, "api/report");
            // A failure yields totalCash 0, the same as a till that really holds nothing; the
            // reason goes only to the console.
            if (odgovor.IsError)
            {
                Console.WriteLine(odgovor.Poruka);
                return new PresjekStanjaModel();
            }
            return JsonSerializer.Deserialize<PresjekStanjaModel>(odgovor.Poruka, JsonOpcije);
        }

        public Task<PorukaFiskalnogPrintera> PodizanjeGotovine(decimal iznos) =>
            Posalji(HttpMethod.Post, "api/cash/withdraw", new { amount = iznos });

        public Task<PorukaFiskalnogPrintera> PresjekStanjaPrint() => Posalji(HttpMethod.Post, "api/report/print");

        /// <summary>
        /// The last invoice, with its image when renderReceiptImage; null when there is none or the call failed.
        /// </summary>
        public async Task<InvoiceResponseModel> LastInvoice(bool print, ReceiptLayoutType receiptLayout, ReceptImageFormat receiptImageFormat, bool renderReceiptImage)
        {
            // Bools and enums are interpolated by name, giving for example
            // print=True&receiptLayout=Simple.
            PorukaFiskalnogPrintera odgovor = await Posalji(HttpMethod.Get,
                $"api/invoices/last?print={print}&receiptLayout={receiptLayout}&receiptImageFormat={receiptImageFormat}&renderReceiptImage={renderReceiptImage}");
            return odgovor.IsError ? null : JsonSerializer.Deserialize<InvoiceResponseModel>(odgovor.Poruka, JsonOpcije);
        }

        /// <summary>
        /// A body, when given, is serialized by its runtime type, so an anonymous object keeps its
        /// properties, such as {"amount": ...}. The body text is read before the status checks so
        /// that a refusal can quote it. Any exception, including a timeout, becomes an error
        /// message instead of propagating.
        /// </summary>
        private async Task<PorukaFiskalnogPrintera> Posalji(HttpMethod metoda, string putanja, object tijelo = null)
        {
            try
            {
                using var zahtjev = new HttpRequestMessage(metoda, putanja);
                if (tijelo != null)
                {
                    zahtjev.Content = JsonContent.Create(tijelo, tijelo.GetType(), options: JsonOpcije);
                }
                using HttpResponseMessage odgovor = await _http.SendAsync(zahtjev);
                string tekst = await odgovor.Content.ReadAsStringAsync();
                // Checked before the general failure branch so that a rejected key gets its own
                // message without the response body.
                if (odgovor.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return Greska("ESIR nije prihvatio API ključ");
                }
                if (!odgovor.IsSuccessStatusCode)
                {
                    return Greska($"ESIR je odbio {putanja}: {(int)odgovor.StatusCode} {tekst}");
                }
                return new PorukaFiskalnogPrintera { IsError = false, MozeNastaviti = true, LogLevel = LogLevel.Info, Poruka = tekst };
            }
            catch (Exception ex)
            {
                return Greska($"ESIR nije dostupan ({putanja}): {ex.Message}");
            }
        }

        /// <summary>
        /// Shared with FiskalPrevoditeljToEsir so that every failure has the same shape: IsError,
        /// cannot continue, Error level.
        /// </summary>
        internal static PorukaFiskalnogPrintera Greska(string poruka) =>
            new PorukaFiskalnogPrintera { IsError = true, MozeNastaviti = false, LogLevel = LogLevel.Error, Poruka = poruka };
    }
}
