/*
 * Builds the view for one category in the "what's new" popup: a FeaturesListBlock whose properties
 * are bound by path to FeatureCategory members, so a category set as its BindingContext supplies
 * its label, icon, colors, items and id.
 */
using Cyvarix.Crafting.Models.WhatsNew;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public partial class WhatsNewPopupPage : ContentPage
{
    /// <summary>
    /// Each call creates a new block with its own bindings.
    /// </summary>
    private static object LoadFeatureCategoryTemplate()
    {
        FeaturesListBlock featuresListBlock = new FeaturesListBlock();
        // Paths resolve against the block's BindingContext once one is set, and nameof keeps them
        // in step with FeatureCategory renames.
        featuresListBlock.SetBinding(FeaturesListBlock.FeatureCategoryLabelProperty, nameof(FeatureCategory.Category));
        featuresListBlock.SetBinding(FeaturesListBlock.IconProperty, nameof(FeatureCategory.Icon));
        featuresListBlock.SetBinding(FeaturesListBlock.IconColorLightProperty, nameof(FeatureCategory.IconColorLight));
        featuresListBlock.SetBinding(FeaturesListBlock.IconColorDarkProperty, nameof(FeatureCategory.IconColorDark));
        featuresListBlock.SetBinding(FeaturesListBlock.IconBgLightProperty, nameof(FeatureCategory.IconBackgroundLight));
        featuresListBlock.SetBinding(FeaturesListBlock.FeatureItemsSourceProperty, nameof(FeatureCategory.Items));
        featuresListBlock.SetBinding(FeaturesListBlock.FeatureCategoryIdProperty, nameof(FeatureCategory.CategoryId));
        return featuresListBlock;
    }
}
