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
}
