namespace Cyvarix.Crafting.Models;

/// <summary>A tile of the home page's spaces list (embroidery, sewing assistant, crafting, quilting).</summary>
public class SewnetSpaceModel
{
    public string Name { get; set; }
    public string Image { get; set; }
    public string NavigationPage { get; set; }
}

/// <summary>The home page's subscription tile: the plan's label and its badge image (none for Basic).</summary>
public class UserSubscriptionModel
{
    public string Label { get; set; }
    public string Icon { get; set; }
}

/// <summary>One page of the onboarding carousel.</summary>
public class SewnetOnboardingModel
{
    public int Index { get; set; }
    public string Title { get; set; }
    public string TitlePrimary { get; set; }
    public string Description { get; set; }
    public string Image { get; set; }
}
