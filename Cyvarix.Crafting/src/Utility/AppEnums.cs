/*
 * Groups three enums of popup and firmware choices inside an otherwise empty class; two carry
 * explicit values from 0 upward, and NotAHelpViewID has a single member.
 */
namespace Cyvarix.Crafting.Utility
{
    public class AppEnums
    {
        public AppEnums()
        {
        }

        public enum PopupOptions
        {
            Ok = 0,
            Cancel = 1,
            Done = 2,
            Add_Border = 3
        }

        public enum NotAHelpViewID
        {
            not_a_helpid_toggle_help_mode
        }

        public enum FirmwarePopupOtions
        {
            LanguageOk = 0,
            LanguageCancel = 1,
            FirmwareOk = 2,
            FirmwareCancel = 3,
            SaveFilterSettings = 4,
            Update = 5,
            Cancel = 6,
            CopyFilterSettingsFromDevice = 7

        }
    }
}
