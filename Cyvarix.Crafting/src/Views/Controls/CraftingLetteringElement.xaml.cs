/*
 * Loads the XAML layout, then subscribes to string messages on the default weak messenger. When
 * the message "ScrollToTop" arrives and scrollViewL is scrolled down, it animates scrollViewL back
 * to its origin on the dispatcher.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Cyvarix.Crafting.Views.Controls;

/// <summary>
/// Interaction logic for CraftingLetteringElement.xaml
/// </summary>
public partial class CraftingLetteringElement : ContentView
{
    public CraftingLetteringElement()
    {
        InitializeComponent();

        ScrollToTop();
    }

    private void ScrollToTop()
    {
        // Any other string message is ignored.
        WeakReferenceMessenger.Default.Register<string>(this, (recepient, message) =>
        {
            switch (message)
            {
                case "ScrollToTop":
                    // Nothing is dispatched when already at the top.
                    if (scrollViewL.ScrollY > 0)
                        Dispatcher.Dispatch(async () => await scrollViewL.ScrollToAsync(0, 0, animated: true));
                    break;
            }
        });
    }
}
