/*
 * Declares static App state, including a mutex named after the entry assembly.
 */
using System.Threading;
using Microsoft.Maui.Controls;
using System.Reflection;

namespace quaviZo
{
    public partial class App : Application
    {
        public static int LastToken = 0;

        /// <summary>
        /// Passing true requests ownership for the thread that first initializes App.
        /// </summary>
        static Mutex mutex = new Mutex(true, Assembly.GetEntryAssembly().GetName().Name);
    }
}
