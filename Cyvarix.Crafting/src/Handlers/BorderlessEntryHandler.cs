using Microsoft.Maui.Handlers;
#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
#endif

namespace Cyvarix.Crafting.Handlers;

public class BorderlessEntryHandler : EntryHandler
{
    public BorderlessEntryHandler() { }

    public BorderlessEntryHandler(IPropertyMapper mapper = null) : base(mapper) { }

#if WINDOWS
    /// <summary>
    /// Clears the border and the default style of the native Windows TextBox so the entry draws
    /// without a frame.
    /// </summary>
    protected override TextBox CreatePlatformView()
    {
        var textBox = base.CreatePlatformView();

        textBox.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
        textBox.Style = null;

        return textBox;
    }
#endif
}
