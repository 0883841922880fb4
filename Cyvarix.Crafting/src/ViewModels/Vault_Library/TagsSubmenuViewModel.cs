namespace Cyvarix.Crafting.ViewModels.Vault_Library
{
    public class TagsSubmenuViewModel
    {
        /// <summary>
        /// Settable reference; nothing here assigns it, so it starts null.
        /// </summary>
        public TagsPageViewModel TagsPageViewModel { get; set; }
    }

    public class TagsPageViewModel
    {
    }
}
