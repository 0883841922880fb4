/*
 * Reports when a right-click context menu opens and closes by publishing a RightClickEvent through
 * the Prism event aggregator, so shared code can react to the menu's state.
 */
using AppKit;
using EmbroideryApp.Utility;
using Prism;
using Prism.Events;
using Prism.Ioc;

namespace EmbroideryApp.macOs.CustomControls
{
    public class ContextMenu : NSMenu
    {
        public ContextMenu()
        {
        }

        public void ContextMenuClosed()
        {
            // The aggregator is resolved from the container on every call rather than held in a
            // field.
            IEventAggregator eventAggregator = PrismApplicationBase.Current.Container.Resolve<IEventAggregator>();
            eventAggregator?.GetEvent<Helpers.RightClickEvent>().Publish(AppMenuItem.CONTEXT_MENU_CLOSED);
        }

        public void ContextMenuOpened()
        {
            IEventAggregator eventAggregator = PrismApplicationBase.Current.Container.Resolve<IEventAggregator>();
            eventAggregator?.GetEvent<Helpers.RightClickEvent>().Publish(AppMenuItem.CONTEXT_MENU_OPENED);
        }


    }
}
