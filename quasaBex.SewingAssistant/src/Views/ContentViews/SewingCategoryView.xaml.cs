/*
 * Shows sewing categories from a SewingTechniqueViewModel and turns taps on them into
 * SewingCategoryTapped events carrying the tapped CategoryDetail and an advanced flag.
 */
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public class SewingCategoryTappedEventArgs : EventArgs
{
    public bool IsAdvanced { get; }
    public CategoryDetail Category { get; }

    public SewingCategoryTappedEventArgs(bool isAdvanced, CategoryDetail category)
    {
        IsAdvanced = isAdvanced;
        Category = category;
    }
}

public partial class SewingCategoryView
{
    public event EventHandler<SewingCategoryTappedEventArgs>? SewingCategoryTapped;

    public SewingCategoryView(SewingTechniqueViewModel sewingTechniqueViewModel)
    {
        InitializeComponent();
        BindingContext = sewingTechniqueViewModel;
    }

    /// <summary>
    /// If nothing is subscribed, a tap raises nothing.
    /// </summary>
    void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Taps whose parameter is null or not a CategoryDetail are ignored.
        if (e.Parameter is not null and CategoryDetail cat)
        {
            // The string comparison is exact and case-sensitive, so "basic sewing" is flagged
            // advanced.
            if (cat.DefaultCategory == "Basic Sewing")
            {
                SewingCategoryTapped?.Invoke(this, new SewingCategoryTappedEventArgs(false, cat));
            }
            else
            {
                SewingCategoryTapped?.Invoke(this, new SewingCategoryTappedEventArgs(true, cat));
            }
        }
    }
}
