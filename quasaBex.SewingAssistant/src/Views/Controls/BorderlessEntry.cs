using Microsoft.Maui.Handlers;

namespace quasaBex.SewingAssistant.Views.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
            HandlerChanged += OnHandlerChanged;
        }

        private void OnHandlerChanged(object s, EventArgs e)
        {
#if WINDOWS
            if (Handler is EntryHandler entryHandler)
            {
                var platformEntry = entryHandler.PlatformView;
                if (platformEntry is not null)
                {
                    platformEntry.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
                    platformEntry.Style = null;
                    platformEntry.BorderBrush = null;
                    platformEntry.Background = null;
                    platformEntry.Resources["TextControlBackgroundPointerOver"] = null;
                    platformEntry.Resources["TextControlBackgroundFocused"] = null;
                    platformEntry.Resources["TextControlBorderBrushPointerOver"] = null;
                }
            }
#endif
        }
    }
}
