// Stand-in for the ESIR, the fiscal system's local HTTP API, which cannot be had here. It does the
// ESIR's work in memory on 127.0.0.1: API key, pin, known tax labels, invoices counted up, cash, the
// last invoice with its receipt image (a PDF written by hand, a point per slip pixel; PNG rendered
// from it at 72 dpi), and "printing" on its own printer, which writes the text to this console.
// Start: dotnet run --project stubs/EsirStub -- --urls http://127.0.0.1:5080 --ApiKey=kljuc --Pin=1234
using System.Globalization;
using System.Text;
using System.Text.Json;
using EsirDriver;
using EsirDriver.Modeli.esir;

EsirStub.EsirServer.Napravi(args).Run();

namespace EsirStub
{
    public static class EsirServer
    {
        private record Racun(string Broj, decimal Ukupno, List<string> Linije, int Sirina, int Font);

        public static WebApplication Napravi(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(EsirApi.JsonOpcije.Converters[0]));
            WebApplication app = builder.Build();

            string kljuc = app.Configuration["ApiKey"] ?? "kljuc";
            string pin = app.Configuration["Pin"] ?? "1234";
            string tin = app.Configuration["Tin"] ?? "4200000000000";
            string[] oznake = (app.Configuration["Labels"] ?? "E,K,A").Split(',');
            var zakljucaj = new object();
            bool pinPrihvacen = false;
            decimal gotovina = 0;
            var racuni = new List<Racun>();

            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.Authorization != $"Bearer {kljuc}")
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });

            app.MapGet("/api/attention", () => Results.Ok());

            app.MapPost("/api/pin", (JsonElement unos) =>
            {
                pinPrihvacen = unos.GetString() == pin;
                return Results.Json(pinPrihvacen ? "0100" : "2100");
            });

            app.MapPost("/api/invoices", (InvoiceRequestModel zahtjev) =>
            {
                InvoiceRequest r = zahtjev.invoiceRequest;
                string nepoznata = r?.items.SelectMany(i => i.labels).FirstOrDefault(o => !oznake.Contains(o));
                string greska = !pinPrihvacen ? "PIN nije unesen"
                    : r == null || r.items.Count == 0 ? "Račun nema stavki"
                    : nepoznata != null || r.items.Any(i => i.labels.Count == 0) ? $"Nepoznata poreska oznaka '{nepoznata}'"
                    : null;
                if (greska != null)
                {
                    return Results.Text(greska, statusCode: StatusCodes.Status400BadRequest);
                }
                Racun racun;
                lock (zakljucaj)
                {
                    decimal ukupno = r.items.Sum(i => i.totalAmount);
                    string broj = $"{tin}-{racuni.Count + 1}";
                    var linije = new List<string> { $"PIB {tin}", $"{r.invoiceType} {r.transactionType} {broj}" };
                    linije.AddRange(r.items.Select(i => $"{i.name} ({string.Join(",", i.labels)}) {i.quantity:0.###} x {i.unitPrice:0.00} = {i.totalAmount:0.00}"));
                    linije.Add($"UKUPNO {ukupno:0.00}");
                    linije.AddRange(r.payment.Select(p => $"{p.paymentType} {p.amount:0.00}"));
                    gotovina += r.payment.Where(p => p.paymentType == PaymentType.Cash).Sum(p => p.amount);
                    racun = new Racun(broj, ukupno, linije, zahtjev.receiptSlipWidth, zahtjev.receiptSlipFontSizeNormal);
                    racuni.Add(racun);
                }
                return Results.Json(Odgovor(racun, zahtjev.print, zahtjev.renderReceiptImage, zahtjev.receiptImageFormat, tin));
            });

            app.MapGet("/api/invoices/last", (bool print, ReceiptLayoutType receiptLayout, ReceptImageFormat receiptImageFormat, bool renderReceiptImage) =>
            {
                Racun racun = racuni.LastOrDefault();
                return racun == null
                    ? Results.Text("Nema računa", statusCode: StatusCodes.Status404NotFound)
                    : Results.Json(Odgovor(racun, print, renderReceiptImage, receiptImageFormat, tin));
            });

            app.MapGet("/api/report", () => new PresjekStanjaModel { totalCash = gotovina });

            app.MapPost("/api/report/print", () =>
            {
                Printaj(["Presjek stanja", $"Broj računa {racuni.Count}", $"Gotovina u kasi {gotovina:0.00}"]);
                return "Presjek stanja isprintan";
            });

            app.MapPost("/api/cash/withdraw", (JsonElement unos) =>
            {
                decimal iznos = unos.GetProperty("amount").GetDecimal();
                lock (zakljucaj)
                {
                    if (iznos <= 0 || iznos > gotovina)
                    {
                        return Results.Text($"Ne može se podići {iznos:0.00}, u kasi je {gotovina:0.00}", statusCode: StatusCodes.Status400BadRequest);
                    }
                    gotovina -= iznos;
                }
                return Results.Text($"Podignuto {iznos:0.00}, u kasi je {gotovina:0.00}");
            });

            return app;
        }

        private static InvoiceResponseModel Odgovor(Racun racun, bool print, bool slika, ReceptImageFormat format, string tin)
        {
            if (print)
            {
                Printaj(racun.Linije);
            }
            var odgovor = new InvoiceResponseModel { invoiceNumber = racun.Broj, totalAmount = racun.Ukupno, messages = "Успешно", tin = tin };
            if (slika)
            {
                string pdf = Convert.ToBase64String(Pdf(racun));
                if (format == ReceptImageFormat.PNG)
                {
                    using var png = new MemoryStream();
                    PDFtoImage.Conversion.SavePng(png, pdf, options: new PDFtoImage.RenderOptions(Dpi: 72));
                    odgovor.invoiceImagePngBase64 = Convert.ToBase64String(png.ToArray());
                }
                else
                {
                    odgovor.invoiceImagePdfBase64 = pdf;
                }
            }
            return odgovor;
        }

        private static void Printaj(IEnumerable<string> linije) =>
            Console.WriteLine("[ESIR printer]\n" + string.Join("\n", linije) + "\n[kraj]");

        /// <summary>
        /// A one-page PDF of the receipt lines in the PDF's built-in Helvetica, a point per slip pixel.
        /// </summary>
        private static byte[] Pdf(Racun racun)
        {
            int sirina = racun.Sirina > 0 ? racun.Sirina : 226;
            int font = racun.Font > 0 ? racun.Font : 10;
            int visina = (racun.Linije.Count + 2) * (font + 4);
            var tekst = new StringBuilder($"BT /F1 {font} Tf {font + 4} TL 4 {visina - font - 4} Td\n");
            foreach (string linija in racun.Linije)
            {
                tekst.Append('(').Append(linija.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            }
            tekst.Append("ET");
            string[] objekti =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {sirina} {visina}] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(tekst.ToString())} >>\nstream\n{tekst}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var pozicije = new List<int>();
            for (int i = 0; i < objekti.Length; i++)
            {
                pozicije.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objekti[i]}\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objekti.Length + 1}\n0000000000 65535 f \n");
            pozicije.ForEach(p => pdf.Append(p.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objekti.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
