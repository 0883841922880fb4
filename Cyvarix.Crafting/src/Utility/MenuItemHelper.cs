/*
 * Translates integer key codes into AppMenuItem actions through two switch tables, one over
 * ShortcutKeyCodes and a nested one over ShortcutKeyCodesmacOs. Each returns AppMenuItem.None for
 * any code it does not list, and the two tables share no state.
 */
namespace Cyvarix.Crafting.Utility
{
    public class MenuItemHelper
    {
        public static AppMenuItem GetUserSelectedAction(int keyCode)
        {
            AppMenuItem MenuItem = AppMenuItem.None;
            // Case labels are constants, so two ShortcutKeyCodes entries with the same value could
            // not both appear here; a new shortcut needs a distinct code.
            switch (keyCode)
            {
                case ShortcutKeyCodes.CtrlR:
                    MenuItem = AppMenuItem.DisplayRuler;
                    break;

                case ShortcutKeyCodes.CtrlG:
                    MenuItem = AppMenuItem.DisplayGrid;
                    break;

                case ShortcutKeyCodes.CtrlZ:
                    MenuItem = AppMenuItem.Undo;
                    break;

                // Shifted combinations use the Ctrl code plus 10001, e.g. CtrlZ 26 becomes
                // CtrlShiftZ 10027, and CtrlS 19 becomes CtrlShiftS 10020.
                case ShortcutKeyCodes.CtrlShiftZ:
                    MenuItem = AppMenuItem.Redo;
                    break;

                case ShortcutKeyCodes.CtrlA:
                    MenuItem = AppMenuItem.SelectAll;
                    break;

                case ShortcutKeyCodes.CtrlC:
                    MenuItem = AppMenuItem.Copy;
                    break;

                case ShortcutKeyCodes.CtrlX:
                    MenuItem = AppMenuItem.Cut;
                    break;

                case ShortcutKeyCodes.CtrlV:
                    MenuItem = AppMenuItem.Paste;
                    break;

                case ShortcutKeyCodes.CtrlD:
                    MenuItem = AppMenuItem.Duplicate;
                    break;

                case ShortcutKeyCodes.Del:
                    MenuItem = AppMenuItem.Delete;
                    break;

                case ShortcutKeyCodes.CtrlShiftA:
                    MenuItem = AppMenuItem.SelectNone;
                    break;
                case ShortcutKeyCodes.CtrlS:
                    MenuItem = AppMenuItem.Save;
                    break;
                case ShortcutKeyCodes.CtrlShiftS:
                    MenuItem = AppMenuItem.SaveAs;
                    break;
                case ShortcutKeyCodes.CtrlEquals:
                    MenuItem = AppMenuItem.ZoomIn;
                    break;
                case ShortcutKeyCodes.CtrlMinus:
                    MenuItem = AppMenuItem.ZoomOut;
                    break;
                // Number9 (57) and Number0 (48) carry no Ctrl or Shift offset, unlike the other
                // zoom entries.
                case ShortcutKeyCodes.Number9:
                    MenuItem = AppMenuItem.ZoomToCanvas;
                    break;
                case ShortcutKeyCodes.Number0:
                    MenuItem = AppMenuItem.ZoomToSelection;
                    break;
                case ShortcutKeyCodes.CtrlW:
                    MenuItem = AppMenuItem.Home;
                    break;
            }
            return MenuItem;
        }
        public class MenuItemHelpermacOs
        {
            /// <summary>
            /// CmdD shares the value 51 with CmdDelete, so it cannot have its own case here, and 51
            /// always maps to Delete.
            /// </summary>
            public static AppMenuItem GetUserSelectedActionmacOs(int keyCode)
            {
                AppMenuItem MenuItem = AppMenuItem.None;
                switch (keyCode)
                {
                    case ShortcutKeyCodesmacOs.CmdDelete:
                        MenuItem = AppMenuItem.Delete;
                        break;
                    case ShortcutKeyCodesmacOs.CmdArrowLeft:
                        MenuItem = AppMenuItem.CounterRotate45;
                        break;
                    case ShortcutKeyCodesmacOs.CmdArrowRight:
                        MenuItem = AppMenuItem.Rotate45;
                        break;
                    case ShortcutKeyCodesmacOs.CmdArrowUp:
                        MenuItem = AppMenuItem.Rotate10;
                        break;
                    case ShortcutKeyCodesmacOs.CmdArrowDown:
                        MenuItem = AppMenuItem.CounterRotate10;
                        break;
                    case ShortcutKeyCodesmacOs.CmdG:
                        MenuItem = AppMenuItem.DisplayGrid;
                        break;
                    case ShortcutKeyCodesmacOs.CmdR:
                        MenuItem = AppMenuItem.DisplayRuler;
                        break;
                }
                // Codes are table-specific: 7 gives DisplayGrid in the Ctrl table but None here,
                // since the macOS grid code is 5.
                return MenuItem;
            }

        }
    }
}
