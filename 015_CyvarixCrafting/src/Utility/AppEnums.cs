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
            Cancel = 1
        }

        public enum FirmwarePopupOtions
        {
            LanguageOk = 0,
            LanguageCancel = 1,
            FirmwareOk = 2,
            FirmwareCancel = 3

        }
    }
}
