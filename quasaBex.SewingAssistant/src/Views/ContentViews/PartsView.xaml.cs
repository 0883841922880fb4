/*
 * Shows a list of parts together with a part-details bottom sheet, and both use the same view
 * model. The constructor creates the sheet and sets the view model as the binding context of both
 * the view and the sheet. The PartsViewModel setter keeps both contexts in step when the model is
 * replaced. In compact viewports, tapping a card opens the sheet. In wider viewports it sends a
 * "SewingResourceTapped" message instead, and selecting a part scrolls it to the centre.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
    public partial class PartsView : ContentView
	{
        
        /// <summary>
        /// Bindable so that the padding can be set from XAML or through bindings; this class only
        /// stores the value.
        /// </summary>
        public static readonly BindableProperty PartDetailPaddingProperty = BindableProperty.Create(
            nameof(PartDetailPadding),
            typeof(Thickness),
            typeof(PartsView)
            );

        public Thickness PartDetailPadding
        {
            get
            {
                return (Thickness)GetValue(PartDetailPaddingProperty);
            }
            set
            {
                SetValue(PartDetailPaddingProperty,  value);
            }
        }

        private PartDetailsBottomSheet partDetailsBottomSheet;
        /// <summary>
        /// Kept in a field because the property has no getter, and the selection handler reads this
        /// field.
        /// </summary>
        private PartsViewModel _partsViewModel;
        public PartsViewModel PartsViewModel
        {
            set {
                _partsViewModel = value;
                BindingContext = value;
                partDetailsBottomSheet.BindingContext = value;
            }
        }

		public PartsView(PartsViewModel partsViewModel)
		{
			InitializeComponent();
            // The sheet is created here, so it exists on every constructor path before the setter
            // or the show and dismiss methods use it.
            partDetailsBottomSheet = new PartDetailsBottomSheet();
            partDetailsBottomSheet.BindingContext = partsViewModel;
			BindingContext = partsViewModel;
            _partsViewModel = partsViewModel;
		}

        /// <summary>
        /// Passes null, so the view and the sheet start with no view model until one is assigned.
        /// </summary>
        public PartsView():this(null) { BindingContextChanged += OnBindingContextChanged; }

        public bool IsPartDetailsLoaded()
        {
            return partDetailsBottomSheet != null && partDetailsBottomSheet.IsLoaded;
        }

        public void DismissPartDetailsBottomSheet()
        {
            // Not awaited, so the caller carries on before the sheet has finished closing.
            partDetailsBottomSheet.DismissAsync(true);
        }


        private async void LoadBottomSheet()
        {
            // Does nothing if the sheet is already loaded, so repeated taps do not show it twice.
            if (!partDetailsBottomSheet.IsLoaded)
            {
                await partDetailsBottomSheet.ShowAsync(true);
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            LoadBottomSheet();
        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For example, selecting the part with StepNumber 3 on a wide screen centres it in the
            // list, while the part with StepNumber 1 is not scrolled.
            if (DisplayUtility.ViewportSize != ViewportSize.Compact && e.CurrentSelection.Count == 1)
            {
                Part item = e.CurrentSelection[0] as Part;
                if (item != null && item.StepNumber != 1)
                {
                    (sender as CollectionView).ScrollTo(item, position: ScrollToPosition.Center);
                }
            }

            // Selects the first part again so the list is not left empty while a model is set;
            // this runs the handler once more.
            if (e.CurrentSelection.Count == 0 && _partsViewModel != null) { 
                partsCollectionView.SelectedItem = _partsViewModel.Parts.FirstOrDefault();
            }
            
            System.Console.WriteLine(sender.ToString());
        }

        private void NumberedtemCard_Tapped(object sender, EventArgs e)
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                LoadBottomSheet();
            }
            else
            {
                WeakReferenceMessenger.Default.Send<string>("SewingResourceTapped");
            }
        }
    }
}
