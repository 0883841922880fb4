using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views.Controls;
using quasaBex.App.Shared.Models;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[ContentProperty(nameof(Content))]
public partial class CraftingEmptyCanvas : ContentPage
{
    #region Attributes
    // Necessary to flush the toolbar icons of the page
    new Microsoft.Maui.Controls.Button ToolbarItemHelp;
    #endregion

    #region Constructor and Overrides
    public CraftingEmptyCanvas()
	{

        InitializeComponent();

        #if WINDOWS
        ToolbarItemHelp = new MR.Gestures.Button()
        {
            MinimumHeightRequest = 48,
            MinimumWidthRequest = 48,
            CornerRadius = 24,
        };
        #elif ANDROID || GHOST_ANDROID
        ToolbarItemHelp = new CircleButton()
        {
            HeightRequest = 48,
            WidthRequest = 48,
            FontFamily = AppThemes.PrimaryGlyphFontFamily,
        };
        #else
        ToolbarItemHelp = new Microsoft.Maui.Controls.Button()
        {
            HeightRequest = 48,
            WidthRequest = 48,
        };
        #endif

        #if WINDOWS
        ToolbarItemHelp.SetDynamicResource(MR.Gestures.Button.TextColorProperty, "GLOBALSETTINGS_Button_FontColor");
        ToolbarItemHelp.SetDynamicResource(MR.Gestures.Button.BackgroundColorProperty, "GLOBALSETTINGS_Button_BackgroundColor");
        #else
        ToolbarItemHelp.SetDynamicResource(Microsoft.Maui.Controls.Button.TextColorProperty, "GLOBALSETTINGS_Button_FontColor");
        ToolbarItemHelp.SetDynamicResource(Microsoft.Maui.Controls.Button.BackgroundColorProperty, "GLOBALSETTINGS_Button_BackgroundColor");
        #endif

        ToolbarItemHelp.SetBinding(BackgroundColorProperty, static (CraftingEmptyCanvasViewModel model) => model.HelpButtonBackgroundColor, mode: BindingMode.OneWay);
        ToolbarItemHelp.SetBinding(Microsoft.Maui.Controls.Button.TextColorProperty, static (CraftingEmptyCanvasViewModel model) => model.HelpButtonIconColor, mode: BindingMode.OneWay);
        ToolbarItemHelp.SetBinding(Microsoft.Maui.Controls.Button.CommandProperty, static (CraftingEmptyCanvasViewModel model) => model.ToggleHelpMode, mode: BindingMode.OneWay);

        // Force the toolbar to show.
        NavigationPage.SetHasNavigationBar(this, true);

        NavigationPage.SetTitleView(this, ToolbarItemHelp);
    }

    private static (bool, bool)? GetHintVisibilityData(ContentExtentStatus value)
    {
        if (value == ContentExtentStatus.Neither)
        {
            return null;
        }
        return (value == ContentExtentStatus.Landscape || value == ContentExtentStatus.Both, value == ContentExtentStatus.Portrait || value == ContentExtentStatus.Both);
    }

    #endregion

    #region Helpers
    /// <summary>
    /// Helper to safely cast <see cref="BindingContext"/> to specified type.
    /// </summary>
    /// <param name="action">Callback delegate.</param>
    /// <typeparam name="TBindingContext">Binding context cast type.</typeparam>
    private TReturnType? GetBindingContext<TBindingContext, TReturnType>(Func<TBindingContext, TReturnType?> action)
    {
        if (BindingContext is not TBindingContext model)
            return default;

        return action.Invoke(model);
    }

    private void SetBindingContext<TBindingContext>(Action<TBindingContext> action)
    {
        if (BindingContext is not TBindingContext model)
            return;

        action.Invoke(model);
    }
    #endregion

    #region Event Handlers
    #endregion
}
