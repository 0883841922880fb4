/*
 * Adds the code-built item templates and status helpers of a quilt details view. The constructor
 * attaches item templates to six bindable lists once the named layouts exist. The quilt block
 * template wraps each card in a stack. Its help cursor, tap and edit commands bind to the view
 * models of QuiltBlocksCollection and CanvasRightTabView, not to the item. Selection and theme
 * colors are applied through opposing triggers whose setter values are theme bindings. BusyMode
 * and IdleMode push and close a popup, and DisplayWarning shows or hides a colored label.
 */
using System.Globalization;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ViewModels;
using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views
{
    public partial class QuiltDetailsView : Grid
    {
        #region Ctros
        public QuiltDetailsView()
        {
            // InitializeComponent must run first, because it creates the named layouts that the
            // following calls attach templates to.
            InitializeComponent();
            BindableLayout.SetItemTemplate(FabricLayout, new DataTemplate(LoadFabricItemTemplate));
            BindableLayout.SetItemTemplate(BorderFabricLayout, new DataTemplate(LoadBorderFabricTemplate));
            BindableLayout.SetItemTemplate(SashingFabricLayout, new DataTemplate(LoadSashingFabricTemplate));
            // The quilt block template is built in code rather than by a loader method, and its
            // factory lambda runs once for each item the list creates.
            BindableLayout.SetItemTemplate(QuiltBlocksCollection, CreateQuiltBlockItemTemplate());
            BindableLayout.SetItemTemplate(ViewModesView, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetItemTemplate(UnitsView, new DataTemplate(new UnitTemplate(this).LoadDataTemplate));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Hide the busy indicator
        /// pride the overlay
        /// </summary>
        public void IdleMode()
        {
            // Closes the current popup, which is the busy indicator when BusyMode pushed it last;
            // the two are meant to be called as a pair.
            PopupManager.Popup.Close();                       // close the overlay
        }

        /// <summary>
        /// display the busy indicator
        /// pride the overlay
        /// </summary>
        public async void BusyMode()
        {
            // display the screen
            await PopupManager.PushAsync(new BusyIndicator());
        }

        /// <summary>
        /// Displays the warning message on the UI.
        /// </summary>
        /// <param name="message">The warning message to display.</param>
        public void DisplayWarning(string message)
        {
            // A null or empty message hides the label and clears its background. Otherwise the
            // color depends on the saved theme preference, which defaults to Dark when none is
            // stored: Light gives 8b0000 and any other value gives DF662C.
            WarningLabel.IsVisible = !string.IsNullOrEmpty(message);
            WarningLabel.Text = message;
            WarningLabel.BackgroundColor = !string.IsNullOrEmpty(message)
               ? ((ApplicationTheme)Preferences.Get(nameof(ApplicationTheme),
                   (int)ApplicationTheme.Dark) is ApplicationTheme.Light)
                   ? ColorConverters.FromHex("8b0000")
                   : ColorConverters.FromHex("DF662C")
               : null;
        }

        /// <summary>
        /// Builds the item template of the quilt block list.
        /// </summary>
        private DataTemplate CreateQuiltBlockItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The wrapping stack carries the help-cursor trigger, so the cursor applies to the
                // whole item around the card.
                var layout = new VerticalStackLayout();

                // help cursor while the help mode is active
                var helpTrigger = new DataTrigger(typeof(VerticalStackLayout))
                {
                    Binding = new Binding("BindingContext.IsHelpButtonClicked", source: QuiltBlocksCollection),
                    Value = true
                };
                // The trigger binds to QuiltBlocksCollection itself, so it reads the list's view
                // model rather than the item. The Help cursor is set while IsHelpButtonClicked is
                // true and removed when it turns false.
                helpTrigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Help });
                layout.Triggers.Add(helpTrigger);

                var card = new QuiltItemCardView();
                card.SetValue(QuiltItemCardView.AspectProperty, Aspect.AspectFit);
                // The edit command comes from CanvasRightTabView's view model, and the "."
                // parameter passes the whole item to it.
                card.SetBinding(QuiltItemCardView.CommandProperty, new Binding("BindingContext.QuiltBlockDesignEditCommand", source: CanvasRightTabView));
                card.SetBinding(QuiltItemCardView.CommandParameterProperty, new Binding("."));
                // The converter is resolved once, when the template is created. If the key is
                // missing, the cast of null gives no converter and BlockImg is bound without
                // conversion.
                card.SetBinding(QuiltItemCardView.ImageProperty, new Binding("BlockImg", converter: (IValueConverter)GetStaticResource("Base64ToImageSourceConverter")));
                card.SetBinding(QuiltItemCardView.TextProperty, new Binding("QuiltBlock.Name"));
                card.SetValue(QuiltItemCardView.UniCodeProperty, FontIcons.Quilt_block_edit_32);
                card.SetBinding(QuiltItemCardView.ItemSelectedProperty, new Binding("IsItemSelected"));
                card.SetValue(QuiltItemCardView.RightIconToolTipTextProperty, AppResources.edit_button);

                // selected card
                var selectedTrigger = new DataTrigger(typeof(QuiltItemCardView))
                {
                    Binding = new Binding("IsItemSelected"),
                    Value = true
                };
                // The setter values are theme bindings, so the primary colors follow theme changes
                // while the card stays selected. The opposite trigger below handles IsItemSelected
                // being false.
                selectedTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = ThemeBinding("QuiltLightPrimary", "QuiltDarkPrimary") });
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeBinding("QuiltLightPrimary", "QuiltDarkPrimary") });
                card.Triggers.Add(selectedTrigger);

                // unselected card
                var unselectedTrigger = new DataTrigger(typeof(QuiltItemCardView))
                {
                    Binding = new Binding("IsItemSelected"),
                    Value = false
                };
                unselectedTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = ThemeBinding("GrayBorderColor", "QuiltDarkResource") });
                unselectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeBinding("LightBackgroundColor", "QuiltDarkPageBackground") });
                card.Triggers.Add(unselectedTrigger);

                var tapGesture = new TapGestureRecognizer();
                // Tapping the card selects the block through a command on the same view model as
                // editing, again passing the item as the parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BlockItemSelectedCommand", source: CanvasRightTabView));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                card.GestureRecognizers.Add(tapGesture);

                layout.Children.Add(card);
                return layout;
            });
        }

        /// <summary>
        /// Binding that follows the application theme between two resources.
        /// </summary>
        private BindingBase ThemeBinding(string lightKey, string darkKey)
        {
            // Both resources are looked up once, here. For example,
            // ThemeBinding("GrayBorderColor", "QuiltDarkResource") yields the second resource
            // under a Dark theme and the first under Light or Unspecified.
            return new Binding(nameof(Application.RequestedTheme), source: Application.Current,
                converter: new ThemeValueConverter(GetStaticResource(lightKey), GetStaticResource(darkKey)));
        }

        /// <summary>
        /// Looks a resource up in the view and then in the application.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // The view's own resources take precedence. The application's resources come next, and
            // the method returns null when there is no current application or neither dictionary
            // has the key.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) ? value : null;
        }
        #endregion

        private sealed class ThemeValueConverter : IValueConverter
        {
            private readonly object _light;
            private readonly object _dark;

            public ThemeValueConverter(object light, object dark)
            {
                _light = light;
                _dark = dark;
            }

            /// <summary>
            /// Any value other than AppTheme.Dark, including Unspecified, selects the light
            /// resource.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is AppTheme.Dark ? _dark : _light;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => value;
        }
    }
}
