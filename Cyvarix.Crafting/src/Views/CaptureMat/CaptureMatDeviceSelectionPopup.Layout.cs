/*
 * Builds the device picker layout in code, bound to view-model members.
 */
using CommunityToolkit.Maui.Behaviors;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class CaptureMatDeviceSelectionPopup : ContentPage
{
    /// <summary>
    /// The help overlay is added last, so it sits on top across all three rows.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            }
        };
        root.SetBinding(VisualElement.IsEnabledProperty, nameof(CaptureMatDeviceSelectionViewModel.IsPageEnabled));

        var helpButton = new Button { HorizontalOptions = LayoutOptions.End };
        helpButton.SetBinding(VisualElement.BackgroundColorProperty, nameof(CaptureMatDeviceSelectionViewModel.HelpButtonBackgroundColor));
        helpButton.SetBinding(Button.TextColorProperty, nameof(CaptureMatDeviceSelectionViewModel.HelpButtonIconColor));
        helpButton.SetBinding(Button.CommandProperty, nameof(CaptureMatDeviceSelectionViewModel.ToggleHelpMode));
        helpButton.SetBinding(Button.CommandParameterProperty, ".");

        var caption1Label = new Label();
        caption1Label.SetBinding(Label.TextProperty, nameof(CaptureMatDeviceSelectionViewModel.Caption1));

        var caption2Label = new Label();
        caption2Label.SetBinding(Label.TextProperty, nameof(CaptureMatDeviceSelectionViewModel.Caption2));

        var header = new VerticalStackLayout { helpButton, caption1Label, caption2Label };
        root.Add(header, 0, 0);

        var loadDevicesBehavior = new EventToCommandBehavior { EventName = nameof(VisualElement.Loaded) };
        loadDevicesBehavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(CaptureMatDeviceSelectionViewModel.LoadDevicesCommand));
        loadDevicesBehavior.SetBinding(BindableObject.BindingContextProperty, ".");

        var deviceList = new CollectionView { SelectionMode = SelectionMode.Single };
        deviceList.Behaviors.Add(loadDevicesBehavior);
        deviceList.SetBinding(ItemsView.ItemsSourceProperty, nameof(CaptureMatDeviceSelectionViewModel.ActiveDevicelist));
        deviceList.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(CaptureMatDeviceSelectionViewModel.SelectedDevice));
        deviceList.SetBinding(VisualElement.IsEnabledProperty, nameof(CaptureMatDeviceSelectionViewModel.IsPageEnabled));
        root.Add(deviceList, 0, 1);

        var closeButton = new Button();
        closeButton.SetBinding(Button.CommandProperty, nameof(CaptureMatDeviceSelectionViewModel.ClosePopupCommand));

        var okButton = new Button();
        okButton.SetBinding(VisualElement.IsEnabledProperty, nameof(CaptureMatDeviceSelectionViewModel.OkButtonEnabled));
        okButton.SetBinding(Button.CommandProperty, nameof(CaptureMatDeviceSelectionViewModel.ChooseDeviceCommand));

        var buttons = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End };
        buttons.Add(closeButton);
        buttons.Add(okButton);
        root.Add(buttons, 0, 2);

        var helpTap = new TapGestureRecognizer();
        helpTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CaptureMatDeviceSelectionViewModel.HelpCommand));

        var helpOverlay = new Grid();
        helpOverlay.GestureRecognizers.Add(helpTap);
        helpOverlay.SetBinding(VisualElement.IsVisibleProperty, nameof(CaptureMatDeviceSelectionViewModel.IsInHelpMode));
        root.Add(helpOverlay, 0, 0);
        Grid.SetRowSpan(helpOverlay, 3);

        Content = root;
    }
}
