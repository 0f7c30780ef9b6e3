/*
 * Builds by hand a Blazor page at /counter that lets the user pick a printer, enter a scale and
 * base64 image text, and send them to the printer service, and that calls PresjekStanja,
 * PodizanjeGotovine and PresjekStanjaPrint on _engin._esir. Each input is two-way bound: its
 * ValueChanged callback writes the backing field, so handlers read what the user last entered.
 * Kesa is set only by the PresjekStanja button and is then passed to PodizanjeGotovine, so
 * clicking the buttons in that order matters. Print and device results go only to the console,
 * apart from the cash amount shown in the page.
 */
using EsirDriver;
using FiskalniPrevoditelj.Servisi;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace FiskalniPrevoditelj.Components.Pages;

[Route("/counter")]
public class Counter : ComponentBase
{
    /// <summary>
    /// Both injected services must be registered with the app's dependency injection, or the
    /// component cannot be created.
    /// </summary>
    [Inject] private FiskalPrevoditeljToEsir _engin { get; set; }
    [Inject] private IPrinterService printService { get; set; }

    /// <summary>
    /// Holds whatever text the user types into the text area, passed unchanged to PrintajSliku.
    /// </summary>
    private string base64Image { get; set; }
    /// <summary>
    /// Starts at 0 until the number field changes it, and is passed as the scale argument of
    /// PrintajSliku.
    /// </summary>
    private float scale { get; set; }
    /// <summary>
    /// Stays null until OnInitialized fills it from the printer service.
    /// </summary>
    private List<string> printeri { get; set; }
    /// <summary>
    /// Stays null until a printer is chosen in the select, and is passed to PrintajSliku as is.
    /// </summary>
    private string odabraniPrinter { get; set; }
    /// <summary>
    /// Starts at 0, so pressing the withdraw button before PresjekStanja passes 0 to
    /// PodizanjeGotovine.
    /// </summary>
    public decimal Kesa { get; set; } = 0;

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diffing can match frames between
    /// renders, and they must stay unique and increasing when markup is added.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>Counter</h1>\r\n\r\n\r\n");

        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentSelect<string>>(1);
        builder.AddComponentParameter(2, "Label", "Select a person");
        builder.AddComponentParameter(3, "Items", printeri);
        builder.AddComponentParameter(4, "Id", "people-listbox");
        builder.AddComponentParameter(5, "Width", "600px");
        builder.AddComponentParameter(6, "Height", "250px");
        builder.AddComponentParameter(7, "Placeholder", "Make a selection...");
        builder.AddComponentParameter(8, "Value", odabraniPrinter);
        builder.AddComponentParameter(9, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => odabraniPrinter = value));
        // Gives the select the bound field as an expression, which Blazor input components use to
        // identify the field for forms and validation.
        builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => odabraniPrinter));
        // Value and SelectedOption both carry the same field, and both change callbacks write it,
        // so either event keeps the selection in step.
        builder.AddComponentParameter(11, "SelectedOption", odabraniPrinter);
        builder.AddComponentParameter(12, "SelectedOptionChanged",
            EventCallback.Factory.Create<string>(this, value => odabraniPrinter = value));
        builder.CloseComponent();

        builder.AddMarkupContent(13, "\r\n\r\n\r\n\r\n\r\n");

        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "role", "status");
        builder.AddContent(16, "Current count: ");
        builder.AddContent(17, currentCount);
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n\r\n");

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "btn btn-primary");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementCount));
        builder.AddContent(22, "Click me");
        builder.CloseElement();

        builder.AddMarkupContent(23, "\r\n<hr>\r\n");

        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentNumberField<float>>(24);
        builder.AddComponentParameter(25, "Label", "Scale");
        builder.AddComponentParameter(26, "Value", scale);
        builder.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<float>(this, value => scale = value));
        builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<float>>)(() => scale));
        builder.CloseComponent();

        builder.AddMarkupContent(29, "\r\n<hr>\r\n");

        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentTextArea>(30);
        builder.AddComponentParameter(31, "Label", "With label:");
        builder.AddComponentParameter(32, "Value", base64Image);
        builder.AddComponentParameter(33, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => base64Image = value));
        builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => base64Image));
        builder.CloseComponent();

        builder.AddMarkupContent(35, "\r\n\r\n<hr>\r\n");

        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "class", "btn btn-primary");
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, printPdf));
        builder.AddContent(39, "Print pdf");
        builder.CloseElement();

        builder.AddMarkupContent(40, "\r\n<hr>\r\n");

        builder.OpenElement(41, "button");
        builder.AddAttribute(42, "class", "btn btn-primary");
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, presjekStanja));
        builder.AddContent(44, "Presjek stanja");
        builder.CloseElement();

        builder.AddMarkupContent(45, "\r\n<hr>\r\n");

        builder.OpenElement(46, "span");
        builder.AddContent(47, "U kasi je kesa: ");
        // Shows two decimals, e.g. a Kesa of 12.5 renders as 12.50.
        builder.AddContent(48, Kesa.ToString("0.00"));
        builder.CloseElement();

        builder.AddMarkupContent(49, "\r\n<hr>\r\n");

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "class", "btn btn-primary");
        builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, withdraw));
        builder.AddContent(53, "Izbaci gotovinu ");
        builder.CloseElement();

        builder.AddMarkupContent(54, "\r\n<hr>\r\n");

        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "class", "btn btn-primary");
        builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, presjekStanjaPrint));
        builder.AddContent(58, "Presjek stanja print ");
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Runs once before the first render, so the select already has its items when it is first
        // built.
        printeri = printService.ListPrinters();
    }

    private int currentCount = 0;

    private KeyValuePair<string, int> odabraniPar = new();

    private void IncrementCount()
    {
        currentCount++;
    }
    private void OnOpenWindowClicked()
    {
        var window = new Window
        {
            Page = new NewPage1("Meow~")
        };
        Application.Current.OpenWindow(window);
    }

    private void printPdf()
    {
        // PrintajSliku returns a bool, and the only sign of it is the console line, as the page
        // does not change.
        Console.WriteLine(printService.PrintajSliku(base64Image, odabraniPrinter, scale) ? "Pdf isprintan" : "Pdf nije isprintan");
    }

    /// <summary>
    /// Passed to the event callback as a plain void method, so Blazor's automatic re-render happens
    /// at the first await, before the result arrives, which is why StateHasChanged is called
    /// afterwards.
    /// </summary>
    private async void presjekStanja()
    {
        // Only totalCash of the result is kept, and it replaces any earlier Kesa.
        this.Kesa = (await _engin._esir.PresjekStanja()).totalCash;
        this.StateHasChanged();
    }
    private async void withdraw()
    {
        // Withdraws the amount last read by PresjekStanja, without refreshing Kesa afterwards.
        Console.WriteLine((await _engin._esir.PodizanjeGotovine(this.Kesa)).Poruka);
        this.StateHasChanged();
    }
    private async void presjekStanjaPrint()
    {
        Console.WriteLine((await _engin._esir.PresjekStanjaPrint()).Poruka);
        this.StateHasChanged();
    }
}
