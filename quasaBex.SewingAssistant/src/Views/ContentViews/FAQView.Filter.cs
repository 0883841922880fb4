/*
 * Tapping an FAQ filter makes that FAQ the only selected choice. It also outlines the Border
 * around fAQCollection at thickness 2, after resetting the previously outlined border to 0.1.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

using quasaBex.SewingAssistant.Models;

public partial class FAQView : ContentView
{
    FAQ? previousFilterChoice = null;


    private void OnFilterTapped(object sender, TappedEventArgs e)
    {

        if(borderCurrentBorder != null)
        {
            borderCurrentBorder.StrokeThickness = 0.1;
        }
        // The tap's parameter must be an FAQ, or the cast throws.
        var faq = ((FAQ)e.Parameter);

        borderCurrentBorder = PopulateFilterList(faq);

        borderCurrentBorder.StrokeThickness = 2;

    }

    public FAQ? CurrentNode => previousFilterChoice;
    Border? borderCurrentBorder = null;

    /// <summary>Makes the FAQ the filter choice, selected in the list, and returns the frame around the list.</summary>
    private Border PopulateFilterList(FAQ faq)
    {
        // Clearing the old choice before setting the new one keeps a single FAQ selected, and
        // tapping the same FAQ again leaves it selected.
        if (previousFilterChoice != null) previousFilterChoice.IsSelected = false;
        previousFilterChoice = faq;
        faq.IsSelected = true;
        Element frame = fAQCollection;
        while (frame is not Border) frame = frame.Parent;
        return (Border)frame;
    }
}
