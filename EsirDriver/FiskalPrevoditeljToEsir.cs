/*
 * Polls an input folder for XML receipts and issues each one as an ESIR invoice. Konfigurisi
 * stores both settings models, points EsirApi at the ESIR and checks it with Attention and then
 * Pin. Start launches one background loop that calls ObradiFolder every ReadFolderEvryMiliSec
 * until Stop cancels it. For each file, NapraviRacun maps the RECEIPT's DATA rows to items, Racun
 * issues the invoice, a RESPONSE file of the same name goes to the output folder, and the input
 * file is deleted. Progress and failures are reported only through MessageReceived.
 */
using System.Text;
using System.Xml.Linq;
using EsirDriver.Modeli;
using EsirDriver.Modeli.esir;

namespace EsirDriver
{
    /// <summary>
    /// Reads HCP files from PathInputFiles, issues each RECEIPT as an invoice on the ESIR and answers
    /// in PathOutputFiles. One instance serves the whole program.
    /// </summary>
    public class FiskalPrevoditeljToEsir
    {
        public EsirApi _esir { get; } = new EsirApi();

        /// <summary>
        /// Raised for every status message, including those from the background loop, so a
        /// subscriber cannot assume it runs on the thread that called Start.
        /// </summary>
        public event EventHandler<PorukaFiskalnogPrintera> MessageReceived;

        /// <summary>
        /// Optional. When null, PrintajEksterno never prints locally and goes straight to the ESIR
        /// fallback.
        /// </summary>
        private readonly IPrinterService _printer;
        private EsirConfigModel _esirConfig = new EsirConfigModel();
        /// <summary>
        /// These hold defaults until Konfigurisi runs, so Start called before Konfigurisi sees
        /// Enabled false and refuses to run.
        /// </summary>
        private PrevoditeljSettingModel _postavke = new PrevoditeljSettingModel();
        /// <summary>
        /// Set by Start and cleared by Stop; a non-null value keeps Start from launching a second
        /// loop.
        /// </summary>
        private CancellationTokenSource _petlja;

        /// <summary>
        /// XDocument.Load takes each file's encoding from its XML declaration, and that declaration
        /// can only resolve to a code page once the provider is registered, before any instance
        /// exists.
        /// </summary>
        static FiskalPrevoditeljToEsir()
        {
            // POS programs write HCP files in windows-1250.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public FiskalPrevoditeljToEsir(IPrinterService printer = null)
        {
            _printer = printer;
        }

        public async Task<PorukaFiskalnogPrintera> Konfigurisi(EsirConfigModel esir, PrevoditeljSettingModel prevoditelj)
        {
            // The settings are stored before the ESIR is checked, so Start uses them even when the
            // check below fails.
            _esirConfig = esir;
            _postavke = prevoditelj;
            PorukaFiskalnogPrintera poruka;
            try
            {
                _esir.Podesi(esir);
                // The PIN is sent only after Attention succeeds, and whichever step fails is the
                // one reported.
                poruka = await _esir.Attention();
                if (!poruka.IsError)
                {
                    poruka = await _esir.Pin(esir.pin);
                }
            }
            catch (Exception ex)
            {
                // Reached when Podesi rejects the address, for example an empty or relative one.
                poruka = EsirApi.Greska($"Adresa ESIR-a '{esir.webserverAddress}' nije ispravna: {ex.Message}");
            }
            if (!poruka.IsError)
            {
                // A successful Pin answer is replaced by a readable "ready" message.
                poruka = Poruka(LogLevel.Info, $"ESIR na {esir.webserverAddress} je spreman");
            }
            Javi(poruka);
            return poruka;
        }

        public void Start()
        {
            if (!_postavke.Enabled)
            {
                Javi(Poruka(LogLevel.Warning, "Prevoditelj nije upaljen u postavkama, servis ne radi"));
                return;
            }
            // A second Start while the loop is running only repeats the message.
            if (_petlja == null)
            {
                _petlja = new CancellationTokenSource();
                // Not awaited: the loop runs on its own and reports its errors itself.
                _ = Petlja(_petlja.Token);
            }
            Javi(Poruka(LogLevel.Info, $"Servis radi, čitamo {_postavke.PathInputFiles}"));
        }

        public void Stop()
        {
            // Cancellation ends a pending Task.Delay at once. A file already sent to the ESIR
            // still finishes, because Racun does not get the token.
            _petlja?.Cancel();
            _petlja = null;
            Javi(Poruka(LogLevel.Info, "Servis zaustavljen"));
        }

        /// <summary>
        /// The settings are reread on every pass, so a later Konfigurisi changes the folders and
        /// interval without a restart. The OperationCanceledException from Task.Delay after Stop is
        /// swallowed, and the while condition then ends the loop. Other exceptions are reported and
        /// the loop goes on.
        /// </summary>
        private async Task Petlja(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await ObradiFolder(token);
                    await Task.Delay(_postavke.ReadFolderEvryMiliSec, token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Javi(EsirApi.Greska($"Greška u čitanju foldera: {ex.Message}"));
                }
            }
        }

