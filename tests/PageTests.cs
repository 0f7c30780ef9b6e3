using Bunit;
using EsirDriver;
using FiskalniPrevoditelj.Components;
using FiskalniPrevoditelj.Components.Pages;
using FiskalniPrevoditelj.Servisi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Reflection;

namespace FiskalniPrevoditelj.Tests
{
    public class PageTests
    {
        [Fact]
        public async Task HomePokreniServisDonosiPorukeUGridIFiltrira()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            await o.SpasiPostavke(ctx);
            var home = Okruzenje.UOkviru<Home>(ctx);
            // Home reads the settings saved above, and its ready message must appear before the
            // start button is pressed.
            home.WaitForAssertion(() => Assert.Contains("je spreman", home.Markup), Okruzenje.Rok);

            home.FindAll("fluent-button").First(b => b.TextContent.Contains("Pokreni servis")).Click();
            o.Racun("r1.xml");
            home.WaitForAssertion(() => Assert.Contains("r1.xml: izdat račun", home.Markup), Okruzenje.Rok);

            home.FindAll("fluent-button").First(b => b.TextContent.Contains("Log level")).Click();
            // Choosing Error in the log-level menu must hide lower levels. The successful r2.xml
            // gives an Info message that must stay hidden, while the broken r3.xml gives an Error
            // that must show.
            await home.FindAll("fluent-menu").Single().TriggerEventAsync("onmenuchange", new MenuChangeEventArgs { Id = "3", Value = "Error" });
            await o.Odgovor("r2.xml");
            o.Racun("r3.xml", "<RECEIPT><DATA");
            // r2's answer file exists before r3 is dropped, so r2's message was already raised by
            // the time r3's appears.
            home.WaitForAssertion(() => Assert.Contains("r3.xml", home.Markup), Okruzenje.Rok);
            var engine = ctx.Services.GetRequiredService<FiskalPrevoditeljToEsir>();
            engine.Stop();
            Assert.DoesNotContain("r2.xml", home.Markup);

            // Swapping the body for Weather disposes Home, after which the engine's
            // MessageReceived backing field must be null, so Home's handler was removed.
            home.Render(p => p.Add(l => l.Body, b => { b.OpenComponent<Weather>(0); b.CloseComponent(); }));
            Assert.Null(typeof(FiskalPrevoditeljToEsir).GetField("MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine));
        }

        [Fact]
        public async Task PostavkeUcitajuISpasePostavkeAliNePraznuPoreskuStopu()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            var konfig = await o.SpasiPostavke(ctx);
            var postavke = Okruzenje.UOkviru<Postavke>(ctx);
            postavke.WaitForAssertion(() => Assert.Contains(o.Ulaz, postavke.Markup), Okruzenje.Rok);

            // Field 0 is the input folder. Success is read from prevoditelj.json, which
            // ConfigSaveServis writes into this test's folder.
            postavke.FindAll("fluent-text-field")[0].Change("/drugi/to_fp");
            postavke.Find("form").Submit();
            await Okruzenje.Cekaj(() => File.ReadAllText(Path.Combine(o.Folder, "prevoditelj.json")).Contains("/drugi/to_fp"));

            // Field 3 holds the tax label in use. Submitting it empty must show the validation
            // message and leave the saved label E unchanged.
            postavke.FindAll("fluent-text-field")[3].Change("");
            postavke.Find("form").Submit();
            postavke.WaitForAssertion(() => Assert.Contains("Poreska stopa u upotrebi je obavezna", postavke.Markup), Okruzenje.Rok);
            Assert.Equal("E", (await konfig.GetPrevoditeljConfg()).PodrazumjevanaPoreskaStopa);
        }

        [Fact]
        public async Task PokretanjeSaWindowsomDodajeIUklanjaStavku()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            var startup = ctx.Services.GetRequiredService<StartupServis>();
            // The startup script lives in the real user's Startup folder, not the temp folder, so
            // it is removed first to start from a known state.
            startup.RemoveApplicationFromStartup();
            var postavke = ctx.Render<Postavke>();
            var kvacica = () => postavke.FindAll("fluent-checkbox").First(c => c.OuterHtml.Contains("Windows OS"));

            await kvacica().TriggerEventAsync("oncheckedchange", new CheckboxChangeEventArgs { Checked = true });
            Assert.True(startup.IsApplicationInStartup());
            await kvacica().TriggerEventAsync("oncheckedchange", new CheckboxChangeEventArgs { Checked = false });
            Assert.False(startup.IsApplicationInStartup());
        }

        [Fact]
        public async Task CounterPresjekStanjaIIzbaciGotovinu()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            var engine = await o.SaRacunom(ctx);
            var counter = ctx.Render<Counter>();

            counter.FindAll("button").First(b => b.TextContent == "Presjek stanja").Click();
            // 8.00 is formatted with the current culture, so the check holds whatever the decimal
            // separator is.
            counter.WaitForAssertion(() => Assert.Contains(8.00m.ToString("0.00"), counter.Find("span").TextContent), Okruzenje.Rok);
            counter.FindAll("button").First(b => b.TextContent.StartsWith("Izbaci gotovinu")).Click();
            await Okruzenje.Cekaj(() => engine._esir.PresjekStanja().Result.totalCash == 0);
        }

        [Fact]
        public async Task RacunViewPokazujeZadnjiRacunKaoPdf()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            var engine = await o.SaRacunom(ctx);

            var racun = ctx.Render<RacunView>();

            // JVBER is how base64 of %PDF begins, so the iframe source must be an inline PDF data
            // URL.
            racun.WaitForAssertion(() => Assert.StartsWith("data:application/pdf;base64,JVBER", racun.Find("iframe").GetAttribute("src")), Okruzenje.Rok);
        }

        [Fact]
        public async Task WeatherPrintaRacunNaStarPrinter()
        {
            await using Okruzenje o = await Okruzenje.Napravi();
            using var ctx = o.Stranice();
            // Under WINSPOOL_DIR each printer is a folder and each job a file in it, so deleting
            // the folder makes this printer unknown until Printer recreates it.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR"), "Star TSP100 Cutter (TSP143)");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            var weather = ctx.Render<Weather>();
            var print = () => weather.FindAll("button").First(b => b.TextContent == "Klikni za Print").Click();

            weather.FindAll("button").First(b => b.TextContent == "Presjek").Click();
            weather.WaitForAssertion(() => Assert.Contains("Status: ESIR nije dostupan", weather.Markup), Okruzenje.Rok);

            print();
            Assert.Contains("Greška pri slanju na printer.", weather.Markup);

            Okruzenje.Printer("Star TSP100 Cutter (TSP143)");
            // Once Printer creates the folder, the job must be its single file, with the ESC E
            // sequence right before the shop name.
            print();
            Assert.Contains("Račun isprintan!", weather.Markup);
            string posao = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Directory.GetFiles(folder).Single()));
            Assert.Contains("\x1B" + "E" + "MOJA RADNJA d.o.o.", posao);
            Assert.Contains("UKUPNO:", posao);
        }
    }
}
