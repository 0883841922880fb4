/*
 * Builds the mat-capture popup's view tree in code, binds it to a PrepareCaptureViewModel, and
 * calls that view model's Initialize each time the page appears; the mat rows come from
 * CraftingMatItems and the buttons call the view model's close and apply commands.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class PrepareCapturePopup : ContentPage
{
	private Frame mainFrame;
	private Grid mainGrid;
	private Label lblTitle;
	private Grid subGrid;
	private Label lblSubTitle;
	/// <summary>
	/// Each mat row's tap binding also uses this list as its source, reading the CraftingMatChanged
	/// command from the list's BindingContext.
	/// </summary>
	private StackLayout matItemList;
	private Grid okCancelGrid;
	private StackLayout okCancelStack;
	private Button cancelBtn;
	private Button okBtn;
	private HelpView helpView;

	public PrepareCapturePopup(ViewModels.PrepareCaptureViewModel viewModel)
	{
		InitializeComponent();
		// Set after InitializeComponent, so the bindings created there resolve against this view
		// model.
		BindingContext = viewModel;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		(BindingContext as ViewModels.PrepareCaptureViewModel)?.Initialize();
	}

	/// <summary>
	/// Resolves localized text through the I18n markup extension, without a service provider.
	/// </summary>
	private static object Translate(LanguageKeys key)
	{
		return ((IMarkupExtension)new I18n { Name = key }).ProvideValue(null);
	}

	/// <summary>
	/// Builds the view tree in code; helpView is added last and spans all three rows, so it draws
	/// above the title, mat list and buttons.
	/// </summary>
	private void InitializeComponent()
	{
		bool isMacCatalyst = DeviceInfo.Platform == DevicePlatform.MacCatalyst;
		bool isIos = DeviceInfo.Platform == DevicePlatform.iOS;
		bool isAndroid = DeviceInfo.Platform == DevicePlatform.Android;

		Shell.SetPresentationMode(this, PresentationMode.Modal);
		BackgroundColor = new Color(0f, 0f, 0f, 0.1254902f);
		HideSoftInputOnTapped = true;

		mainFrame = new Frame
		{
			CornerRadius = 12f,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			WidthRequest = 350d,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			Padding = new Thickness(0d),
			Margin = new Thickness(0d)
		};

		mainGrid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star)
			},
			BackgroundColor = Colors.Transparent,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.StartAndExpand,
			RowSpacing = 0d,
			Padding = new Thickness(8d)
		};

		var titleGrid = new Grid
		{
			BackgroundColor = Colors.Transparent,
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(44d)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(44d))
			},
			Margin = new Thickness(0d),
			Padding = new Thickness(0d)
		};
		Grid.SetRow(titleGrid, 0);

		lblTitle = new Label
		{
			AutomationId = "automation_Title_lbl_preparecapturepopup",
			Margin = new Thickness(0d),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			HorizontalTextAlignment = TextAlignment.Center,
			StyleClass = new List<string> { "LabelPanelHeadingT" }
		};
		Grid.SetColumn(lblTitle, 1);
		lblTitle.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_title_capture_mat));
		titleGrid.Children.Add(lblTitle);

		var helpFrame = new Frame
		{
			HeightRequest = 44d,
			WidthRequest = 44d,
			HasShadow = false,
			Padding = new Thickness(0d),
			Margin = new Thickness(0d),
			CornerRadius = 12f
		};
		Grid.SetColumn(helpFrame, 2);
		helpFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("HelpButtonBackgroundColor"));

		var helpIcon = new Label
		{
			AutomationId = "automation_HelpIcon_lbl_preparecapturepopup",
			Padding = new Thickness(0d),
			Margin = isMacCatalyst ? new Thickness(-2d, 0d, 0d, 0d) : new Thickness(0d),
			FontSize = 44d,
			Text = FontIcons.Help,
			HorizontalOptions = LayoutOptions.Center
		};
		helpIcon.SetValue(HelpView.IDProperty, HelpView.ID.not_a_helpid_toggle_help_mode);
		helpIcon.SetValue(Label.FontFamilyProperty, Application.Current.Resources["FontIcons"]);
		helpIcon.SetBinding(Label.TextColorProperty, new Binding("HelpButtonIconColor"));

		var helpTap = new TapGestureRecognizer();
		helpTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleHelpMode"));
		helpTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
		helpIcon.GestureRecognizers.Add(helpTap);

		helpFrame.Content = helpIcon;
		titleGrid.Children.Add(helpFrame);
		mainGrid.Children.Add(titleGrid);

		var contentGrid = new Grid
		{
			BackgroundColor = Colors.Transparent
		};
		Grid.SetRow(contentGrid, 1);

		subGrid = new Grid
		{
			Padding = new Thickness(24d, 0d, 24d, 0d),
			Margin = new Thickness(24d, 0d, 24d, 0d),
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star),
				new RowDefinition(GridLength.Auto)
			},
			RowSpacing = isIos ? 10d : isAndroid ? 15d : 20d
		};
		if (isIos || isAndroid)
		{
			subGrid.WidthRequest = 300d;
		}

		lblSubTitle = new Label
		{
			AutomationId = "automation_QuestionCaption_lbl_preparecapturemat",
			Margin = new Thickness(0d, 10d, 0d, 0d),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.StartAndExpand,
			StyleClass = new List<string> { "QuestionLabelCaption" }
		};
		Grid.SetRow(lblSubTitle, 0);
		lblSubTitle.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_capture_mat_selection_question));
		subGrid.Children.Add(lblSubTitle);

		matItemList = new StackLayout
		{
			Margin = new Thickness(0d),
			HorizontalOptions = LayoutOptions.StartAndExpand,
			Spacing = isMacCatalyst ? 10d : 0d
		};
		Grid.SetRow(matItemList, 1);
		matItemList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CraftingMatItems"));
		matItemList.SetValue(HelpView.IDProperty, HelpView.ID.helpid_cnc_0519_capture_from_device_capture_mat_matsize);
		BindableLayout.SetItemTemplate(matItemList, CreateMatItemTemplate());
		subGrid.Children.Add(matItemList);

		contentGrid.Children.Add(subGrid);
		mainGrid.Children.Add(contentGrid);

		okCancelGrid = new Grid
		{
			Margin = new Thickness(24d, 10d, 24d, 15d),
			VerticalOptions = LayoutOptions.EndAndExpand
		};
		Grid.SetRow(okCancelGrid, 2);

		okCancelStack = new StackLayout
		{
			IsVisible = true,
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			Spacing = 16d
		};

		cancelBtn = new Button
		{
			WidthRequest = 132d,
			HeightRequest = 44d,
			AutomationId = "Automation_Cancel",
			StyleClass = new List<string> { "CancelButton" }
		};
		cancelBtn.SetValue(Button.TextProperty, Translate(LanguageKeys.emb_btn_cancel));
		cancelBtn.SetBinding(Button.CommandProperty, new Binding("ClosePrepareCaptureCommand"));
		cancelBtn.SetValue(HelpView.IDProperty, HelpView.ID.helpid_cnc_0519_capture_from_device_capture_mat_matsize_cancel);
		okCancelStack.Children.Add(cancelBtn);

		okBtn = new Button
		{
			WidthRequest = 132d,
			HeightRequest = 44d,
			Text = "OK",
			Padding = new Thickness(5d, 0d, 5d, 0d),
			AutomationId = "Automation_Next",
			StyleClass = new List<string> { "OKButton" }
		};
		okBtn.SetBinding(Button.CommandProperty, new Binding("ApplyPrepareCaptureCommand"));
		okBtn.SetValue(HelpView.IDProperty, HelpView.ID.helpid_cnc_0519_capture_from_device_capture_mat_matsize_ok);

		var cannotChooseNextTrigger = new DataTrigger(typeof(Button))
		{
			Binding = new Binding("CanChooseNextPage"),
			Value = "False",
			Setters =
			{
				new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("PanelButtonPressedInactiveBackground") },
				new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("PanelButtonInactiveText") }
			}
		};
		okBtn.Triggers.Add(cannotChooseNextTrigger);
		okCancelStack.Children.Add(okBtn);

		okCancelGrid.Children.Add(okCancelStack);
		mainGrid.Children.Add(okCancelGrid);

		helpView = new HelpView
		{
			AutomationId = "automation_Help_helpview_preparecapturepopup"
		};
		Grid.SetRow(helpView, 0);
		Grid.SetRowSpan(helpView, 3);
		helpView.SetBinding(HelpView.IsInHelpModeProperty, new Binding("IsInHelpMode"));
		helpView.SetBinding(HelpView.HelpCommandProperty, new Binding("HelpCommand"));
		helpView.SetValue(HelpView.SearchElementProperty, mainGrid);
		mainGrid.Children.Add(helpView);

		mainFrame.Content = mainGrid;
		Content = mainFrame;
	}
}