        private async Task ObradiFolder(CancellationToken token)
        {
            // A missing input folder is reported on every pass, not just once.
            if (!Directory.Exists(_postavke.PathInputFiles))
            {
                Javi(EsirApi.Greska($"Ne postoji folder {_postavke.PathInputFiles}"));
                return;
            }
            // Files are handled one at a time in sorted name order, so 0001.xml is issued before
            // 0002.xml.
            foreach (string fajl in Directory.GetFiles(_postavke.PathInputFiles, "*.xml").Order())
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                string ime = Path.GetFileName(fajl);
                XElement odgovor;
                PorukaFiskalnogPrintera poruka;
                // Any failure for this file, from unreadable XML to a refused invoice, becomes a
                // STATUS=ERROR response instead of stopping the rest of the folder.
                try
                {
                    InvoiceResponseModel racun = await _esir.Racun(NapraviRacun(XDocument.Load(fajl)));
                    // XAttribute formats TOTAL with XmlConvert, so 12.50 is written with a dot
                    // whatever the machine's culture.
                    odgovor = new XElement("RESPONSE", new XAttribute("STATUS", "OK"),
                        new XAttribute("INVOICE", racun.invoiceNumber ?? ""),
                        new XAttribute("TOTAL", racun.totalAmount),
                        new XAttribute("MSG", racun.messages ?? ""));
                    poruka = Poruka(LogLevel.Info, $"{ime}: izdat račun {racun.invoiceNumber} na {racun.totalAmount}");
                    // Local printing happens only in image mode. Its outcome can change the
                    // message but never the OK response already built.
                    if (_esirConfig.renderReceiptImage)
                    {
                        poruka = await PrintajEksterno(racun, poruka);
                    }
                }
                catch (Exception ex)
                {
                    odgovor = new XElement("RESPONSE", new XAttribute("STATUS", "ERROR"), new XAttribute("MSG", ex.Message));
                    poruka = EsirApi.Greska($"{ime}: {ex.Message}");
                }
                try
                {
                    // The response is written under the input file's own name, and the input is
                    // deleted only after that write succeeds. If either step throws, the input
                    // file stays and is processed again on the next pass.
                    odgovor.Save(Path.Combine(_postavke.PathOutputFiles, ime));
                    File.Delete(fajl);
                }
                catch (Exception ex)
                {
                    poruka = EsirApi.Greska($"{ime}: odgovor nije zapisan: {ex.Message}");
                }
                Javi(poruka);
            }
        }

