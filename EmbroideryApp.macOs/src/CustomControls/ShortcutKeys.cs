/*
 * Forwards a keyboard shortcut to shared code as a Prism event, chosen by the page the main
 * NavigationPage is currently showing, and tells callers whether that page has a canvas area. A
 * shortcut on the machine canvas page is published as ShortCutEvent and carries its key code. A
 * shortcut on the image wizard or the project page is published as ZoomShortCutEvent and carries
 * only the menu item.
 */
using AppKit;
using EmbroideryApp.Helpers;
using EmbroideryApp.Utility;
using EmbroideryApp.Views;
using EmbroideryApp.Views.InsertImageWizard;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Xamarin.Forms;

namespace EmbroideryApp.macOs.CustomControls
{
    public class ShortcutKeys
    {
        public static void ShotCutKeyAction(int keycode, AppMenuItem appMenuItem)
        {
            IEventAggregator eventAggregator = PrismApplicationBase.Current.Container.Resolve<IEventAggregator>();
            // When the main page is not a NavigationPage this is null, both page checks fail and
            // nothing is published.
            var navigationPage = Application.Current.MainPage as NavigationPage;
            if (navigationPage?.CurrentPage is CraftingMachineCanvasPage && eventAggregator != null)
            {
                eventAggregator?.GetEvent<ShortCutEvent>().Publish(new ShortcutEventArgs() { KeyCode = keycode, MenuItem = appMenuItem });
            }
            if ((navigationPage?.CurrentPage is InsertImageWizardPage || navigationPage?.CurrentPage is CraftingProject) && eventAggregator != null)
            {
                eventAggregator?.GetEvent<ZoomShortCutEvent>().Publish(new ZoomShortcutEventArgs() { MenuItem = appMenuItem });
            }
        }


        public static bool CanvasAreaActivated()
        {
            var navigationPage = Application.Current.MainPage as NavigationPage;
            // True only for the three page types that ShotCutKeyAction publishes for.
            if (navigationPage?.CurrentPage is CraftingMachineCanvasPage || navigationPage?.CurrentPage is InsertImageWizardPage || navigationPage?.CurrentPage is CraftingProject)
            {
                return true;
            }
            return false;
        }
    }
}
