using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views
{
    /// <summary>
    /// The page for app settings.
    /// </summary>
    public partial class AppSettingsPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppSettingsPage"/> class.
        /// </summary>
        public AppSettingsPage(AppSettingsPageViewModel vm)
        {
            // InitializeComponent must run first, because it creates Embroidery_Unit, which
            // InitializeEventHandlers subscribes to.
            InitializeComponent();
            BindingContext = vm;
            _viewModel = vm;
            InitializeEventHandlers();
        }

        /// <summary>
        /// the assigned app settings page view model
        /// </summary>
		AppSettingsPageViewModel _viewModel;

        /// <summary>
        /// Initialize event handlers
        /// </summary>
        [Obsolete]
        private void InitializeEventHandlers()
        {
            //Embroidery_Unit
            Embroidery_Unit.MillimeterTapped += (sender, args) =>
            {
                // Only the embroidery section forwards millimetre and inch taps to the view model.
                // The other two sections rely on their bound commands alone.
                _viewModel.TriggerMillimeterTappedEvent();
            };
            Embroidery_Unit.InchesTapped += (sender, args) =>
            {
                _viewModel.TriggerInchesTappedEvent();
            };
        }


        /// <summary>
        /// Triggers the app settings view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including returning from another page, not only the
            // first time.
            _viewModel.TriggerAppSettingsViewEvent();
        }

    }
}
