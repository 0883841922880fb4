/*
 * Filters what is typed into the numeric entries of a PDF-insert options view and writes the
 * filtered text back to the sending Entry, which raises TextChanged again with text that is
 * already filtered.
 */
namespace Cyvarix.Crafting.Views.InsertImageWizard;

using System;
using System.Linq;
using Microsoft.Maui.Controls;

public partial class InsertPDFOptions : ContentView
{
    public InsertPDFOptions()
    {
        this.InitializeComponent();

        this.Loaded += this.InsertImageMainOptions_Loaded;
    }

    private void InsertImageMainOptions_Loaded(object? sender, EventArgs e)
    {
    }

    private void SizeEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is Entry entry && !string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            string cleanedText = new string(e.NewTextValue.Where(c => char.IsDigit(c) || c == ',' || c == '-' || c == ' ').ToArray());

            // Only a lone "0" clears the entry; "05" or "0,3" stay as typed.
            if (cleanedText.StartsWith("0") && cleanedText.Length == 1)
            {
                entry.Text = string.Empty;
                return;
            }

            // Writing only when filtering removed characters lets the re-raised event end without
            // another write.
            if (cleanedText != e.NewTextValue)
            {
                entry.Text = cleanedText;
            }
        }
    }

    private void PageEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is Entry entry)
        {
            string input = new string(e.NewTextValue.Where(char.IsDigit).ToArray());

            // For example, "a12" becomes "12", while "0" or input with no digits clears the field.
            if (!string.IsNullOrEmpty(input) && input != "0")
            {
                entry.Text = input;
            }
            else
            {
                entry.Text = string.Empty;
            }
        }
    }
}
