using System.Windows.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Mopups.Services;

using static Cyvarix.Crafting.ViewModels.CommonShapesViewModel;
using quasaBex.App.Shared.Models;
namespace Cyvarix.Crafting.Views.Controls;

public partial class PickerItemWithIconPopup
{
	/// <summary>
	/// Raised with the tapped item only after this popup has been dismissed; with no subscribers
	/// the choice is simply dropped.
	/// </summary>
	public event Action<ShapeDropDownModel> ItemSelected;

	public ICommand ItemTappedCommand { get; }

	public PickerItemWithIconPopup(
		IEnumerable<ShapeDropDownModel> items,
		ShapeDropDownModel selectedValue)
	{
		InitializeComponent();

		LoadData();

		// Created before BindingContext is set because the property raises no change notification,
		// so XAML bindings read it only once.
		ItemTappedCommand = new Command<ShapeDropDownModel>(OnItemTapped);

		BindingContext = this;
	}

	private async void OnItemTapped(ShapeDropDownModel selectedItem)
	{
		// Awaits the animated pop of the topmost popup first, so subscribers run after this popup
		// is gone.
		await MopupService.Instance.PopAsync(true);
		ItemSelected?.Invoke(selectedItem);
	}

	private void LoadData()
	{
		var pickerSource = MakePickerItemSource();

		// pickerItems is defined in the XAML, so InitializeComponent must already have run or this
		// reference is null.
		BindableLayout.SetItemsSource(pickerItems, pickerSource);
	}

	public ICollection<ShapeDropDownModel> MakePickerItemSource()
	{
        // Resolved from the app's MAUI service container on each call, which needs the application
        // handler to exist.
        var i18n = Application.Current.Handler.MauiContext.Services.GetService<II18n>();
        return new ShapeDropDownModel[] {
            new ShapeDropDownModel
            {
                Icon  = FontIcons.None,
                Text = i18n.GetString2(LanguageKeys.common_shape_no_border, "No Border"),
                IndexValue = "NoBorder"
            },
            new ShapeDropDownModel
            {
                Icon  = FontIcons.Border_offset,
                Text = i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_add_border, "Add Border"),
                IndexValue = "AddBorder",
            },
            new ShapeDropDownModel
			{
				Icon = FontIcons.Seam_allowance_44,
				Text = i18n.GetString2(LanguageKeys.common_shape_add_seam_allowance, "Add Seam Allowance"),
				IndexValue = "AddSeamAllowance",
			},
        };
	}
}
