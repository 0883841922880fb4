/*
 * Filters text typed into this view's entries and writes the cleaned value back: size entries keep
 * digits, commas, hyphens and spaces, page entries keep digits only, and both blank a lone zero.
 */
namespace EmbroideryApp.Views.InsertImageWizard;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls;
using System;
using System.Linq;

public partial class InsertPDFOptions : ContentView
{
    public InsertPDFOptions()
	{
		InitializeComponent();
        Loaded += InsertImageMainOptions_Loaded;
    }

    private void InsertImageMainOptions_Loaded(object sender, EventArgs e)
    {
    }

    private void SizeEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is Entry entry && !string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            // Allow digits, comma, hyphen and space
            string cleanedText = new(e.NewTextValue.Where(c => Char.IsDigit(c) || c == ',' || c == '-' || c == ' ').ToArray());

            // Reject a lone zero
            if (cleanedText.StartsWith("0") && cleanedText.Length == 1)
            {
                entry.Text = string.Empty; // Clear out invalid input
            }
            else if (cleanedText != e.NewTextValue)
            {
                // The assignment raises TextChanged again, but that pass sees unchanged text and
                // stops.
                entry.Text = cleanedText; // Update only if it changed
            }
        }
    }

    private void PageEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is Entry entry)
        {
            string cleanedText = new(e.NewTextValue.Where(Char.IsDigit).ToArray());
            // For example, "p12" becomes "12", while "0" or "abc" becomes empty.
            if(!String.IsNullOrEmpty(cleanedText) && cleanedText != "0")
            {
                entry.Text = cleanedText;
            }
            else
            {
                entry.Text = string.Empty;
            }
        }
    }
}
