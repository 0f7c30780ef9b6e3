/*
 * Checks that PDF receipt images reach a printer as ESC/POS raster data. A job is the single file
 * in the printer's WINSPOOL_DIR folder, found by its GS v 0 header, whose next four bytes give the
 * row width in bytes and the row count, low byte first. The tests cover printing from Counter,
 * rejection of bad input, and the engine sending ESIR receipt images to an external printer with
 * fallback to the main one.
 */
using Bunit;
using EsirDriver.Modeli;
using FiskalniPrevoditelj.Components.Pages;
using FiskalniPrevoditelj.Servisi;

namespace FiskalniPrevoditelj.Tests
{
    public class PrintingTests
    {
        /// <summary>
        /// A page of 100 x 50 points, with no xref, which PDFium rebuilds.
        /// </summary>
        private static readonly string MaliPdf = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(
            "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
            + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 100 50]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n"));

        private static readonly byte[] GsV0 = { 0x1D, 0x76, 0x30, 0x00 };

        /// <summary>
        /// Single fails the test unless exactly one job file was written.
        /// </summary>
        private static byte[] JedanPosao(string folder) => File.ReadAllBytes(Directory.GetFiles(folder).Single());

        [Fact]
        public async Task CounterPrintPdfSaljeRasterUOdabraniPrinter()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            string ime = "Counter-" + Guid.NewGuid().ToString("N");
            string folder = Okruzenje.Printer(ime);
            var counter = ctx.Render<Counter>();

            counter.Find("fluent-select").Change(ime);
            counter.Find("fluent-number-field").Change("2");
            counter.Find("fluent-text-area").Change(MaliPdf);
            counter.FindAll("button").First(b => b.TextContent == "Print pdf").Click();

            byte[] posao = JedanPosao(folder);
            int pocetak = posao.AsSpan().IndexOf(GsV0);
            // 200 x 100 dots at scale 2: 25 bytes a row, 100 rows.
            Assert.Equal(new byte[] { 25, 0, 100, 0 }, posao[(pocetak + 4)..(pocetak + 8)]);
            // After the 8 header bytes come 2500 image bytes and then 6 more, so nothing else
            // follows the image.
            Assert.Equal(pocetak + 8 + 25 * 100 + 6, posao.Length);
        }

        [Fact]
        public void LosDokumentIliNepoznatPrinterNijeIsprintan()
        {
            var printer = new PrinterService();
            Okruzenje.Printer("Postoji");

            // Each call must return false: text that is not base64, bytes that are not a PDF, and
            // a valid PDF sent to a printer that has no folder.
            Assert.False(printer.PrintajSliku("nije base64!", "Postoji", 1));
            Assert.False(printer.PrintajSliku(Convert.ToBase64String(new byte[] { 1, 2, 3 }), "Postoji", 1));
            Assert.False(printer.PrintajSliku(MaliPdf, "Nepoznat-" + Guid.NewGuid(), 1));
        }

        [Fact]
        public async Task EksterniPrinterDobijaSlikuRacuna()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            o.EsirConfig.renderReceiptImage = true;
            o.EsirConfig.PrinterName = "Eksterni-" + Guid.NewGuid().ToString("N");
            o.EsirConfig.receiptSlipWidth = 386;
            string folder = Okruzenje.Printer(o.EsirConfig.PrinterName);
            var engine = await o.Engine();
            engine.Start();

            await o.Odgovor("r1.xml");
            engine.Stop();

            byte[] posao = JedanPosao(folder);
            int pocetak = posao.AsSpan().IndexOf(GsV0);
            // A 386-dot slip gives rows of (386 + 7) / 8 = 49 bytes, with the partial last byte
            // rounded up.
            Assert.Equal((386 + 7) / 8, posao[pocetak + 4]);
            Assert.Equal(LogLevel.Info, o.Poruka("r1.xml").LogLevel);
        }

        [Fact]
        public async Task KadaEksterniStaneGlavniPrinterIliGreska()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            o.EsirConfig.renderReceiptImage = true;
            o.EsirConfig.receiptImageFormat = EsirDriver.Modeli.esir.ReceptImageFormat.PNG;
            o.EsirConfig.PrinterName = "Nepoznat-" + Guid.NewGuid();
            o.EsirConfig.UseMainPrinter = true;
            var engine = await o.Engine();
            engine.Start();

            await o.Odgovor("r1.xml");
            // UseMainPrinter is switched off between receipts on the same config object. So r1
            // falls back to the main printer with a warning, and r2, with no fallback, is reported
            // as not printed.
            o.EsirConfig.UseMainPrinter = false;
            await o.Odgovor("r2.xml");
            engine.Stop();

            Assert.Equal(LogLevel.Warning, o.Poruka("r1.xml").LogLevel);
            Assert.Contains("glavnom printeru", o.Poruka("r1.xml").Poruka);
            Assert.Equal(LogLevel.Error, o.Poruka("r2.xml").LogLevel);
            Assert.Contains("nije isprintan", o.Poruka("r2.xml").Poruka);
        }
    }
}
