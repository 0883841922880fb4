#if WINDOWS
using Windows.Storage.Pickers;
#endif

namespace quaviZo
{
    public partial class App : Application
    {
    }
}
