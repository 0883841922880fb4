namespace Cyvarix.Crafting.ViewModels;

public partial class AboutPageViewModel
{
}
