using ObjCRuntime;
using UIKit;

namespace quaviZo
{
    public class Program
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            // Native entry point; hands control to UIKit with AppDelegate as the delegate class.
            UIApplication.Main(args, null, typeof(AppDelegate));
        }
    }
}
