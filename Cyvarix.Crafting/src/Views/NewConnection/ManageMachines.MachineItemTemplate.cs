/*
 * Builds the item template for the machine list on this page. Each item is a rounded frame holding
 * a label that shows the item's DisplayName. Data triggers on the item's IsSelected apply
 * highlight colors to the frame and label, and the base colors return when the trigger stops
 * matching. The frame and the label each carry their own tap recognizer, which sends the tapped
 * item to the page view model's MachineItemTappedCmd.
 */
using Microsoft.Maui.Controls.Internals;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.NewConnection
{
    /// <summary>
    /// Interaction logic for ManageMachines.xaml
    /// </summary>
    public partial class ManageMachines : ContentPage, INavigationParameterReceiver, INavigatedFrom
    {
        private static DataTemplate CreateMachineItemTemplate()
        {
            // The factory runs for each item the list creates, so every element, trigger and
            // recognizer below is a new instance belonging to that one item.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HasShadow = false,
                    AutomationId = "automation_displayname_frame_managemachine",
                    HeightRequest = 44,
                    MinimumHeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 8,
                    Margin = new Thickness(10, 0, 10, 8),
                    Padding = new Thickness(0)
                };
                // Dynamic resources are looked up by key at runtime, so these colors follow any
                // change to the resource dictionaries, such as a theme switch.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryMenuButtonColor");
                frame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "ThreadItemBorderColor");

                // While this trigger matches, both setters below override the background and
                // border colors set above.
                var frameSelectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                frameSelectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("EmbroideryHighlightColor")
                });
                frameSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Microsoft.Maui.Controls.Frame.BorderColorProperty,
                    Value = new DynamicResource("EmbroideryHighlightColor")
                });
                frame.Triggers.Add(frameSelectedTrigger);
                frame.GestureRecognizers.Add(CreateMachineTapGesture());

                var label = new Label
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    StyleClass = new List<string> { "LabelBody2T" },
                    AutomationId = "automation_displayname_lbl_managemachine",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, new Binding("DisplayName"));
                label.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

                var labelSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                labelSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new DynamicResource("EmbroideryHighlightTextColor")
                });
                label.Triggers.Add(labelSelectedTrigger);
                // The frame and the label each get a separate recognizer instance from their own
                // call, rather than sharing one object between two elements.
                label.GestureRecognizers.Add(CreateMachineTapGesture());

                frame.Content = label;
                return frame;
            });
        }

        private static TapGestureRecognizer CreateMachineTapGesture()
        {
            var tap = new TapGestureRecognizer();
            // The item's binding context is the machine item, so the command is found on the
            // nearest ancestor whose BindingContext is a ManageMachinesViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("MachineItemTappedCmd",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ManageMachinesViewModel))));
            // The "." path binds to the current binding context, so the tapped machine item itself
            // becomes the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }
    }
}
