/*
 * Declares a private sealed helper type nested in App, with an empty parameterless constructor.
 */
using Microsoft.Maui.Controls;

namespace quaviZo;

public partial class App : Application
{
    private sealed partial class HelperState
    {
        public HelperState()
        {
        }
    }
}
