/*
 * Settings page, routed at /settings, that loads two configuration models (the ESIR printer
 * settings and the translator settings), renders them as a Fluent UI form, and saves them back.
 * OnInitializedAsync fills configModel from ConfigSaveServis and turns enum and width values into
 * the strings the select boxes bind to. HandleValidSubmit reverses that mapping, saves both
 * models, and only if both saves report Valid passes them to the engine's Konfigurisi. The render
 * tree is built by hand in C#. Small helper methods emit text fields, checkboxes and selects, each
 * inside its own sequence region. The startup checkbox is separate: it registers or removes the
 * app at once through StartupServis, not on submit.
 */
using FiskalniPrevoditelj.Servisi;
using Microsoft.AspNetCore.Components;
using System.ComponentModel.DataAnnotations.Schema;
using EsirDriver.Modeli.esir;
using System.ComponentModel.DataAnnotations;
using FiskalniPrevoditelj.Modeli;
using EsirDriver.Modeli;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Reflection.Metadata;
using EsirDriver;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq.Expressions;
namespace FiskalniPrevoditelj.Components.Pages
{
    /// <summary>
    /// Blazor component built entirely in code: BuildRenderTree builds the form, the injected
    /// services load and persist configuration, and private string fields hold select-box state
    /// between load and submit.
    /// </summary>
    [Route("/settings")]
    public class Postavke : ComponentBase
    {
        FluentMenuButton operationModeButton = new FluentMenuButton();
        /// <summary>
        /// Both sub-models are created up front because Blazor renders the component at the first
        /// await in OnInitializedAsync, before the loaded models replace these instances. The
        /// bindings below read their properties during that render.
        /// </summary>
        private ConfigModel configModel = new ConfigModel()
        {
            EsirConfigModel = new EsirConfigModel(),
            PrevoditeljSettingModel = new PrevoditeljSettingModel()
        };
       

        #region Inejctables
        [Inject]
        IPrinterService printService { get; set; }
        [Inject]
        StartupServis? _startupServis { get; set; }

