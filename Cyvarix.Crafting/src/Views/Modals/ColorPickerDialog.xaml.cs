/*
 * A color picker popup page that binds a ColorPickerDialogViewModel as its binding context and
 * sizes itself to the window. Each size allocation first caps the frame height to fit the parent
 * page, then runs the base layout, then stretches the help overlays to match the laid-out frame
 * and grids. Showing and hiding the popup sends string messages through the default
 * WeakReferenceMessenger that ask for the top menu to be disabled and re-enabled.
 */
using Mopups.Pages;
using Color = Microsoft.Maui.Graphics.Color;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerDialog : PopupPage, IGenericViewModel<ColorPickerDialogViewModel> {
        public ColorPickerDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// The frame height is set before base layout so the layout pass uses the capped value; the
        /// overlays are sized afterwards because they copy measured sizes. On platforms other than
        /// WinUI and Android, the tab and color overlays are made visible and sized to their grids.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {

            OnSizeChangedImpl();

            base.OnSizeAllocated(width, height);

            AdjustHelpViewToMainFrameSizeIfNonEmpty();

            if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android) {
                this.help_color.HeightRequest = this.topGrid.Height;
                this.help_color.WidthRequest = this.topGrid.Width;
                this.help_color.IsVisible = true;

                this.help_Tab.HeightRequest = this.tabsGrid.Height;
                this.help_Tab.WidthRequest = this.tabsGrid.Width;
                this.help_Tab.IsVisible = true;
            }
        }

        /// <summary>
        /// Applies only on iOS and MacCatalyst; a zero width or height means the frame is not laid
        /// out yet, so the last requests are kept.
        /// </summary>
        private void AdjustHelpViewToMainFrameSizeIfNonEmpty() {
            if ((DeviceInfo.Platform != DevicePlatform.iOS && DeviceInfo.Platform != DevicePlatform.MacCatalyst)) {
                return;
            }
            if (this.frame.Width > 0 && this.frame.Height > 0) {
                this.helpView.WidthRequest = this.frame.Width;
                this.helpView.HeightRequest = this.frame.Height;
                this.okCancelHelpView.HeightRequest = this.frame.Height;
                this.okCancelHelpView.WidthRequest = this.frame.Width;
            }
        }

        /// <summary>
        /// The frame can settle after OnSizeAllocated has run, so the help views are synced again
        /// here.
        /// </summary>
        private void Frame_SizeChanged(object sender, EventArgs e) {
            AdjustHelpViewToMainFrameSizeIfNonEmpty();
        }

        /// <summary>
        /// Refreshed in OnBindingContextChanged, so it tracks whatever the ViewModel setter or XAML
        /// binding assigns.
        /// </summary>
        private ColorPickerDialogViewModel _viewModel;

        #region Fields & Properties

        public ColorPickerDialogViewModel ViewModel {
            get => BindingContext as ColorPickerDialogViewModel;
            set => base.BindingContext = value;
        }

        public void SetViewModel(ColorPickerDialogViewModel viewModel) {
            this.ViewModel = viewModel;
        }

        public ColorPickerDialogViewModel GetViewModel() {
            return this.ViewModel;
        }
        #endregion

        #region Event handlers
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            _viewModel = BindingContext as ColorPickerDialogViewModel;
        }
        protected override void OnAppearing() {
            base.OnAppearing();

            // Any recipient registered for string messages receives this; OnDisappearing sends the
            // matching "enableTopMenu".
            WeakReferenceMessenger.Default.Send("disableTopMenu");
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            WeakReferenceMessenger.Default.Send("enableTopMenu");
        }
        #endregion


        #region Private methods


        /// <summary>
        /// Update colorpicker size and padding when dialog size has changed
        /// </summary>
        private void OnSizeChangedImpl() {

            // Walks up the parent chain to the nearest Page, returning null if the root is reached
            // without one.
            Page FindPage(Element element) {
                if (element.Parent is Page || element.Parent == null) {
                    return element.Parent as Page;
                }
                return FindPage(element.Parent);
            }

            this.tabContentScrollView.EnableScrolling(false);
            Page parentPage = FindPage(this.frame);
            if (parentPage != null) {

                var maxHeight = 691; // full height to see everything without scroll. 
                var minSidePadding = 60d; // don't allow frame height to reach window height without this padding in any direction (top,bottom)
                var topMargin = Math.Max(this.frame.Margin.Top, minSidePadding);
                var bottomMargin = Math.Max(this.frame.Margin.Bottom, minSidePadding);
                // Example: a 900-high page with margins under 60 gives 900 - 60 - 60 = 780, above
                // 691, so the frame is 691 and side padding is added; a 700-high page gives 580,
                // which becomes the frame height.
                var maxFrameHeight = parentPage.Height - topMargin - bottomMargin;

                if (maxFrameHeight > maxHeight) {
                    this.tabContentScrollView.Padding = new Thickness(32, 0, 32, 25);
                    this.frame.HeightRequest = maxHeight;
                }
                else {
                    this.frame.HeightRequest = maxFrameHeight;
                }
            }
        }
        #endregion


    }
}
