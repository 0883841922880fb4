namespace EmbroideryApp.Views.Controls.VaultLibrary {
    public partial class RecentFilesView : global::Microsoft.Maui.Controls.ContentView {
        
        private double width;
        
        private double height;
        
        /// <summary>
        /// Static, so the tap count and the pending item are shared by every instance of this view;
        /// taps on two instances within the same window are counted together.
        /// </summary>
        private static int _tapCount;
        
        private static global::EmbroideryApp.ViewModels.VaultLibrary.FileCardViewModel _selectedItem;
        
        private double coachmark2posX;
        
        private double coachmark2posY;
        
        private double coachmark3posX;
        
        private double coachmark3posY;
        
        private global::EmbroideryApp.ViewModels.VaultLibrary.RecentFilesViewModel _viewModel;
        
        private int currentCoachmarkIndex;
        
        private int lastYScroll;
        
        private double scrollViewWidth;
        
        public RecentFilesView() {
            #if WINDOWS
            try { this.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "ContainerBackground"); } catch {}
            #endif
            this.InitializeComponent();
            this.outerStack.SizeChanged += this.OuterStack_SizeChanged;
            // The view model comes from the app's service container through the main page's
            // handler, so this view can only be built after the main page has a handler.
            this.BindingContext = global::Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<global::EmbroideryApp.ViewModels.VaultLibrary.RecentFilesViewModel>(((global::Microsoft.Maui.IElementHandler)global::Microsoft.Maui.Controls.Application.Current.MainPage.Handler).MauiContext.Services);
            this.RegisterMessengers();
        }
        
        public event global::System.EventHandler<global::EmbroideryApp.Models.CoachMarksIndexChangedEventArgs> RecentFilesViewCoachMarkIndexChanged;
        
        private void RegisterMessengers() {
            try {
                // The check keeps a second registration for the same recipient from throwing. Any
                // exception is swallowed, so the view simply receives no coach-mark messages.
                if ((global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.IsRegistered<global::EmbroideryApp.Models.CoachMarksMessenger>(this) != true)) {
                    global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<global::EmbroideryApp.Models.CoachMarksMessenger>(this, new global::CommunityToolkit.Mvvm.Messaging.MessageHandler<object, global::EmbroideryApp.Models.CoachMarksMessenger>((recipient, message) => {
                                this.TriggerCoachMarkIndexChangedEvent(message.Index);
                            }));
                }
            }
            catch (global::System.Exception) {
            }
        }
        
        private void HeaderParentLayoutSizeChanged(object sender, global::System.EventArgs e) {
        }
        
        private void OuterStack_SizeChanged(object sender, global::System.EventArgs e) {
        }
        
        private void CalculateCoachMarkPositions() {
            this.CalculateCanvasCoachmarkPositions();
            this.CalculateRecentFilesCoachmarkPositions();
            double coachmark5posX;
            double coachmark5posY;
            (coachmark5posX, coachmark5posY) = this.GetAbsolutePosition(this.grid12by24);
        }
        
        private void CalculateRecentFilesCoachmarkPositions() {
            this.coachmark2posX = (this.recent_view_stack_layout.Bounds.Left + this.RecentLabel.Bounds.Left);
            this.coachmark2posY = (this.recent_view_stack_layout.Bounds.Top + this.canvas_size_grid.Bounds.Top);
        }
        
        private void CalculateCanvasCoachmarkPositions() {
            this.coachmark3posX = this.outerStack.Bounds.Left;
            var beigeGridX = this.beigegrid.Bounds.Left;
            var canvasSizeGridX = this.canvas_size_grid.Bounds.Left;
            var outerStackX = this.outerStack.Bounds.Left;
            var canvas1224borderParentLayoutX = this.canvas_1224_border_parent_layout.Bounds.Left;
            var canvas1224borderX = this.canvas_1224_border.Bounds.Left;
            this.coachmark3posY = (this.beigegrid.Bounds.Top + this.canvas_size_grid.Bounds.Top);
        }
        
        /// <summary>
        /// Positions are recalculated on every call, so a resize re-sends the current coach-mark
        /// with fresh coordinates. Only indexes 2 and 3 raise the event.
        /// </summary>
        private void TriggerCoachMarkIndexChangedEvent(int index) {
            this.currentCoachmarkIndex = index;
            this.CalculateCoachMarkPositions();
            switch (index) {
                case 2:
                    this.RecentFilesViewCoachMarkIndexChanged?.Invoke(this, new global::EmbroideryApp.Models.CoachMarksIndexChangedEventArgs(this.coachmark3posX, this.coachmark3posY, false));
                    break;
                case 3:
                    this.RecentFilesViewCoachMarkIndexChanged?.Invoke(this, new global::EmbroideryApp.Models.CoachMarksIndexChangedEventArgs(this.coachmark2posX, this.coachmark2posY, false));
                    break;
            }
        }
        
        /// <summary>
        /// This sums the Bounds offsets of the element and each VisualElement ancestor up to the
        /// root. Any scroll offset is not subtracted.
        /// </summary>
        public (double X, double Y) GetAbsolutePosition(global::Microsoft.Maui.Controls.VisualElement element) {
            double absoluteX = element.Bounds.X;
            double absoluteY = element.Bounds.Y;
            global::Microsoft.Maui.Controls.VisualElement parent = (element.Parent as global::Microsoft.Maui.Controls.VisualElement);
            while (parent != null) {
                absoluteX += parent.Bounds.X;
                absoluteY += parent.Bounds.Y;
                parent = parent.Parent as global::Microsoft.Maui.Controls.VisualElement;
            }
            return (absoluteX, absoluteY);
        }
        
        protected override void OnParentChanged() {
            base.OnParentChanged();
        }
        
        protected override void OnParentSet() {
            base.OnParentSet();
        }
        
        protected override void OnParentChanging(global::Microsoft.Maui.Controls.ParentChangingEventArgs args) {
            base.OnParentChanging(args);
        }
        
        /// <summary>
        /// Once the card list has been laid out, this scrolls to the card whose view model equals
        /// SelectedFile. It does nothing until a view model with a selection is bound.
        /// </summary>
        private async void FlexControl_SizeChanged(object sender, global::System.EventArgs e) {
            global::System.Collections.Generic.IList<global::Microsoft.Maui.IView> children = this.FlexControl.Children;
            if ((((children != null) 
                        && global::System.Linq.Enumerable.Any(children)) 
                        && ((this._viewModel != null) 
                        && (this._viewModel.SelectedFile != null)))) {
                foreach (global::Microsoft.Maui.IView child in children) {
                    global::Microsoft.Maui.Controls.BindableObject bindable = child as global::Microsoft.Maui.Controls.BindableObject;
                    if ((bindable != null)) {
                        // This is a direct cast, so a child whose BindingContext is not a
                        // FileCardViewModel throws here.
                        global::EmbroideryApp.ViewModels.VaultLibrary.FileCardViewModel itemTemplateContext = ((global::EmbroideryApp.ViewModels.VaultLibrary.FileCardViewModel)(bindable.BindingContext));
                        if (((itemTemplateContext != null) 
                                    && itemTemplateContext.Equals(this._viewModel.SelectedFile))) {
                            // The card is first brought into view, and the second call then aligns
                            // its top edge (Frame.Y) with the top of the viewport while keeping
                            // the horizontal offset.
                            await this.ScrollControl.ScrollToAsync((global::Microsoft.Maui.Controls.Element)child, global::Microsoft.Maui.Controls.ScrollToPosition.MakeVisible, false);
                            await this.ScrollControl.ScrollToAsync(this.ScrollControl.ScrollX, child.Frame.Y, false);
                            return;
                        }
                    }
                }
            }
        }
        
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            this._viewModel = this.BindingContext as global::EmbroideryApp.ViewModels.VaultLibrary.RecentFilesViewModel;
        }
        
        /// <summary>
        /// Repeated allocations of the same size return early, so the header is rearranged only
        /// when the size actually changes.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            if ((width == this.width) 
                        && (height == this.height)) {
                return;
            }
            this.width = width;
            this.height = height;
            // The changes are dispatched rather than applied during the size pass. A
            // taller-than-wide area stacks the sections vertically and places the labels in one
            // column; otherwise the sections sit side by side and the labels share row 1.
            this.Dispatcher.Dispatch(() => {
                        if ((width < height)) {
                            this.outerStack.Orientation = global::Microsoft.Maui.Controls.StackOrientation.Vertical;
                            this.welcome_label.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
                            this.welcome_label.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 0);
                            this.crafting_label.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
                            this.crafting_label.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 2);
                        }
                        else {
                            this.outerStack.Orientation = global::Microsoft.Maui.Controls.StackOrientation.Horizontal;
                            this.welcome_label.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
                            this.welcome_label.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
                            this.crafting_label.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 2);
                            this.crafting_label.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
                        }
                    });
        }
        
        private void FileCardTapped(object sender, global::System.EventArgs e) {
            // Only the first tap of a burst starts the 250 ms timer; later taps inside that window
            // just raise the count, so the timer callback can tell a double tap from a single tap.
            if ((_tapCount < 1)) {
                global::System.TimeSpan timeSpan = new global::System.TimeSpan(0, 0, 0, 0, 250);
                // A card whose view model reports IsSupported false is ignored before the timer
                // starts, so its taps never select or open anything. A Parameter that is not a
                // FileCardViewModel makes this line throw.
                if (!((e as global::Microsoft.Maui.Controls.TappedEventArgs).Parameter as global::EmbroideryApp.ViewModels.VaultLibrary.FileCardViewModel).IsSupported) {
                    return;
                }
                _selectedItem = (e as global::Microsoft.Maui.Controls.TappedEventArgs).Parameter as global::EmbroideryApp.ViewModels.VaultLibrary.FileCardViewModel;
                global::Microsoft.Maui.Dispatching.DispatcherExtensions.StartTimer(this.Dispatcher, timeSpan, this.HandleFileCardTap);
            }
            _tapCount++;
        }
        
        /// <summary>
        /// Runs once per tap burst. Returning false stops the timer from repeating. The count and
        /// pending item are cleared so the next tap starts a new burst.
        /// </summary>
        private bool HandleFileCardTap() {
            // Two or more taps within the window count as a double tap; three quick taps also take
            // this branch.
            if ((_tapCount > 1)) {
                this._viewModel?.DoubleTapSelectItemCommand.Execute(_selectedItem);
            }
            else {
                this._viewModel?.SelectItemCommand.Execute(_selectedItem);
            }
            _tapCount = 0;
            _selectedItem = null;
            return false;
        }
        
        private void ScrollControl_Scrolled(object sender, global::Microsoft.Maui.Controls.ScrolledEventArgs e) {
            // The first Scrolled event after a width change, such as a rotation, only records the
            // new width. This keeps a layout-driven scroll from being taken as the user reaching
            // the bottom.
            if ((this.scrollViewWidth != this.ScrollControl.Width)) {
                this.scrollViewWidth = this.ScrollControl.Width;
                return;
            }
            bool scrolledDown = (((int)(e.ScrollY)) > this.lastYScroll);
            // This is the largest scroll offset. For example, content 1200 high in a 500-high view
            // gives 700, so more data loads once ScrollY passes 690 while moving down.
            int scrollViewHeight = ((int)(this.ScrollControl.ContentSize.Height - this.ScrollControl.Height));
            int currentScrollPosition = ((int)(e.ScrollY));
            // More data is requested only on downward movement within 10 units of the bottom;
            // scrolling back up near the end does not load again.
            if (((scrollViewHeight < (currentScrollPosition + 10)) 
                        && scrolledDown)) {
                // The load is started without awaiting it, so a new request can start on each
                // qualifying Scrolled event before the previous load finishes.
                global::EmbroideryApp.Extensions.TaskExtensions.FireAndForgetSafeAsync(this._viewModel.LoadMoreData());
            }
            this.lastYScroll = ((int)(e.ScrollY));
            this.scrollViewWidth = this.ScrollControl.Width;
        }
        
        /// <summary>
        /// The canvas grid moving or resizing changes the hint anchor, so the current index is
        /// re-raised with the new positions.
        /// </summary>
        private void canvas_size_grid_SizeChanged(object sender, global::System.EventArgs e) {
            this.TriggerCoachMarkIndexChangedEvent(this.currentCoachmarkIndex);
        }
    }
}
