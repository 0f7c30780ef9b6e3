/*
 * Hosts a page with a service toolbar and a grid of recent printer messages. On first load it may
 * check for and apply an app update, then subscribes to the translator engine's messages, loads
 * the saved ESIR and translator settings and configures the engine with them. Incoming messages at
 * or above the chosen log level go into a small buffer that the grid reads newest first. The
 * toolbar starts, stops or reconfigures the engine with the loaded settings, and picks the log
 * level. Disposal detaches the message handler.
 */
using EsirDriver;
using EsirDriver.Modeli;
using EsirDriver.Modeli.esir;
using FiskalniPrevoditelj.Servisi;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Velopack;
using Velopack.Locators;

namespace FiskalniPrevoditelj.Components.Pages
{
    [Route("/")]
    public class Home : ComponentBase, IDisposable
    {
        [Inject]
        StateServis _stateServis { get; set; }

        [Inject]
        IDialogService _dialogService { get; set; }

        [Inject]
        ConfigSaveServis _configServis { get; set; }
        [Inject]
        IToastService _toastService { get; set; }

        /// <summary>
        /// Starts as an empty model so the toolbar's reconfigure button has a non-null argument
        /// before the saved settings load; OnInitializedAsync then replaces it.
        /// </summary>
        EsirConfigModel esirConfigModel { get; set; } = new EsirConfigModel();
        PrevoditeljSettingModel prevoditeljSettingModel { get; set; } = new PrevoditeljSettingModel();

