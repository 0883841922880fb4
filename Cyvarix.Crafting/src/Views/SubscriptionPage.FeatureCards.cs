/*
 * Builds the subscription page's list of feature cards and connects it to a collection view. The
 * constructor loads the XAML, then Setup creates the view model and fills it with ten hard-coded
 * cards. Setup then installs an item template built in code, and only after that makes the view
 * model the page's binding context. Each card's text goes through Loc.Map, and each template
 * instance binds its visual properties to the SubscriptionFeature it displays.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class SubscriptionPage : ContentPage
{
    double currentStep = 1, nextStep = 2, progressValue = 0;

    public SubscriptionPage()
    {
		// InitializeComponent has to run first because it creates the named XAML elements, and
		// Setup uses FeatureCollectionView, which would still be null before this call.
		InitializeComponent();

		// Setup runs before Start, so the view model and the binding context already exist when
		// Start is called.
		Setup();
		Start();

        onBroadcast();
	}

    private void onBroadcast()
    {
    }



    /// <summary>
    /// Stays null until Setup assigns it, and nothing in the constructor reads it before that.
    /// </summary>
    SubscriptionPageViewModel? vm;
	/// <summary>
	/// Being expression-bodied, each read fetches the service's current setting again instead of
	/// keeping one copy taken at construction.
	/// </summary>
	private Setting settings => SettingsService.Instance.CurrentSetting;
	public async void Start() { }
	public void Setup()
    {
        // The view model receives this page's navigation stack and the page itself, which gives it
        // both the means to navigate and a reference back to the view.
        this.vm = new SubscriptionPageViewModel(this.Navigation, this);

        // Cards are shown in array order. Every title and detail line passes through Loc.Map, and
        // the embedded newlines decide where the card text breaks.
        var _features = new SubscriptionFeature[]
        {
            new SubscriptionFeature()
                {
                    Title = Loc.Map("les outils complets"),
                    Details = [Loc.Map("description outil 1"), Loc.Map("description outil 2"), Loc.Map("description outil 3"), Loc.Map("description outil 4")],
                    Icon = "iconhaloi",
                    BackgroundColor = "#C8D5FF",
                    IconColor = "#4F46E5",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("les matelas gallery"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "bundle",
                    BackgroundColor = "#C1E6FF",
                    IconColor = "#10B981",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("les idées et techniques de couture"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "seaming",
                    BackgroundColor = "#C8D9FF",
                    IconColor = "#2F6AFF",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("les meilleurs achats pour les couturier(e)s"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "bestbuy",
                    BackgroundColor = "#C5ECDB",
                    IconColor = "#87D38D",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("les promotions"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "promocode",
                    BackgroundColor = "#E8C5F1",
                    IconColor = "#A218BC",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("les event en live ou webinar"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "event",
                    BackgroundColor = "#FFD9D9",
                    IconColor = "#FF8282",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("Une communauté"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "icommunity",
                    BackgroundColor = "#C5C2F9",
                    IconColor = "#E5780E",
                },
             new SubscriptionFeature()
                {
                    Title = Loc.Map("Mes fiches projet"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "icommunity",
                    BackgroundColor = "#C5C2F9",
                    IconColor = "#E5780E",
                },
              new SubscriptionFeature()
                {
                    Title = Loc.Map("Mes inspirations"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "icommunity",
                    BackgroundColor = "#C5C2F9",
                    IconColor = "#E5780E",
                },
            new SubscriptionFeature()
                {
                    Title = Loc.Map("Et encore bien d'autres trésors à découvrir"),
                    Details = [Loc.Map("Jusqu'à 24 containers selon\nle modèle"), Loc.Map("Containers déployables\nou rétractables pour\nlibérer de l'espace"), Loc.Map("Lanières élastiques intégrées\npour tenir vos outils")],
                    Icon = "icommunity",
                    BackgroundColor = "#C5C2F9",
                    IconColor = "#E5780E",
                },
        };

        // ToList copies the array into a new list held by the view model, so later changes to the
        // local array would not reach it.
        this.vm.Features = _features.ToList();
        // The factory runs for each realised item, so every card gets its own FeatureView. Binding
        // paths resolve against that item, which the collection view sets as the view's binding
        // context.
        this.FeatureCollectionView.ItemTemplate = new DataTemplate(() =>
        {
            var featureView = new FeatureView();
            // The three colour properties bind to the item's Effective members, not to the
            // BackgroundColor and IconColor strings assigned above. The border gets no raw value
            // here at all.
            featureView.SetBinding(FeatureView.IconColorProperty, nameof(SubscriptionFeature.EffectiveIconColor));
            featureView.SetBinding(FeatureView.BackgroundColorProperty, nameof(SubscriptionFeature.EffectiveBackgroundColor));
            featureView.SetBinding(FeatureView.BorderColorProperty, nameof(SubscriptionFeature.EffectiveBorderColor));
            featureView.SetBinding(FeatureView.IconProperty, nameof(SubscriptionFeature.Icon));
            featureView.SetBinding(FeatureView.TitleProperty, nameof(SubscriptionFeature.Title));
            featureView.SetBinding(FeatureView.DetailsProperty, nameof(SubscriptionFeature.Details));
            return featureView;
        });

        // Assigned last, after Features and the item template are in place, so the page's XAML
        // bindings first resolve against a fully populated view model.
        BindingContext = this.vm;
    }
}