        /// <summary>
        /// Prints the ESIR's receipt image on PrinterName; when that fails, on the ESIR's own printer
        /// if UseMainPrinter.
        /// </summary>
        private async Task<PorukaFiskalnogPrintera> PrintajEksterno(InvoiceResponseModel racun, PorukaFiskalnogPrintera poruka)
        {
            // The PNG is used when present, otherwise the PDF. A null printer service and a false
            // result both fall through to the fallback.
            if (_printer?.PrintajSliku(racun.invoiceImagePngBase64 ?? racun.invoiceImagePdfBase64, _esirConfig.PrinterName, 1) == true)
            {
                return poruka;
            }
            string neuspjeh = $"{poruka.Poruka}, printer {_esirConfig.PrinterName} ga nije isprintao";
            // The fallback asks the ESIR to print its last invoice on its own printer. Any
            // non-null answer counts as printed, and the result is then a warning rather than an
            // error.
            if (_esirConfig.UseMainPrinter
                && await _esir.LastInvoice(true, _esirConfig.receiptLayout, _esirConfig.receiptImageFormat, false) != null)
            {
                return Poruka(LogLevel.Warning, $"{neuspjeh}, isprintan je na glavnom printeru ESIR-a");
            }
            return EsirApi.Greska($"{neuspjeh}: račun nije isprintan");
        }

        private InvoiceRequestModel NapraviRacun(XDocument dokument)
        {
            // Only a RECEIPT root is accepted; anything else throws and becomes an ERROR response.
            if (dokument.Root.Name != "RECEIPT")
            {
                throw new InvalidDataException($"Nepoznat HCP dokument <{dokument.Root.Name}>");
            }
            var zahtjev = new InvoiceRequest
            {
                invoiceType = _esirConfig.OperationMode,
                transactionType = TransactionType.Sale
            };
            foreach (XElement stavka in dokument.Root.Elements("DATA"))
            {
                // The explicit casts parse with XmlConvert: PRC="1.99" works, "1,99" throws
                // FormatException, and a missing attribute throws ArgumentNullException.
                decimal cijena = (decimal)stavka.Attribute("PRC");
                decimal kolicina = (decimal)stavka.Attribute("AMN");
                // Every item gets the same default tax label; the labels initializer adds it to
                // the list that Item already creates. Line totals are rounded to two places with
                // the default midpoint-to-even rule, so 1.99 × 3 = 5.97 while 0.25 × 0.5 = 0.125
                // becomes 0.12.
                zahtjev.items.Add(new Item
                {
                    name = (string)stavka.Attribute("DSC"),
                    labels = { _postavke.PodrazumjevanaPoreskaStopa },
                    unitPrice = cijena,
                    quantity = kolicina,
                    totalAmount = Math.Round(cijena * kolicina, 2)
                });
            }
            // One cash payment equal to the sum of the rounded line totals, so the payment matches
            // the items exactly. A receipt with no DATA rows gives no items and a payment of 0.
            zahtjev.payment.Add(new Payment { amount = zahtjev.items.Sum(i => i.totalAmount), paymentType = PaymentType.Cash });
            return new InvoiceRequestModel
            {
                invoiceRequest = zahtjev,
                print = !_esirConfig.renderReceiptImage,
                renderReceiptImage = _esirConfig.renderReceiptImage,
                receiptLayout = _esirConfig.receiptLayout,
                receiptImageFormat = _esirConfig.receiptImageFormat,
                receiptSlipWidth = _esirConfig.receiptSlipWidth,
                receiptSlipFontSizeNormal = _esirConfig.receiptSlipFontSizeNormal,
                receiptSlipFontSizeLarge = _esirConfig.receiptSlipFontSizeLarge
            };
        }

        private static PorukaFiskalnogPrintera Poruka(LogLevel level, string poruka) =>
            new PorukaFiskalnogPrintera { IsError = false, MozeNastaviti = true, LogLevel = level, Poruka = poruka };

        /// <summary>
        /// With no subscriber, the message is simply dropped.
        /// </summary>
        private void Javi(PorukaFiskalnogPrintera poruka) => MessageReceived?.Invoke(this, poruka);
    }
}
