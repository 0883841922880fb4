using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mopups.Interfaces;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Services.Interfaces;

namespace quasaBex.Quilting.ViewModels;

/// <summary>The quilt templates popup: pick a template, OK hands it to the canvas.</summary>
public partial class QuiltTemplatesPopupViewModel : BaseViewModel
{
	private readonly IQuiltLayoutService _layoutService;
	private readonly IPopupNavigation _popupNavigation;
	private Action<QuiltProjectFile> _updatePresetQuilt;

	public QuiltTemplatesPopupViewModel(IQuiltLayoutService layoutService, IPopupNavigation popupNavigation)
	{
		_layoutService = layoutService;
		_popupNavigation = popupNavigation;
		Title = "Quilt templates";
		// This command is built by hand rather than generated, and despite its name it runs
		// SelectQuilt synchronously.
		SelectedQuiltAsyncCommand = new RelayCommand<PresetQuiltModel>(SelectQuilt);
	}

	public IRelayCommand<PresetQuiltModel> SelectedQuiltAsyncCommand { get; }

	public ObservableCollection<PresetQuiltModel> QuiltLayouts { get; } = [];

	[ObservableProperty]
	private PresetQuiltModel _selectedLayout;

	/// <summary>Lists the templates; the one matching the current layout is selected.</summary>
	public void UpdatePresetSelection(Action<QuiltProjectFile> updatePresetQuilt, QuiltLayout quiltLayout)
	{
		// Kept for OK. Each call replaces the previous callback.
		_updatePresetQuilt = updatePresetQuilt;
		QuiltLayouts.Clear();
		foreach (var preset in _layoutService.GetPresetQuilts())
			QuiltLayouts.Add(new PresetQuiltModel { QuiltName = preset.Header.ProjectName, QuiltProjectFile = preset });
		// Preselects the template with the same columns and rows as the current layout. With no
		// match the first template is taken, and with no templates nothing is marked.
		SelectQuilt(QuiltLayouts.FirstOrDefault(q => q.QuiltProjectFile.Layout.Columns == quiltLayout?.Columns && q.QuiltProjectFile.Layout.Rows == quiltLayout?.Rows) ?? QuiltLayouts.FirstOrDefault());
	}

	private void SelectQuilt(PresetQuiltModel preset)
	{
		foreach (var item in QuiltLayouts)
			item.IsSelectedQuilt = item == preset;
		SelectedLayout = preset;
	}

	[RelayCommand]
	private async Task ConfirmPreQuilt()
	{
		// With nothing selected, OK only closes the popup.
		if (SelectedLayout is not null)
			_updatePresetQuilt?.Invoke(SelectedLayout.QuiltProjectFile);
		await CancelPopup();
	}

	[RelayCommand]
	private async Task CancelPopup()
	{
		if (_popupNavigation.PopupStack.Count > 0)
			await _popupNavigation.PopAsync();
	}

	[RelayCommand]
	private void Help() => IsInHelpMode = !IsInHelpMode;
}

/// <summary>The block design popup: pick a design, OK hands it to the canvas.</summary>
public partial class QuiltblockDesignViewModel : BaseViewModel
{
	private readonly IQuiltBlockDesignService _blockDesignService;
	private Func<QuiltBlockItem, Task> _confirmed;

	public QuiltblockDesignViewModel(IQuiltBlockDesignService blockDesignService) => _blockDesignService = blockDesignService;

	public event EventHandler ClosePopupRequested;

	public ObservableCollection<QuiltBlockItem> QuiltBlockItems { get; } = [];

	[ObservableProperty]
	private QuiltBlockItem _selectedQuiltBlockItem;

	public void Load(QuiltBlockItem selected, Func<QuiltBlockItem, Task> confirmed)
	{
		_confirmed = confirmed;
		QuiltBlockItems.Clear();
		foreach (var item in _blockDesignService.GetBlockDesigns())
			QuiltBlockItems.Add(item);
		// Reselects the design whose block Id equals the passed one. With no match the first
		// design is taken.
		SelectedQuiltItem(QuiltBlockItems.FirstOrDefault(i => i.QuiltBlock.Id == selected?.QuiltBlock.Id) ?? QuiltBlockItems.FirstOrDefault());
	}

	[RelayCommand]
	private void SelectedQuiltItem(QuiltBlockItem item)
	{
		foreach (var block in QuiltBlockItems)
			block.IsItemSelected = block == item;
		SelectedQuiltBlockItem = item;
	}

	/// <summary>From the popup's XAML: the parameter is the tapped tile, whose context is the item.</summary>
	[RelayCommand]
	private void SelectQuiltBlock(object tile) => SelectedQuiltItem((tile as BindableObject)?.BindingContext as QuiltBlockItem ?? tile as QuiltBlockItem);

	[RelayCommand]
	private async Task ConfirmQuiltBlock()
	{
		// The callback is awaited before the close request, so it finishes while the popup is
		// still open. If it throws, the popup stays open.
		if (SelectedQuiltBlockItem is not null && _confirmed is not null)
			await _confirmed(SelectedQuiltBlockItem);
		CancelPopup();
	}

	[RelayCommand]
	private void CancelPopup() => ClosePopupRequested?.Invoke(this, EventArgs.Empty);

	[RelayCommand]
	private void Help() => IsInHelpMode = !IsInHelpMode;
}

public partial class CanvasSaveChangesPopupViewModel : BaseViewModel { }

public partial class MeasurementPopupViewmodel : BaseViewModel { }

public partial class VaultScreenPageViewModel : BaseViewModel { }