        [Inject]  IDialogService  _dialogService { get; set; } = null!;
        [Inject] private ConfigSaveServis _configServis { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private FiskalPrevoditeljToEsir _engin { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        #endregion
        /// <summary>
        /// Built from InvoiceType names because HandleValidSubmit parses the selected string back
        /// with Enum.TryParse. Any entry added here must match an enum member name.
        /// </summary>
        List<string> operationModeItems = new List<string> { InvoiceType.Normal.ToString() ,
                                                             InvoiceType.Test.ToString(),
                                                             InvoiceType.Proforma.ToString(),
                                                             InvoiceType.Training.ToString(), InvoiceType.Advance.ToString()};

        /// <summary>
        /// Same round-trip rule as operationModeItems, for ReceiptLayoutType.
        /// </summary>
        List<string> ReceiptLayoutList = new List<string> { ReceiptLayoutType.Full.ToString() , ReceiptLayoutType.Simple.ToString()};

        /// <summary>
        /// Same round-trip rule, for ReceptImageFormat.
        /// </summary>
        List<string> ReceptImageFormatList = new List<string> { ReceptImageFormat.filePDF.ToString(), ReceptImageFormat.PNG.ToString() };

        /// <summary>
        /// Index 0 stands for a 386 slip width and index 1 for 576. Load and submit compare against
        /// these exact strings, so editing the text changes both mappings together.
        /// </summary>
        List<string> widthOptions = new List<string> { "Uža traka(386)", "Šira traka(576)" };
        /// <summary>
        /// The next four strings are the UI-side copies of enum and width values in
        /// EsirConfigModel. They are filled in OnInitializedAsync and written back into the model
        /// only in HandleValidSubmit.
        /// </summary>
        private string odabraniModelRada;
        private string odabraniSlip;
        private string odabraniPrinter { get; set; }
        private string odabraniFormatRacuna;
        private string sirinaTrake;
        /// <summary>
        /// Filled from IPrinterService on initialization and used as the items of the
        /// external-printer select.
        /// </summary>
        private List<string> printeri { get; set; }

        private bool useMainExceptExternal { get; set; }

        private bool isStartupEnabled;
        /// <summary>
        /// The setter calls UpdateStartupSetting only when the value really changes, so re-binding
        /// the same value does not touch the startup registration. OnInitializedAsync writes the
        /// backing field directly, so loading the current state never triggers a registration call.
        /// </summary>
        private bool IsStartupEnabled
        {
            get => isStartupEnabled;
            set
            {
                if (isStartupEnabled != value)
                {
                    isStartupEnabled = value;
                    UpdateStartupSetting();
                }
            }
        }

        /// <summary>
        /// Root of the render tree: one EditForm bound to configModel whose valid submit calls
        /// HandleValidSubmit. The EditContext passed to ChildContent is ignored, and every render
        /// delegates to RenderFormContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", configModel);
            builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddComponentParameter(3, "FormName", "starship_fluent_entry");
            builder.AddComponentParameter(4, "style", "margin:2px;");
            builder.AddComponentParameter(5, "novalidate", true);
            // The cast wraps RenderFormContent as a RenderFragment<EditContext> so EditForm can
            // supply its context while this page does not use it.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits the validator, a toolbar with the submit button and validation summary, then a
        /// centered stack whose body is RenderSettings. DataAnnotationsValidator must sit inside
        /// the EditForm so the attributes on the models are checked before OnValidSubmit fires.
        /// </summary>
        private void RenderFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenComponent<FluentToolbar>(1);
            builder.AddComponentParameter(2, "id", "toolbar-fluent-components");
            // Sequence numbers inside this lambda start again at 0 because it is a separate
            // RenderFragment with its own builder.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<FluentButton>(0);
                // Submit type makes the button trigger EditForm validation and, if that passes,
                // HandleValidSubmit.
                toolbar.AddComponentParameter(1, "Type", ButtonType.Submit);
                toolbar.AddComponentParameter(2, "Appearance", Appearance.Accent);
                toolbar.AddComponentParameter(3, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Spasi postavke")));
                toolbar.CloseComponent();

                toolbar.OpenComponent<FluentValidationSummary>(4);
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentStack>(4);
            builder.AddComponentParameter(5, "Orientation", Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
            builder.AddComponentParameter(6, "Width", "100%");
            builder.AddComponentParameter(7, "HorizontalAlignment", Microsoft.FluentUI.AspNetCore.Components.HorizontalAlignment.Center);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentBodyContent>(0);
                stack.AddComponentParameter(1, "ChildContent", (RenderFragment)RenderSettings);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out all fields: translator settings on top, then a two-column grid with fiscal
        /// printer settings on the left and, only while renderReceiptImage is true, external
        /// printer settings on the right. Each field's ValueChanged writes straight into
        /// configModel or the selection fields. Because the callbacks are created with this as
        /// receiver, the page re-renders after each change. That is how ticking "Koristi eksterni
        /// printer" shows or hides the second column at once.
        /// </summary>
        private void RenderSettings(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Postavke prevoditalja</h3>");

            RenderTextField(builder, 1, "Čitamo HCP datoeke iz folrear (to_fp)",
                configModel.PrevoditeljSettingModel.PathInputFiles,
                value => configModel.PrevoditeljSettingModel.PathInputFiles = value,
                () => configModel.PrevoditeljSettingModel.PathInputFiles);
            RenderTextField(builder, 2, "Odgovaramo HCP datoeke u folder (from_fp)",
                configModel.PrevoditeljSettingModel.PathOutputFiles,
                value => configModel.PrevoditeljSettingModel.PathOutputFiles = value,
                () => configModel.PrevoditeljSettingModel.PathOutputFiles);

            // The folder polling interval in milliseconds, with the field's minimum set to 100.
            builder.OpenComponent<FluentNumberField<int>>(3);
            builder.AddComponentParameter(4, "Style", "width: 100%;");
            builder.AddComponentParameter(5, "Min", "100");
            builder.AddComponentParameter(6, "Label", "Čitaj folder svakih milisekunid ");
            builder.AddComponentParameter(7, "Value", configModel.PrevoditeljSettingModel.ReadFolderEvryMiliSec);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, value => configModel.PrevoditeljSettingModel.ReadFolderEvryMiliSec = value));
            // ValueExpression tells EditForm which model property this input belongs to, so
            // validation messages and field state attach to ReadFolderEvryMiliSec.
            builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<int>>)(() => configModel.PrevoditeljSettingModel.ReadFolderEvryMiliSec));
            builder.CloseComponent();

            RenderTextField(builder, 10, " Podrazumjevana šifrra skaldišat",
                configModel.PrevoditeljSettingModel.DefSklSifra,
                value => configModel.PrevoditeljSettingModel.DefSklSifra = value,
                () => configModel.PrevoditeljSettingModel.DefSklSifra);

            // The tax-rate field is written out in full instead of using RenderTextField because
            // it also needs length limits, Required, a leading icon and its own validation message
            // in the same div.
            builder.OpenElement(11, "div");
            builder.OpenComponent<FluentTextField>(12);
            builder.AddComponentParameter(13, "Maxlength", 10);
            builder.AddComponentParameter(14, "Minlength", 0);
            builder.AddComponentParameter(15, "Placeholder", "Podrazumjevana poreska stopa");
            builder.AddComponentParameter(16, "Label", "Poreska stopa u upotrebi");
            builder.AddComponentParameter(17, "Required", true);
            builder.AddComponentParameter(18, "Value", configModel.PrevoditeljSettingModel.PodrazumjevanaPoreskaStopa);
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => configModel.PrevoditeljSettingModel.PodrazumjevanaPoreskaStopa = value));
            builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => configModel.PrevoditeljSettingModel.PodrazumjevanaPoreskaStopa));
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.DocumentPercent>>(0);
                field.AddComponentParameter(1, "Value", new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.DocumentPercent());
                field.AddComponentParameter(2, "Color", Microsoft.FluentUI.AspNetCore.Components.Color.Neutral);
                // Slot "start" places the icon inside the text field before the input text.
                field.AddComponentParameter(3, "Slot", "start");
                field.CloseComponent();
            }));
            builder.CloseComponent();
            // For uses the same expression as the field's ValueExpression, so the message shows
            // errors for PodrazumjevanaPoreskaStopa.
            builder.OpenComponent<FluentValidationMessage<string>>(22);
            builder.AddComponentParameter(23, "For", (Expression<Func<string>>)(() => configModel.PrevoditeljSettingModel.PodrazumjevanaPoreskaStopa));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<FluentDivider>(24);
            builder.AddComponentParameter(25, "Style", "width:100%;");
            builder.AddComponentParameter(26, "Role", DividerRole.Presentation);
            builder.CloseComponent();
            builder.AddMarkupContent(27, "<br>");

            builder.OpenElement(28, "div");
            // Two equal columns: the fiscal printer div and the conditional external printer div
            // below are the grid's children.
            builder.AddAttribute(29, "style", "display: grid; grid-template-columns: 1fr 1fr; gap: 24px;");

            builder.OpenElement(30, "div");
            builder.AddMarkupContent(31, "<h3>Postavke fiskalnog printera</h3>");
            // Binds to odabraniModelRada, not to EsirConfigModel.OperationMode. The choice reaches
            // the model only on submit.
            RenderSelect(builder, 32, operationModeItems, "Način rada", odabraniModelRada,
                value => odabraniModelRada = value,
                () => odabraniModelRada);

            builder.OpenComponent<FluentNumberField<int>>(33);
            builder.AddComponentParameter(34, "Min", "1");
            builder.AddComponentParameter(35, "Step", "1");
            builder.AddComponentParameter(36, "Label", "HTTP request time out in sec");
            builder.AddComponentParameter(37, "Value", configModel.EsirConfigModel.TimeoutInSec);
            builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<int>(this, value => configModel.EsirConfigModel.TimeoutInSec = value));
            builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<int>>)(() => configModel.EsirConfigModel.TimeoutInSec));
            builder.CloseComponent();

            RenderTextField(builder, 40, "Api ključ",
                configModel.EsirConfigModel.apiKey,
                value => configModel.EsirConfigModel.apiKey = value,
                () => configModel.EsirConfigModel.apiKey);
            RenderTextField(builder, 41, "Web adresa EISR api-a",
                configModel.EsirConfigModel.webserverAddress,
                value => configModel.EsirConfigModel.webserverAddress = value,
                () => configModel.EsirConfigModel.webserverAddress);

            builder.OpenComponent<FluentNumberField<int>>(42);
            builder.AddComponentParameter(43, "Style", "width: 100%;");
            builder.AddComponentParameter(44, "Label", "Pin uređaja");
            builder.AddComponentParameter(45, "Value", configModel.EsirConfigModel.pin);
            builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<int>(this, value => configModel.EsirConfigModel.pin = value));
            builder.AddComponentParameter(47, "ValueExpression", (Expression<Func<int>>)(() => configModel.EsirConfigModel.pin));
            builder.CloseComponent();

            builder.AddMarkupContent(48, "<br>");
            RenderCheckbox(builder, 49, "Upaljen",
                configModel.PrevoditeljSettingModel.Enabled,
                value => configModel.PrevoditeljSettingModel.Enabled = value,
                () => configModel.PrevoditeljSettingModel.Enabled);
            builder.AddMarkupContent(50, "<br>");
            // Binds through IsStartupEnabled, so ticking this box registers or unregisters the app
            // immediately via UpdateStartupSetting, independent of the save button.
            RenderCheckbox(builder, 51, "Pokreni aplikciju prilikom paljenja Windows OS-a",
                IsStartupEnabled,
                value => IsStartupEnabled = value,
                () => IsStartupEnabled);
            builder.AddMarkupContent(52, "<br>");
            // This flag also decides whether the external printer section is rendered below.
            RenderCheckbox(builder, 53, "Koristi eksterni printer",
                configModel.EsirConfigModel.renderReceiptImage,
                value => configModel.EsirConfigModel.renderReceiptImage = value,
                () => configModel.EsirConfigModel.renderReceiptImage);
            builder.AddMarkupContent(54, "<br>");
            builder.CloseElement();

            // Rendered only when the external printer is enabled. The selections it holds stay in
            // the fields and the model even while hidden, and are saved either way.
            if (configModel.EsirConfigModel.renderReceiptImage)
            {
                builder.OpenElement(55, "div");
                builder.AddMarkupContent(56, "<h3>Postavke dodatnog printera</h3>");

                // Written out in full because it binds directly to EsirConfigModel.PrinterName and
                // takes the runtime printer list instead of a fixed list.
                builder.OpenComponent<FluentSelect<string>>(57);
                builder.AddComponentParameter(58, "Label", "Odaberi spoljašnji printer");
                builder.AddComponentParameter(59, "Items", printeri);
                builder.AddComponentParameter(60, "Id", "printeri-listbox");
                builder.AddComponentParameter(61, "Width", "300px");
                builder.AddComponentParameter(62, "Height", "100");
                builder.AddComponentParameter(63, "Placeholder", "Make a selection...");
                builder.AddComponentParameter(64, "Value", configModel.EsirConfigModel.PrinterName);
                builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => configModel.EsirConfigModel.PrinterName = value));
                builder.AddComponentParameter(66, "ValueExpression", (Expression<Func<string>>)(() => configModel.EsirConfigModel.PrinterName));
                builder.CloseComponent();

                RenderSelect(builder, 67, ReceiptLayoutList, "Odabiri slip", odabraniSlip,
                    value => odabraniSlip = value,
                    () => odabraniSlip);
                RenderSelect(builder, 68, ReceptImageFormatList, "Izbor formata slike računa", odabraniFormatRacuna,
                    value => odabraniFormatRacuna = value,
                    () => odabraniFormatRacuna);
                // The chosen width string is converted into a pixel width and font sizes only in
                // HandleValidSubmit.
                RenderSelect(builder, 69, widthOptions, "Izbor formata slike računa", sirinaTrake,
                    value => sirinaTrake = value,
                    () => sirinaTrake);
                builder.AddMarkupContent(70, "<br>\r\n<br>");
                RenderCheckbox(builder, 71, "Koristi glavni  printer (Kada eksterni stane)",
                    configModel.EsirConfigModel.UseMainPrinter,
                    value => configModel.EsirConfigModel.UseMainPrinter = value,
                    () => configModel.EsirConfigModel.UseMainPrinter);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Each helper wraps its component in OpenRegion(sequence), so the inner sequence numbers
        /// 0..n are scoped to that region. The same helper can then be called several times in one
        /// builder without sequence clashes, and the caller supplies one unique outer number per
        /// call.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FluentTextField>(0);
            builder.AddComponentParameter(1, "Style", "width: 100%;");
            builder.AddComponentParameter(2, "Label", label);
            builder.AddComponentParameter(3, "Value", value);
            // EventCallback created with this as receiver makes the page re-render after setValue
            // runs.
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(5, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderCheckbox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FluentCheckbox>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Value", value);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddComponentParameter(4, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Single-select string dropdown. Value, setter and expression must all refer to the same
        /// field so the displayed and stored selection stay in step.
        /// </summary>
        private void RenderSelect(RenderTreeBuilder builder, int sequence, List<string> items, string label, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FluentSelect<string>>(0);
            builder.AddComponentParameter(1, "Width", "300px");
            builder.AddComponentParameter(2, "Height", "100");
            builder.AddComponentParameter(3, "Items", items);
            builder.AddComponentParameter(4, "Label", label);
            builder.AddComponentParameter(5, "Multiple", false);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Acts on the new backing-field value set by the IsStartupEnabled setter: true adds the
        /// app to startup, false removes it.
        /// </summary>
        private void UpdateStartupSetting()
        {
            if (isStartupEnabled)
            {
               _startupServis.AddApplicationToStartup();
            }
            else
            {
                _startupServis.RemoveApplicationFromStartup();
            }
        }

        /// <summary>
        /// Load order: printer list, current startup state, both saved configs, then the select
        /// strings derived from the loaded ESIR config. Any exception stops the remaining steps and
        /// shows a warning toast. The fields not yet set keep their defaults, including the empty
        /// models created with configModel.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                printeri = printService.ListPrinters();
                isStartupEnabled = _startupServis.IsApplicationInStartup();
                configModel.EsirConfigModel = await _configServis.GetEsirConfg();
                configModel.PrevoditeljSettingModel = await _configServis.GetPrevoditeljConfg();
                // Enum values become their names, which match the entries in the option lists
                // above.
                odabraniModelRada = configModel.EsirConfigModel.OperationMode.ToString();
                odabraniSlip = configModel.EsirConfigModel.receiptLayout.ToString();
                odabraniFormatRacuna = configModel.EsirConfigModel.receiptImageFormat.ToString();
                sirinaTrake = configModel.EsirConfigModel.receiptSlipWidth.ToString();
                // Only an exact width of 386 selects the narrow option. Any other stored width,
                // for example 576 or 0, shows as the wide option.
                if (sirinaTrake == "386")
                {
                    sirinaTrake = widthOptions[0];
                }
                else
                {
                    sirinaTrake = widthOptions[1];

                }
                // Writes the executable path reported by StartupServis to the console output.
                Console.WriteLine(_startupServis.GetExecutablePath());
            }
            catch (Exception ex)
            {
                _toastService.ShowToast(ToastIntent.Warning, "Greška u učitavnju postavki ex " + ex.Message);
            }


        }

        /// <summary>
        /// Runs after EditForm validation passes. It copies the select strings back into
        /// EsirConfigModel, saves the ESIR config and then the translator config, each with its own
        /// toast, and runs the engine's Konfigurisi only when both saves are Valid. Both saves are
        /// attempted even if the first one fails. Exceptions from any step are caught, written to
        /// the console and shown as an error toast.
        /// </summary>
        private async void HandleValidSubmit()
        {
            try
            {
                
                InvoiceType tempType = InvoiceType.Normal;
                ReceiptLayoutType layouttipy = ReceiptLayoutType.Full;
                ReceptImageFormat format = ReceptImageFormat.PNG;
                
                // Parsing ignores case, matching the enum-name strings that OnInitializedAsync and
                // the option lists produce.
                Enum.TryParse<InvoiceType>(odabraniModelRada , true, out tempType);
                Enum.TryParse<ReceiptLayoutType>(odabraniSlip, true, out layouttipy);
                Enum.TryParse<ReceptImageFormat>(odabraniFormatRacuna, true, out format);
                configModel.EsirConfigModel.OperationMode = tempType;
                configModel.EsirConfigModel.receiptLayout = layouttipy;
                configModel.EsirConfigModel.receiptImageFormat = format;
                // Width mapping, the reverse of the load step: the narrow option gives width 386
                // with fonts 23 and 27. Anything else, including no selection, gives 576 with
                // fonts 25 and 30. So a config loaded with width 500 is shown as wide and saved
                // back as 576.
                if (sirinaTrake == widthOptions[0])
                {
                    configModel.EsirConfigModel.receiptSlipWidth = 386;
                    configModel.EsirConfigModel.receiptSlipFontSizeNormal = 23;
                    configModel.EsirConfigModel.receiptSlipFontSizeLarge = 27;
                }
                else
                {
                    configModel.EsirConfigModel.receiptSlipWidth = 576;
                    configModel.EsirConfigModel.receiptSlipFontSizeNormal = 25;
                    configModel.EsirConfigModel.receiptSlipFontSizeLarge = 30;

                }
                // PocoMsg carries Valid and Msg; Valid picks the toast intent and Msg is shown as
                // its text.
                PocoMsg configEsirSave = await _configServis.SetEsirConfg(configModel.EsirConfigModel);

                _toastService.ShowToast(
                    configEsirSave.Valid ? ToastIntent.Success : ToastIntent.Error ,
                    configEsirSave.Msg);
                PocoMsg configPrevoditeljSave = await _configServis.SetPrevoditeljConfg(configModel.PrevoditeljSettingModel);
                _toastService.ShowToast(
                    configPrevoditeljSave.Valid ? ToastIntent.Success : ToastIntent.Error,
                    configPrevoditeljSave.Msg);
                // Stops before reconfiguring the engine when either save failed, so Konfigurisi
                // only runs with settings that were both stored.
                if(!configPrevoditeljSave.Valid || !configEsirSave.Valid)
                {
                    return;
                }
                    // Hands both saved models to the engine. Its reply decides between a warning
                    // dialog and an info toast.
                    PorukaFiskalnogPrintera poruka = await _engin.Konfigurisi(configModel.EsirConfigModel ,  configModel.PrevoditeljSettingModel);
                // A reply that is an error, or that says work cannot continue, is shown as a
                // dialog the user must close. Otherwise its message appears as a passing info
                // toast.
                if(poruka.IsError || ! poruka.MozeNastaviti)
                {
                    await _dialogService.ShowWarningAsync(poruka.Poruka, "Proglem prilikom konfiguracije");
                } 
                else
                {
                    _toastService.ShowInfo(poruka.Poruka);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error saving data: " + ex.Message);
                _toastService.ShowToast(ToastIntent.Error, "Greška u spašavaanju postavki ex:" +  ex.Message);
            }

        }

    }
}
