/*
 * Shows a modal confirmation page with a title, description and positive-button label; tapping
 * either control raises ContinueTapped or CancelTapped and then pops the page off the modal stack.
 */
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;

namespace quasaBex.App.Shared.Views.Controls;

public partial class CustomPopup : ContentPage
{
    public event EventHandler<EventArgs> ContinueTapped;
    public event EventHandler<EventArgs> CancelTapped;

    public CustomPopup(string title, string description, string postiveBtn)
    {
        InitializeComponent();
        alertTitle.Text = title;
        alertDesc.Text = description;
        postiveLabel.Text = postiveBtn;

        // On compact viewports only the top two corners are rounded, by 40; other sizes round all
        // four corners by 10.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            alertBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) };
        }
        else
        {
            alertBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) };
        }
    }

    private void IconButton_Clicked(object sender, TappedEventArgs e)
    {
        // Handlers run before the pop, which is started but not awaited.
        CancelTapped?.Invoke(this, EventArgs.Empty);
        this.Navigation.PopModalAsync();
    }

    private void PostiveBtn_Tapped(object sender, TappedEventArgs e)
    {
        ContinueTapped?.Invoke(this, EventArgs.Empty);
        this.Navigation.PopModalAsync();
    }
}
