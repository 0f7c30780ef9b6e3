using EsirDriver.Modeli;
using EsirDriver.Modeli.esir;

namespace FiskalniPrevoditelj.Tests
{
    public class EngineTests
    {
        [Fact]
        public async Task RacunSaDvijeStavkePostajeRacunNaEsiru()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            var engine = await o.Engine();
            engine.Start();

            var odgovor = await o.Odgovor("r1.xml");
            engine.Stop();

            Assert.Equal("OK", (string)odgovor.Attribute("STATUS"));
            Assert.False(string.IsNullOrEmpty((string)odgovor.Attribute("INVOICE")));
            // The DvijeStavke receipt has 2 x 2.50 and 1 x 3.00, so the total is 5.00 + 3.00 =
            // 8.00.
            Assert.Equal(8.00m, (decimal)odgovor.Attribute("TOTAL"));
            Assert.Equal(LogLevel.Info, o.Poruka("r1.xml").LogLevel);
            Assert.Contains((string)odgovor.Attribute("INVOICE"), o.Poruka("r1.xml").Poruka);
        }

        [Fact]
        public async Task KonfigurisiJaviSpremanIliStaNijeUredu()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            var engine = await o.Engine();
            var spreman = await engine.Konfigurisi(o.EsirConfig, o.Postavke);
            Assert.True(!spreman.IsError && spreman.MozeNastaviti && spreman.LogLevel == LogLevel.Info);

            // The same EsirConfig is changed step by step and never restored, so the bad-key call
            // still carries the bad pin and the unreachable-address call carries both.
            o.EsirConfig.pin = 4321;
            var losPin = await engine.Konfigurisi(o.EsirConfig, o.Postavke);
            Assert.True(losPin.IsError && !losPin.MozeNastaviti && losPin.LogLevel == LogLevel.Error);
            Assert.Contains("PIN", losPin.Poruka);

            o.EsirConfig.apiKey = "pogresan";
            Assert.Contains("API ključ", (await engine.Konfigurisi(o.EsirConfig, o.Postavke)).Poruka);

            o.EsirConfig.webserverAddress = "http://127.0.0.1:1";
            Assert.Contains("nije dostupan", (await engine.Konfigurisi(o.EsirConfig, o.Postavke)).Poruka);
        }

        [Fact]
        public async Task PresjekStanjaIPodizanjeGotovine()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            var engine = await o.Engine();
            Assert.Null(await engine._esir.LastInvoice(false, ReceiptLayoutType.l57mm, ReceptImageFormat.pdf, true));
            engine.Start();
            await o.Odgovor("r1.xml");
            engine.Stop();

            Assert.Equal(8.00m, (await engine._esir.PresjekStanja()).totalCash);
            // Cash after one receipt is 8.00, so withdrawing 8.01 exceeds it and is refused, while
            // exactly 8.00 succeeds and leaves 0.
            Assert.True((await engine._esir.PodizanjeGotovine(8.01m)).IsError);
            Assert.False((await engine._esir.PodizanjeGotovine(8.00m)).IsError);
            Assert.Equal(0m, (await engine._esir.PresjekStanja()).totalCash);

            var zadnji = await engine._esir.LastInvoice(false, ReceiptLayoutType.l57mm, ReceptImageFormat.pdf, true);
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(zadnji.invoiceImagePdfBase64)));
        }

        [Fact]
        public async Task NeispravanHcpDobijaOdgovorSaGreskom()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            var engine = await o.Engine();
            engine.Start();

            var losXml = await o.Odgovor("a.xml", "<RECEIPT><DATA");
            var nepoznat = await o.Odgovor("b.xml", "<?xml version=\"1.0\" encoding=\"windows-1250\"?><INVOICE/>");
            o.Postavke.PodrazumjevanaPoreskaStopa = "X";
            var odbijen = await o.Odgovor("c.xml");
            engine.Stop();

            Assert.All(new[] { losXml, nepoznat, odbijen }, odgovor => Assert.Equal("ERROR", (string)odgovor.Attribute("STATUS")));
            Assert.Contains("INVOICE", (string)nepoznat.Attribute("MSG"));
            Assert.Contains("'X'", (string)odbijen.Attribute("MSG"));
            Assert.Equal(LogLevel.Error, o.Poruka("a.xml").LogLevel);
        }

        [Fact]
        public async Task IskljucenPrevoditeljNistaNeObraduje()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            o.Postavke.Enabled = false;
            var engine = await o.Engine();
            o.Racun("r1.xml");

            engine.Start();
            // With Enabled false the engine must only warn. The half-second wait covers several
            // 100 ms polls, and the file must still sit unprocessed in the input folder.
            await Task.Delay(500);

            Assert.Equal(LogLevel.Warning, o.Poruke.Last().LogLevel);
            Assert.True(File.Exists(Path.Combine(o.Ulaz, "r1.xml")));
            Assert.Empty(Directory.GetFiles(o.Izlaz));
        }
    }
}
