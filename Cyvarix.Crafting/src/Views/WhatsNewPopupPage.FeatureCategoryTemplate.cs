/*
 * Builds, as part of this page class, the data template that renders each feature category as a
 * FeaturesListBlock. Each time the template runs, it creates a new block with its own name scope
 * and binds the block's properties by name to the members of the bound category. It then calls a
 * markup extension directly, with a hand-built service provider, to get a binding for the block's
 * padding.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.Models.WhatsNew;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.App.Shared.Extensions;

namespace Cyvarix.Crafting.Views;

public partial class WhatsNewPopupPage : ContentPage
{
    #region Initialisation

    public WhatsNewPopupPage()
    {
        InitializeComponent();

        // Set after InitializeComponent, so it overrides any background set in XAML.
        BackgroundColor = Colors.Transparent;
    }

    #endregion

    #region Templates

    private static DataTemplate CreateFeatureCategoryTemplate()
    {
        return new DataTemplate(() =>
        {
            var featuresListBlock = new FeaturesListBlock();
            var nameScope = new NameScope();
            // The same scope is passed to the value target below, so the extension sees this
            // block's scope.
            NameScope.SetNameScope(featuresListBlock, nameScope);

            // These bindings give only a path, so they resolve against whatever BindingContext the
            // items control assigns to the block. The paths come from FeatureCategory member
            // names.
            featuresListBlock.SetBinding(FeaturesListBlock.FeatureCategoryLabelProperty, nameof(FeatureCategory.Category));
            featuresListBlock.SetBinding(FeaturesListBlock.IconProperty, nameof(FeatureCategory.Icon));
            featuresListBlock.SetBinding(FeaturesListBlock.IconColorLightProperty, nameof(FeatureCategory.IconColorLight));
            featuresListBlock.SetBinding(FeaturesListBlock.IconColorDarkProperty, nameof(FeatureCategory.IconColorDark));
            featuresListBlock.SetBinding(FeaturesListBlock.IconBgLightProperty, nameof(FeatureCategory.IconBackgroundLight));
            featuresListBlock.SetBinding(FeaturesListBlock.FeatureItemsSourceProperty, nameof(FeatureCategory.Items));
            featuresListBlock.SetBinding(FeaturesListBlock.FeatureCategoryIdProperty, nameof(FeatureCategory.CategoryId));

            // Thickness strings read left, top, right, bottom, so only the right padding varies: 4
            // for Compact and 12 for Default.
            var padding = new OnViewportOrientationExtension
            {
                Compact = "0,0,4,0",
                Default = "0,0,12,0"
            };

            // Tells the extension which object and property it is supplying a value for. The same
            // provider answers both service lookups below.
            var valueTarget = new SimpleValueTargetProvider(
                new object[] { featuresListBlock },
                Microsoft.Maui.Controls.Layout.PaddingProperty,
                new INameScope[] { nameScope },
                false);

            var serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
            serviceProvider.Add(typeof(IReferenceProvider), valueTarget);

            // The cast selects the typed ProvideValue, which returns a BindingBase rather than a
            // fixed Thickness, so padding is applied with SetBinding.
            var paddingBinding = ((IMarkupExtension<BindingBase>)padding).ProvideValue(serviceProvider);
            featuresListBlock.SetBinding(Microsoft.Maui.Controls.Layout.PaddingProperty, paddingBinding);

            return featuresListBlock;
        });
    }

    #endregion
}
