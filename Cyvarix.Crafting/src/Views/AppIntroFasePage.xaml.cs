/*
 * Binds the page to its view model and, each time the page appears, hooks Shell navigation so that
 * going back to a route ending in "dummyrootpage" is cancelled.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class AppIntroPage
{
    public AppIntroPage(AppIntroPageViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
                
    }

    void Current_Navigating(object? sender, ShellNavigatingEventArgs e)
    {
        try
        {
            var path = e.Target?.Location?.ToString();

            Console.WriteLine($"::==> NAV COUNT {Shell.Current?.Navigation?.NavigationStack?.Count}  Path => {path}");

            if (e.Source == ShellNavigationSource.Pop)
            {
                // Lowercasing makes the route match case-insensitive.
                if (!string.IsNullOrEmpty(path) && path.ToLower().EndsWith("dummyrootpage"))
                {
                    e.Cancel();
                }
            }
            else
            {
                // Any forward navigation detaches the handler, so it stops blocking.
                Shell.Current.Navigating -= Current_Navigating;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }
    }
    
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Removing before adding keeps a single subscription across repeated visits.
        Shell.Current.Navigating -= Current_Navigating;
        Shell.Current.Navigating += Current_Navigating;
    }
}
