using System.Text;
using System.Xml.Linq;
using Bunit;
using EsirDriver;
using EsirDriver.Modeli;
using FiskalniPrevoditelj.Components;
using FiskalniPrevoditelj.Servisi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;

namespace FiskalniPrevoditelj.Tests
{
    /// <summary>
    /// One test's world: the ESIR stand-in on 127.0.0.1, temp to_fp and from_fp folders and the settings
    /// that point at them.
    /// </summary>
    public sealed class Okruzenje : IAsyncDisposable
    {
        public const string DvijeStavke = "<?xml version=\"1.0\" encoding=\"windows-1250\"?>\n<RECEIPT>\n"
            + "<DATA BCR=\"1001\" VAT=\"2\" MES=\"0\" DEP=\"1\" DSC=\"Kafa\" PRC=\"2.50\" AMN=\"2.000\"/>\n"
            + "<DATA BCR=\"1002\" VAT=\"2\" MES=\"0\" DEP=\"1\" DSC=\"Čokolada\" PRC=\"3.00\" AMN=\"1.000\"/>\n</RECEIPT>\n";

        public static readonly TimeSpan Rok = TimeSpan.FromSeconds(10);

        private readonly WebApplication _esirStub;
        public string Folder { get; } = Directory.CreateTempSubdirectory("fp").FullName;
        public string Ulaz => Path.Combine(Folder, "to_fp");
        public string Izlaz => Path.Combine(Folder, "from_fp");
        public EsirConfigModel EsirConfig { get; }
        public PrevoditeljSettingModel Postavke { get; }
        public List<PorukaFiskalnogPrintera> Poruke { get; } = new();

        static Okruzenje() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        private Okruzenje(WebApplication esirStub, string adresa)
        {
            _esirStub = esirStub;
            Directory.CreateDirectory(Ulaz);
            Directory.CreateDirectory(Izlaz);
            EsirConfig = new EsirConfigModel { webserverAddress = adresa, apiKey = "kljuc", pin = 1234, TimeoutInSec = 5 };
            Postavke = new PrevoditeljSettingModel
            {
                PathInputFiles = Ulaz, PathOutputFiles = Izlaz, ReadFolderEvryMiliSec = 100,
                PodrazumjevanaPoreskaStopa = "E", Enabled = true
            };
        }

        public static async Task<Okruzenje> Napravi()
        {
            WebApplication esir = EsirStub.EsirServer.Napravi(["--urls=http://127.0.0.1:0", "--ApiKey=kljuc", "--Pin=1234"]);
            await esir.StartAsync();
            return new Okruzenje(esir, esir.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
        }

        /// <summary>
        /// The engine as the program makes it, configured, its messages collected in Poruke.
        /// </summary>
        public async Task<FiskalPrevoditeljToEsir> Engine()
        {
            var engine = new FiskalPrevoditeljToEsir(new PrinterService());
            engine.MessageReceived += (_, poruka) => { lock (Poruke) Poruke.Add(poruka); };
            Assert.False((await engine.Konfigurisi(EsirConfig, Postavke)).IsError);
            return engine;
        }

        /// <summary>
        /// Saves this test's settings through the program's ConfigSaveServis, as Postavke does.
        /// </summary>
        public async Task<ConfigSaveServis> SpasiPostavke(BunitContext ctx)
        {
            var konfig = ctx.Services.GetRequiredService<ConfigSaveServis>();
            await konfig.SetEsirConfg(EsirConfig);
            await konfig.SetPrevoditeljConfg(Postavke);
            return konfig;
        }

        /// <summary>
        /// The program's engine, configured, after it has issued one receipt.
        /// </summary>
        public async Task<FiskalPrevoditeljToEsir> SaRacunom(BunitContext ctx)
        {
            var engine = ctx.Services.GetRequiredService<FiskalPrevoditeljToEsir>();
            await engine.Konfigurisi(EsirConfig, Postavke);
            engine.Start();
            await Odgovor("r1.xml");
            engine.Stop();
            return engine;
        }

        public void Racun(string ime, string sadrzaj = DvijeStavke) =>
            File.WriteAllText(Path.Combine(Ulaz, ime), sadrzaj, Encoding.GetEncoding(1250));

        /// <summary>
        /// Drops the receipt and waits for the engine's answer to it.
        /// </summary>
        public async Task<XElement> Odgovor(string ime, string sadrzaj = DvijeStavke)
        {
            Racun(ime, sadrzaj);
            string odgovor = Path.Combine(Izlaz, ime);
            await Cekaj(() => File.Exists(odgovor) && !File.Exists(Path.Combine(Ulaz, ime)));
            return XElement.Load(odgovor);
        }

        public PorukaFiskalnogPrintera Poruka(string tekst)
        {
            lock (Poruke) return Poruke.LastOrDefault(p => p.Poruka.Contains(tekst));
        }

        public static async Task Cekaj(Func<bool> uslov)
        {
            for (int i = 0; i < 100 && !uslov(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(uslov());
        }

        /// <summary>
        /// A printer of the spooler stand-in: a folder in WINSPOOL_DIR, set before the tests start.
        /// </summary>
        public static string Printer(string ime)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR")
                ?? throw new InvalidOperationException("WINSPOOL_DIR is not set"), ime);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A bunit context with the program's services, its settings in this test's folder.
        /// </summary>
        public BunitContext Stranice()
        {
            var ctx = new BunitContext();
            ctx.JSInterop.Mode = JSRuntimeMode.Loose;
            ctx.Services.AddFluentUIComponents();
            ctx.Services.AddSingleton<StateServis>();
            ctx.Services.AddSingleton(new ConfigSaveServis(Folder));
            ctx.Services.AddSingleton<StartupServis>();
            ctx.Services.AddSingleton<IPrinterService, PrinterService>();
            ctx.Services.AddSingleton<FiskalPrevoditeljToEsir>();
            return ctx;
        }

        /// <summary>
        /// The page inside MainLayout, with its toast, dialog and menu providers, as the program shows it.
        /// </summary>
        public static IRenderedComponent<MainLayout> UOkviru<T>(BunitContext ctx) where T : Microsoft.AspNetCore.Components.IComponent =>
            ctx.Render<MainLayout>(p => p.Add(l => l.Body, b => { b.OpenComponent<T>(0); b.CloseComponent(); }));

        public async ValueTask DisposeAsync()
        {
            await _esirStub.DisposeAsync();
            Directory.Delete(Folder, true);
        }
    }
}
