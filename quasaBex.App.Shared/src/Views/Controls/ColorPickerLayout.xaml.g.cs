namespace quasaBex.App.Shared.Views.Controls;

using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Controls.Internals;
using global::quasaBex.App.Shared.Models;

public partial class ColorPickerLayout : ContentView {
    private sealed partial class PatchRowTemplate {
        internal object LoadDataTemplate()
        {
            HorizontalStackLayout patchesLayout = new HorizontalStackLayout();
            NameScope nameScope = new NameScope();
            NameScope.SetNameScope(patchesLayout, nameScope);
            ((INameScope)nameScope).RegisterName("cvn", patchesLayout);
            if (patchesLayout.StyleId == null) {
                patchesLayout.StyleId = "cvn";
            }
            patchesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ColorPatchRow.Patches));
            DataTemplate patchTemplate = new DataTemplate(() => new PatchItemTemplate().LoadDataTemplate());
            patchesLayout.SetValue(BindableLayout.ItemTemplateProperty, patchTemplate);
            return patchesLayout;
        }
    }

    /// <summary>
    /// One colour cell; a tap picks its patch through the layout that hosts it.
    /// </summary>
    private sealed partial class PatchItemTemplate {
        internal object LoadDataTemplate()
        {
            var cell = new Border { WidthRequest = 24, HeightRequest = 24, StrokeThickness = 0 };
            cell.SetBinding(VisualElement.BackgroundColorProperty, nameof(ColorPatch.Color));
            cell.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding(nameof(ColorPatch.IsSelected)),
                Value = true,
                Setters = { new Setter { Property = Border.StrokeThicknessProperty, Value = 2d } }
            });
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                Element element = cell;
                while (element is not null and not ColorPickerLayout)
                    element = element.Parent;
                if (element is ColorPickerLayout layout && cell.BindingContext is ColorPatch patch)
                    layout.OnColorPicked(patch);
            };
            cell.GestureRecognizers.Add(tap);
            return cell;
        }
    }
}