        [Inject]
        private FiskalPrevoditeljToEsir _engin { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Minimum level a message needs to enter the grid; changing it only affects messages that
        /// arrive later, not ones already buffered.
        /// </summary>
        private LogLevel logLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// Numeric enum value as text mapped to the level name. It stays null until
        /// OnInitializedAsync fills it, so the menu button has no items before then.
        /// </summary>
        private Dictionary<string,string> logLevelItems;

        /// <summary>
        /// Holds the messages shown in the grid and is created with a size of 20; new entries are
        /// appended at the end.
        /// </summary>
        SlidingBuffer<PorukaFiskalnogPrintera> buferListe = new SlidingBuffer<PorukaFiskalnogPrintera>(20);

        /// <summary>
        /// Reverses the buffer's enumeration order so the most recently added message is the first
        /// grid row.
        /// </summary>
        public IQueryable<PorukaFiskalnogPrintera> data => buferListe.AsEnumerable().Reverse().AsQueryable();

        FluentDataGrid<PorukaFiskalnogPrintera> gridPoruka;

        /// <summary>
        /// Replaced by the rendered component through the reference capture in BuildRenderTree.
        /// </summary>
        FluentMenuButton menubutton = new FluentMenuButton();

        /// <summary>
        /// The sequence numbers passed to each builder call are fixed literals so the renderer can
        /// match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style></style>\r\n");
            builder.OpenComponent<FluentToolbar>(1);
            builder.AddComponentParameter(2, "id", "toolbar-fluent-components");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<FluentButton>(4);
                toolbar.AddComponentParameter(5, "Appearance", Appearance.Accent);
                toolbar.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _engin.Start()));
                toolbar.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, "Pokreni servis")));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(9, "\r\n    ");

                toolbar.OpenComponent<FluentButton>(10);
                toolbar.AddComponentParameter(11, "Appearance", Appearance.Stealth);
                toolbar.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _engin.Stop()));
                toolbar.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, "Zaustavi server")));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(15, "\r\n    ");

                toolbar.OpenComponent<FluentButton>(16);
                toolbar.AddComponentParameter(17, "Appearance", Appearance.Stealth);
                toolbar.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _engin.Konfigurisi(esirConfigModel, prevoditeljSettingModel)));
                toolbar.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(20, "Rekonfiguriši")));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(21, "\r\n    \r\n    ");

                toolbar.OpenComponent<FluentMenuButton>(22);
                // The label is rebuilt on each render, so it reflects the level set by
                // HandleOnMenuChanged after the menu callback triggers a re-render.
                toolbar.AddComponentParameter(23, "Text", "Log level " + logLevel.ToString());
                toolbar.AddComponentParameter(24, "Items", logLevelItems);
                toolbar.AddComponentParameter(25, "OnMenuChanged", EventCallback.Factory.Create<MenuChangeEventArgs>(this, HandleOnMenuChanged));
                toolbar.AddComponentReferenceCapture(26, value => menubutton = (FluentMenuButton)value);
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\r\n");

            builder.OpenComponent<FluentDataGrid<PorukaFiskalnogPrintera>>(28);
            builder.AddComponentParameter(29, "Items", data);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<PropertyColumn<PorukaFiskalnogPrintera, string>>(31);
                columns.AddComponentParameter(32, "Property", (Expression<Func<PorukaFiskalnogPrintera, string>>)(p => p.Poruka));
                columns.AddComponentParameter(33, "Sortable", true);
                columns.CloseComponent();
                columns.AddMarkupContent(34, "\r\n    ");

                columns.OpenComponent<PropertyColumn<PorukaFiskalnogPrintera, LogLevel>>(35);
                columns.AddComponentParameter(36, "Property", (Expression<Func<PorukaFiskalnogPrintera, LogLevel>>)(p => p.LogLevel));
                columns.AddComponentParameter(37, "Width", "150px");
                columns.AddComponentParameter(38, "Sortable", true);
                columns.CloseComponent();
            }));
            // gridPoruka stays null until this capture runs after the first render;
            // Servis_MessageReceived guards against that.
            builder.AddComponentReferenceCapture(39, value => gridPoruka = (FluentDataGrid<PorukaFiskalnogPrintera>)value);
            builder.CloseComponent();
        }

        private async Task UpdateMyApp()
        {
            try
            {
                // Clears the flag before any network call, so a failed check or a repeated
                // initialization does not start another update attempt.
                if (_stateServis.FirstRun)
                {
                    _stateServis.FirstRun = false;// prvo resetuj da se ne petlja

                    var mgr = new UpdateManager("https://updates.example/");
                    var newVersion = await mgr.CheckForUpdatesAsync();

                    // A null result from CheckForUpdatesAsync means no newer release exists, and
                    // the page continues with the current version.
                    if (newVersion == null)
                        return; // no update available

                    _toastService.ShowInfo($"Našli smo novu verziu app {newVersion?.BaseRelease?.Version.Release ?? "x.x.x"} istu pokušavamo preuzeti");
                    await mgr.DownloadUpdatesAsync(newVersion);

                    _toastService.ShowInfo($"Instalriamo novu verziju aplikcije molimo vas za stpljenje {newVersion?.TargetFullRelease?.Version.Release ?? "x.x.x"}");
                    // Applies the downloaded update and restarts the process, so nothing after
                    // this call is expected to run.
                    mgr.ApplyUpdatesAndRestart(newVersion);
                }
            }
            catch (Exception com_er)
            {
                // Update failures only produce a warning, so OnInitializedAsync still goes on to
                // load settings and configure the engine.
                _toastService.ShowWarning($"Nismo se uspijeli ažuriari sa greškom:{com_er.Message}");
            }
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {

                string t_verzija = "4.6.2";

                _toastService.ShowInfo($"App upaljena sa verzijom {t_verzija} ");
                // Runs before the handler is attached and the settings are loaded; if an update is
                // applied, the restart happens before the engine is configured.
                await UpdateMyApp();  // ovo osvježava app na zadnju verziju
                logLevelItems = GetLogLevels();
                // Attached before Konfigurisi so that messages raised while the engine is being
                // configured already reach the grid.
                _engin.MessageReceived += Servis_MessageReceived;

                buferListe.Add(new PorukaFiskalnogPrintera()
                {
                    IsError = false,
                    MozeNastaviti = true,
                    LogLevel = LogLevel.Info,
                    Poruka = $"Upalio smo app na ver {t_verzija} "
                });

                // Both models replace the defaults and are the same instances the reconfigure
                // button later passes to the engine. If loading throws, the defaults stay in place
                // and only an error toast appears.
                esirConfigModel = await _configServis.GetEsirConfg();
                prevoditeljSettingModel = await _configServis.GetPrevoditeljConfg();

                await _engin.Konfigurisi(esirConfigModel, prevoditeljSettingModel);
            }
            catch (Exception er)
            {
                _toastService.ShowError($"Greška u inicijalizaiji sa ex:{er.Message}");
            }
        }

        /// <summary>
        /// The event can fire from outside the renderer's context, so the grid refresh is
        /// marshalled through InvokeAsync. A null message is ignored.
        /// </summary>
        public async void Servis_MessageReceived(object sender, PorukaFiskalnogPrintera e)
        {
            // ovdje dodaj samo poruke koje su višeg level 
            if (e != null)
            {
                // Example: with logLevel at Info, a message at a lower level is dropped, while one
                // at Info or higher is buffered and shown.
                if (e.LogLevel >= logLevel)
                {
                    buferListe.Add(e);
                    // Before the first render gridPoruka is null, so a completed task is returned
                    // instead of refreshing.
                    await InvokeAsync(() => gridPoruka?.RefreshDataAsync() ?? Task.CompletedTask);
                }
            }
        }
        /// <summary>
        /// Requests the last receipt as a PDF and opens it in a separate app window. A null result
        /// makes messages empty, so it takes the error path before the PDF field is read.
        /// </summary>
        private async Task ZadnjiRacun()
        {
            // Fetch the last invoice using the engine
            var result = await _engin._esir.LastInvoice(false, ReceiptLayoutType.REGULAR, ReceptImageFormat.PDF, true);

            // Check if the result is valid
            if (!(result?.messages ?? "").Contains("Успешно"))
            {
                await _dialogService.ShowErrorAsync($"Nismo dobili zanji račun ESIRa sa porukamam {result?.messages}");
                return;
            }

          // result is non-null here because a null result was already caught by the messages check
          // above.
          Window newWindow = new Window {Page = new NewPage1(result.invoiceImagePdfBase64)};
          Application.Current.OpenWindow(newWindow);

            Console.WriteLine(result?.tin ?? "tin");
        }

        private async void SpasiSettingsZaEnable(bool args)
        {
            // Updates the in-memory model first so the persisted settings and the model passed to
            // Konfigurisi stay the same.
            prevoditeljSettingModel.Enabled = args;
            await _configServis.SetPrevoditeljConfg(prevoditeljSettingModel);
        }

        private void HandleOnMenuChanged(MenuChangeEventArgs args)
        {
            // Menu values are numeric strings, for example "2", and Enum.TryParse accepts numeric
            // text, so it yields the level with that underlying value. Text that does not parse
            // leaves the current level unchanged.
            if (Enum.TryParse<LogLevel>(args.Value, out var result))
            {
                logLevel = result;
            }
        }
        private Dictionary<string, string> GetLogLevels()
        {
            var dictionary = new Dictionary<string, string>();

            // Each enum member becomes one entry. Members that share an underlying value end up
            // under one key, and the last one enumerated wins.
            foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
            {
                dictionary[((int)level).ToString()] = level.ToString(); // Adding key (int value) and value (string) to dictionary
            }

            return dictionary;
        }

        protected override void OnInitialized()
        {
        }

        public void Dispose()
        {
            // Detaches the handler so the engine's event no longer holds a reference to this
            // disposed page and cannot call into it.
            _engin.MessageReceived -= Servis_MessageReceived;
        }
    }
}
