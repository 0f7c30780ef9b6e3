/*
 * A test page with two buttons and a status line. The first button builds a plain-text receipt
 * with printer control sequences, using fixed-width rows padded to SirinaTrake columns. It sends
 * the whole string in one call to the named printer through the statically imported
 * SendStringToPrinter. The second button asks the ESIR driver for a state cut print. Both handlers
 * report success or the exception message only through the shared status field, which the render
 * tree displays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Windows.Graphics.Printing;
using Windows.Graphics.Printing.OptionDetails;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using FiskalniPrevoditelj.Servisi;
using EsirDriver;
using static FiskalniPrevoditelj.Servisi.RawPrinterHelper;
namespace FiskalniPrevoditelj.Components.Pages;

[Route("/weather")]
public class Weather : ComponentBase
{
    [Inject]
    private FiskalPrevoditeljToEsir _engin { get; set; }

    private string status = "Čekanje...";
    private string printerIme = "Star TSP100 Cutter (TSP143)";

    List<string> headerLines = new List<string>
    {
        "MOJA RADNJA d.o.o.",
        "Adresa 1, Sarajevo",
        "ID: 123456789"
    };

    /// <summary>
    /// Paper width in characters, used by every separator and by the padding in FormatirajRed.
    /// </summary>
    int SirinaTrake = 42;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        int seq = 0;
        builder.AddMarkupContent(seq++, "<h3>Star Printer Test</h3>\r\n\r\n");

        builder.OpenElement(seq++, "button");
        builder.AddAttribute(seq++, "class", "btn btn-primary");
        // Passing this as the receiver makes Blazor rerender the component after Printaj returns,
        // so the new status appears without an explicit StateHasChanged.
        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Printaj));
        builder.AddContent(seq++, "Klikni za Print");
        builder.CloseElement();
        builder.AddMarkupContent(seq++, "\r\n");

        builder.OpenElement(seq++, "button");
        builder.AddAttribute(seq++, "class", "btn btn-primary");
        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, presjekStanjaPrint));
        builder.AddContent(seq++, "Presjek");
        builder.CloseElement();
        builder.AddMarkupContent(seq++, "\r\n");

        builder.OpenElement(seq++, "p");
        builder.AddContent(seq++, "Status: ");
        builder.AddContent(seq++, status);
        builder.CloseElement();
    }

    private string NapraviLiniju()
    {
        // Pravi liniju točno duljinu trake
        return new string('-', SirinaTrake);
    }

    private string GenerisiSeparator()
    {
        return new string('-', SirinaTrake);
    }

    private string FormatirajRed(string naziv, string iznos)
    {
        // Pads so the amount ends exactly at column SirinaTrake. For "Artikal 1" (9 chars) and
        // "10.00" (5 chars), 42 - 9 - 5 = 28 spaces.
        int razmak = SirinaTrake - naziv.Length - iznos.Length;

        // Ako imamo predug naziv, odsijecamo ga
        if (razmak < 1)
        {
            // Keeps SirinaTrake - iznos.Length - 4 characters of the name and adds "...". A
            // 40-character name with a 5-character amount keeps 33 characters, becoming 36 with
            // the dots, and leaves 42 - 36 - 5 = 1 space. Max(0, …) keeps the length non-negative
            // when the amount alone nearly fills the width.
            string skraceniNaziv = naziv.Substring(0, Math.Max(0, SirinaTrake - iznos.Length - 4)) + "...";
            razmak = SirinaTrake - skraceniNaziv.Length - iznos.Length;
            return skraceniNaziv + new string(' ', Math.Max(0, razmak)) + iznos;
        }

        return naziv + new string(' ', razmak) + iznos;
    }

    private void Printaj()
    {
        try
        {
            // The entire receipt, including control sequences, is collected into one string so it
            // reaches the printer as a single job.
            StringBuilder sb = new StringBuilder();

            // 1. KONTROLNE SEKVENCE ZA STAR TSP100
            // ESC = \x1B
            string esc = "\x1B";
            string init = esc + "@";          // Reset printera
            string alignCenter = esc + "\u001Da\u0001"; // Centar (standard ESC/POS)
            string alignLeft = esc + "\u001Da\0";   // Lijevo
            string boldOn = esc + "E";        // Bold aktivan
            string boldOff = esc + "F";       // Bold neaktivan
            string cut = esc + "d\x02";       // Cut (dCut = ESC + 'd' + 2 linije)

            // 2. SLAGANJE TEKSTA
            sb.Append(init); // Reset


            // 2. SLAGANJE HEADER-A
            sb.Append(alignCenter);
            // The header lines print in bold; the separator after them prints in normal weight.
            sb.Append(boldOn);
            // AppendLine adds Environment.NewLine after each header line, so each entry prints on
            // its own row.
            headerLines.ForEach(linija => sb.AppendLine(linija));
            sb.Append(boldOff);
            sb.AppendLine(GenerisiSeparator());

            // 3. SLAGANJE ARTIKALA
            sb.Append(alignLeft);
            sb.AppendLine(FormatirajRed("Artikal 1", "10.00"));
            sb.AppendLine(FormatirajRed("Artikal 2", "5.50"));
            sb.AppendLine(FormatirajRed("Kafa sa mlijekom", "2.50"));

            sb.AppendLine(GenerisiSeparator());

            // 4. UKUPNO (BOLD)
            sb.Append(boldOn);
            // "UKUPNO:" (7) and "18.00 KM" (8) leave 27 spaces between them, keeping the total
            // aligned with the item amounts.
            sb.AppendLine(FormatirajRed("UKUPNO:", "18.00 KM"));
            sb.Append(boldOff);
            sb.AppendLine(GenerisiSeparator());

            // 5. FOOTER I CUT
            sb.Append(alignCenter);
            sb.Append("\n\n\n\n"); // Pomičemo papir da header dođe malo iza noža
            sb.Append(cut);        // Rezanje

            // 6. PRINTANJE
            bool uspjeh = SendStringToPrinter(printerIme, sb.ToString());
            status = uspjeh ? "Račun isprintan!" : "Greška pri slanju na printer.";
        }
        catch (Exception ex)
        {
            // Any exception raised while building or sending, such as from an unexpected null
            // argument, ends up only as status text.
            status = "Greška: " + ex.Message;
        }
    }

    /// <summary>
    /// The ESIR's answer, or the reason it failed, goes to the status text; the page rerenders once
    /// the returned task ends.
    /// </summary>
    private async Task presjekStanjaPrint()
    {
        try
        {
            // If the response were null, reading Poruka would throw, and the catch block would set
            // the status to that exception's message.
            var odgovor =  await _engin._esir.PresjekStanjaPrint();

            Console.WriteLine(odgovor.Poruka);
            status = odgovor.Poruka;
        }
        catch (Exception ex)
        {
            status = "Greška: " + ex.Message;
        }
        StateHasChanged();
    }
}
