using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mopups.Interfaces;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.Views;
using quasaBex.Quilting.Views.Popup;
using quasaBex.Quilting.Views.SubgridViews;

namespace quasaBex.Quilting.ViewModels;

/// <summary>
/// The quilt canvas: the project, its drawn parts, the selection, zoom and menus.
/// </summary>
public partial class CanvasPageViewModel : INavigationParameterReceiver
{
	/// <summary>Navigation parameter: the .qpf file to open.</summary>
	public const string QuiltFilePathParameter = "QuiltFilePath";

	private readonly IQuiltLayoutService _layoutService;
	private readonly IRecentsService _recentsService;
	private readonly IQuiltBlockDesignService _blockDesignService;
	private readonly IPopupNavigation _popupNavigation;
	private readonly INavigationService _navigationService;
	private readonly IServiceProvider _services;
	private readonly SelectionEditor editor;
	private readonly bool enableAnimation = true;

	public CanvasPageViewModel(IQuiltLayoutService layoutService, IRecentsService recentsService, IQuiltBlockDesignService blockDesignService,
		IMenuLayoutService menuLayoutService, IPopupNavigation popupNavigation, INavigationService navigationService, IServiceProvider services)
	{
		_layoutService = layoutService;
		_recentsService = recentsService;
		_blockDesignService = blockDesignService;
		_popupNavigation = popupNavigation;
		_navigationService = navigationService;
		_services = services;
		editor = new SelectionEditor(this);
		// At start, CurrentPage and CurrentCanvasLayout are the same object.
		CurrentPage = CurrentCanvasLayout = new CanvasLayout(this);
		SideMenuItems = menuLayoutService.GetSideMenuItems();
		// The bottom bar holds the same MenuItemGroup instances as the side menu, so their
		// IsSelected state is shared.
		BottomNavigationBarItems = new ObservableCollection<MenuItemGroup>(SideMenuItems);
	}

	#region Project
	[ObservableProperty] private QuiltProjectData _quiltProjectData;
	[ObservableProperty] private bool _isInvalidFile;
	[ObservableProperty] private string _quiltProjectName;
	[ObservableProperty] private MeasurementUnits _units;
	[ObservableProperty] private double _quiltWidth;
	[ObservableProperty] private double _quiltHeight;
	[ObservableProperty] private double _sashingWidth;
	[ObservableProperty] private Fabric _selectedFabric;

	public QuiltProjectFile ProjectFile { get; private set; }
	public string QuiltFilePath { get; private set; }
	public QuiltLayout SelectedQuiltType => ProjectFile?.Layout;
	public QuiltSetting QuiltSetting { get; set; } = new();
	public ObservableCollection<QuiltBlockDesignInstance> QuiltBlockList { get; } = [];
	public QuiltBlockDesignInstance SelectedBlockDesignInstance { get; set; }
	public QuiltBlockItem SelectedQuiltDesign { get; set; }
	public List<QuiltBlockItem> BlockDesigns => ProjectFile?.BlockDesigns;
	public object Options { get; set; }
	public bool NeedRedesign { get; set; }

	/// <summary>Redraws the canvas; set by the page.</summary>
	public Action InvalidateCanvas { get; set; }

	public Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		// The == true is needed because a null dictionary makes the condition null instead of
		// false.
		if (parameters?.TryGetValue(QuiltFilePathParameter, out var path) == true)
		{
			QuiltFilePath = path as string;
			// The canvas shows nothing until GetData builds the data again.
			QuiltProjectData = null;
		}
		return Task.CompletedTask;
	}

	/// <summary>Loads the project (the file given on navigation, else a new quilt) and builds its drawn parts.</summary>
	public void GetData()
	{
		try
		{
			// A project is created or loaded only when none is set yet. A new quilt gets only the
			// first block design. A failed load leaves ProjectFile null.
			ProjectFile ??= QuiltFilePath is null
				? new QuiltProjectFile { Header = { ProjectName = "Quilt" }, BlockDesigns = [.. _blockDesignService.GetBlockDesigns().Take(1)] }
				: _recentsService.LoadAsync(QuiltFilePath).GetAwaiter().GetResult();
			QuiltProjectName = ProjectFile.Header.ProjectName;
			Units = ProjectFile.Header.MeasurementUnits;
			// These setters run their On…Changed handlers when the value differs. The handlers
			// write the same values back into the layout and do nothing while ProjectFile is null.
			IsModifyBorderEnabled = ProjectFile.Layout.ShowBorder;
			IsModifySashingEnabled = ProjectFile.Layout.ShowSashing;
			BorderWidth = ProjectFile.Layout.BorderWidth;
			SashingWidth = ProjectFile.Layout.SashingWidth;
			QuiltSetting.SashingWidth = ProjectFile.Layout.SashingWidth;
			QuiltSetting.BlockSize = ProjectFile.Layout.BlockSize;
			Rebuild();
		}
		catch (Exception ex)
		{
			// Any failure to read, parse or dereference the file marks it invalid.
			Console.WriteLine($"Quilt file could not be read: {ex.Message}");
			IsInvalidFile = true;
		}
	}

	/// <summary>Builds the drawn parts from the project file.</summary>
	private void Rebuild()
	{
		// CreateProjectData can add placements to ProjectFile.Blocks, so a rebuild changes the
		// file.
		QuiltProjectData = _layoutService.CreateProjectData(ProjectFile);
		QuiltWidth = ProjectFile.Layout.Width;
		QuiltHeight = ProjectFile.Layout.Height;
		// New items are created on every rebuild. The selection is carried over by area ID, and
		// IDs follow the add order. A change in columns or rows shifts them, so other areas can
		// end up selected.
		TouchableItems = QuiltProjectData.QuiltAreas.Select(a => new QuiltAreaItem { QuiltArea = a }).ToList();
		var selectedIds = SelectedQuiltAreas.Select(s => s.QuiltArea.ID).ToHashSet();
		SelectedQuiltAreas.Clear();
		foreach (var item in TouchableItems.Where(t => selectedIds.Contains(t.QuiltArea.ID)))
			SelectedQuiltAreas.Add(item);
		// Every rebuild marks the content as modified.
		IsQuiltContentModified = true;
		OnPropertyChanged(nameof(QuiltFabrics));
		OnPropertyChanged(nameof(BorderFabrics));
		OnPropertyChanged(nameof(SashingFabrics));
		OnPropertyChanged(nameof(BlockDesigns));
		InvalidateCanvas?.Invoke();
	}

	[RelayCommand]
	private void EditBorderFabric(Fabric fabric) => SelectAreasAndAssign(QuiltAreaItemType.Border, fabric);

	[RelayCommand]
	private void EditSashingFabric(Fabric fabric) => SelectAreasAndAssign(QuiltAreaItemType.Sashing, fabric);

	/// <summary>Selects the parts of one kind and opens the fabric stash to give them a fabric.</summary>
	private void SelectAreasAndAssign(QuiltAreaItemType type, Fabric fabric)
	{
		// The selection is replaced by every part of the given kind. The fabric chosen in the
		// stash then reaches them through OnSelectedFabricChanged.
		SelectedQuiltAreas.Clear();
		foreach (var item in TouchableItems.Where(t => t.QuiltArea.Type == type))
			SelectedQuiltAreas.Add(item);
		// The task is not awaited, so its exceptions go unobserved.
		_ = HandleMenuButtonsAction(new MenuItemGroup { IconParameter = MenuButtons.Fabrics });
	}

	[RelayCommand]
	private void ChangeViewMode(ViewModeItem item)
	{
		// Modes are compared by reference, so exactly the passed item ends up selected.
		foreach (var mode in ViewModeItems)
			mode.IsSelected = mode == item;
		InvalidateCanvas?.Invoke();
	}

	/// <summary>Takes over a template: its layout and unit; blocks and fabrics stay.</summary>
	public void ApplyPresetQuilt(QuiltProjectFile preset)
	{
		ProjectFile.Layout = preset.Layout.Clone();
		ProjectFile.Header.MeasurementUnits = preset.Header.MeasurementUnits;
		// Placements outside the new grid are dropped. Going from 5 by 6 to 3 by 4 removes columns
		// 3 and 4 and rows 4 and 5. Missing placements are added on rebuild.
		ProjectFile.Blocks.RemoveAll(b => b.Row >= preset.Layout.Rows || b.Column >= preset.Layout.Columns);
		// ProjectFile stays, because GetData only creates one when it is null. The view model then
		// rereads the header and layout.
		GetData();
	}

	/// <summary>Saves the project under its name and returns the file.</summary>
	public async Task<string> SaveAsync()
	{
		// The name typed on the canvas also decides the file name.
		ProjectFile.Header.ProjectName = QuiltProjectName;
		return QuiltFilePath = await _recentsService.SaveAsync(ProjectFile);
	}

	partial void OnSelectedFabricChanged(Fabric value)
	{
		if (value is null || ProjectFile is null)
			return;
		// The fabric goes to the selected parts, or to the whole quilt background when nothing is selected.
		if (SelectedQuiltAreas.Count == 0)
			ProjectFile.Fabric = value;
		foreach (var area in SelectedQuiltAreas.Select(s => s.QuiltArea))
			switch (area.Type)
			{
				// A block gets its own fabric. Sashing and border fabrics apply to all their
				// strips at once, whichever strip was selected.
				case QuiltAreaItemType.Block: area.Placement.Fabric = value; break;
				case QuiltAreaItemType.Sashing: ProjectFile.SashingFabric = value; break;
				case QuiltAreaItemType.Border: ProjectFile.BorderFabric = value; break;
			}
		Rebuild();
	}

	/// <summary>
	/// These handlers change only the layout and do not rebuild, so the drawn parts stay as they
	/// were until the next rebuild.
	/// </summary>
	partial void OnIsModifyBorderEnabledChanged(bool value) => SetLayout(l => l.ShowBorder = value);
	partial void OnIsModifySashingEnabledChanged(bool value) => SetLayout(l => l.ShowSashing = value);
	partial void OnBorderWidthChanged(double value) => SetLayout(l => l.BorderWidth = value);
	partial void OnSashingWidthChanged(double value) => SetLayout(l => l.SashingWidth = value);
	partial void OnUnitsChanged(MeasurementUnits value) { if (ProjectFile is not null) ProjectFile.Header.MeasurementUnits = value; }

	private void SetLayout(Action<QuiltLayout> change)
	{
		if (ProjectFile is not null)
			change(ProjectFile.Layout);
	}

	/// <summary>Quilt width/height were edited: the block grid is recounted to fit them.</summary>
	private void UpdateBlockCount(DimensionChangedArgument argument)
	{
		// Out of limits, only the flag is set and the grid keeps its counts.
		if (argument?.IsOutSideLimit == true)
		{
			IsQuiltSizeOutOfLimit = true;
			return;
		}
		IsQuiltSizeOutOfLimit = false;
		UpdateBlockCount();
	}

	private void UpdateBlockCount()
	{
		if (ProjectFile is null)
			return;
		var layout = ProjectFile.Layout;
		double sashing = layout.ShowSashing ? layout.SashingWidth : 0, border = layout.ShowBorder ? layout.BorderWidth : 0;
		// Here n blocks and n - 1 sashings fill W - 2b, so n = (W - 2b + s) / (B + s). For W = 60,
		// b = 3, s = 2 and B = 10, that is 56 / 12 = 4.67, which rounds to 5. The minimum is 1.
		layout.Columns = Math.Max(1, (int)Math.Round((QuiltWidth - 2 * border + sashing) / (layout.BlockSize + sashing)));
		layout.Rows = Math.Max(1, (int)Math.Round((QuiltHeight - 2 * border + sashing) / (layout.BlockSize + sashing)));
		Rebuild();
	}

	/// <summary>The block list changed: every block position shows the selected (or first) design, turned as its instance.</summary>
	private void UpdateQuilt(object options)
	{
		// The selected instance is used, else the first one. An empty list changes nothing.
		var instance = QuiltBlockList.FirstOrDefault(b => b.IsSelected) ?? QuiltBlockList.FirstOrDefault();
		if (ProjectFile is null || instance is null)
			return;
		// A design is added to the project only once per id.
		if (!ProjectFile.BlockDesigns.Any(b => b.QuiltBlock.Id == instance.BlockDesign.QuiltBlock.Id))
			ProjectFile.BlockDesigns.Add(instance.BlockDesign);
		// Every existing placement takes the design, which replaces per-block choices.
		foreach (var placement in ProjectFile.Blocks)
			placement.BlockId = instance.BlockDesign.QuiltBlock.Id;
		Rebuild();
	}

	/// <summary>The selected blocks take the turn of the selected instance.</summary>
	private Task UpdateDesign()
	{
		if (ProjectFile is null)
			return Task.CompletedTask;
		// Without a selected instance, placements keep their turn but the canvas is still rebuilt.
		if (SelectedBlockDesignInstance is { } instance)
			foreach (var placement in SelectedQuiltAreas.Select(s => s.QuiltArea.Placement).Where(p => p != null))
			{
				placement.Rotation = instance.Rotation;
				placement.FlipHorizontal = instance.FlipHorizontal;
				placement.FlipVertical = instance.FlipVertical;
			}
		Rebuild();
		return Task.CompletedTask;
	}

	internal Task RefreshDesign() => UpdateDesign();
	private void Updated() => Rebuild();
	private void UpdateOptions() => Rebuild();
	private Task UpdateCurrentPageBlockItems() => UpdateDesign();
	private void ReloadQuiltBlockList() => UpdateQuilt(Options);
	private Task AddBlockDetails() => CurrentCanvasLayout.RefreshLayout();
	private void UpdateCornerStone() => InvalidateCanvas?.Invoke();
	private void OnRenderingComplete() => IsBusy = false;
	private QuiltBlockDesignInstance MakeSelectedQuiltBlockDesignInstance() =>
		SelectedBlockDesignInstance ?? QuiltBlockList.FirstOrDefault();
	#endregion

	#region Canvas state
	[ObservableProperty] private List<QuiltAreaItem> _touchableItems = [];
	[ObservableProperty] private bool _isQuiltContentModified;
	[ObservableProperty] private bool _isBoxSelectEnabled;
	[ObservableProperty] private bool _isZoomToRectEnabled;
	[ObservableProperty] private bool _isMultiSelectEnabled;
	[ObservableProperty] private bool _isPanEnabled;
	[ObservableProperty] private bool _isZoomEnabled;
	[ObservableProperty] private bool _isHelpButtonClicked;
	/// <summary>
	/// Zoom starts at 100 and is bounded by 25 and 1000.
	/// </summary>
	[ObservableProperty] private float _zoomPercentage = 100;
	[ObservableProperty] private float _minZoomLevel = 25;
	[ObservableProperty] private float _maxZoomLevel = 1000;
	[ObservableProperty] private int _zoomDisplayPercentage = 100;
	[ObservableProperty] private string _zoomPercentageDisplay = "100%";
	[ObservableProperty] private float _textureResolution = 1;
	[ObservableProperty] private CustomCursorIcon _canvasCursor = CustomCursorIcon.Default;
	[ObservableProperty] private ZoomSelectionStatus _zoomToRectangleStatus;
	[ObservableProperty] private ZoomSelectionStatus _zoomToSelectionStatus;
	[ObservableProperty] private MenuItemGroup _selectedPopupMenu;
	[ObservableProperty] private bool _isSubMenuVisible;
	[ObservableProperty] private string _canvasError;

	public ObservableCollection<QuiltAreaItem> SelectedQuiltAreas { get; } = [];
	public List<ViewModeItem> ViewModeItems { get; } = [new() { Mode = ViewMode.Texture, Title = "Fabric", IsSelected = true }, new() { Mode = ViewMode.Color, Title = "Colour" }];
	public List<MenuItemGroup> SideMenuItems { get; }
	/// <summary>
	/// This split depends on Home and Save being the first two side menu items.
	/// </summary>
	public List<MenuItemGroup> LeftMenuGroups => [new() { SubMenuItems = SideMenuItems.Take(2).ToList() }, new() { SubMenuItems = SideMenuItems.Skip(2).ToList() }];
	public List<Fabric> QuiltFabrics => ProjectFile?.Fabric is { } fabric ? [fabric] : [];
	public List<Fabric> BorderFabrics => ProjectFile?.BorderFabric is { } fabric ? [fabric] : [];
	public List<Fabric> SashingFabrics => ProjectFile?.SashingFabric is { } fabric ? [fabric] : [];
	/// <summary>
	/// Index 2 is the "units" group, so reordering SubMenuList changes what this returns.
	/// </summary>
	public List<ViewOptions> UnitOptions => SubMenuList[2].MenuOptions;
	public ObservableCollection<MenuItemGroup> BottomNavigationBarItems { get; }
	public double MenuButtonHeight { get; set; } = 40;
	public object CurrentPage { get; set; }
	public CanvasLayout CurrentCanvasLayout { get; }
	public RadioButtonRulerStyleTable CurrentRadioButtonRule => CurrentCanvasLayout.RadioButtonRulerStyleTable;
	public float PageToScreenScaleFactor => 1;
	public FlowDirection FlowDirection { get; set; } = FlowDirection.LeftToRight;
	/// <summary>
	/// This is null when no window or page exists.
	/// </summary>
	public INavigation Navigation => Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation;

	/// <summary>A tap selected a part of the quilt (null: a tap beside it clears the selection).</summary>
	public void SetSelectedQuiltArea(QuiltAreaItem item)
	{
		// Without multi-select, a tap replaces the selection. With multi-select, a null item
		// leaves the selection unchanged.
		if (!IsMultiSelectEnabled)
			SelectedQuiltAreas.Clear();
		// A part already selected, matched by ID, is not added again.
		if (item is not null && !SelectedQuiltAreas.Any(s => s.QuiltArea.ID == item.QuiltArea.ID))
			SelectedQuiltAreas.Add(item);
		InvalidateCanvas?.Invoke();
	}

	/// <summary>The box selection is done: its tool is switched off.</summary>
	public void SelectItemOnBoxSelectOption(MenuButtons button) => RevertBoxSelectOption(button);

	/// <summary>Unselects the rectangle tool of the zoom menu.</summary>
	public void RevertBoxSelectOption(MenuButtons button)
	{
		foreach (var item in SideMenuItems.SelectMany(m => m.SubMenuItems.Prepend(m)).Where(m => m.IconParameter == button))
			item.IsSelected = false;
	}

	public void CanvasHelpTapped() => IsInHelpMode = true;

	public void HandleCanvasError(string title, string message, string button)
	{
		CanvasError = string.IsNullOrEmpty(message) ? "The quilt could not be drawn." : message;
		// The file is marked invalid only when no part was built. Otherwise only the message is
		// shown.
		IsInvalidFile = QuiltProjectData?.QuiltAreas.Count is null or 0;
	}
	#endregion

	#region Menus
	public bool IsProjectOptionsMode { get; set; }
	public bool IsDimensionEditMode { get; set; }
	public bool IsSaveButtonTapped { get; set; }
	public bool IsFeatureEnabled => false;
	public LiveEditMode LiveEditMode { get; set; }
	public ApplicationViewState ApplicationViewState { get; set; }
	public CsStatesParameters CsStatesParameters { get; set; }
	public ImageSource ImageSource { get; set; }
	public QuiltPageState ActiveSizePageState { get; private set; }
	public string SystemFolder { get; set; }
	public ContentsFolder ContentsFolder { get; set; }
	public SubMenuModels SubList { get; } = new() { Models = [new() { Title = "Ruler", LanguageKey = LanguageKey.ClRuler }, new() { Title = "Unit", LanguageKey = LanguageKey.UnitInch }] };
	public SubMenuModels NewSubList { get; } = new();
	public List<SubMenuGroup> SubMenuList { get; } =
	[
		new() { Title = "clRuler", MenuOptions = [new("60°", 0, "en"), new("90°", 1, "en")] },
		new() { Title = "view" },
		new() { Title = "units", IsSelected = true, MenuOptions = [.. LanguageViewService.LanguageViewOptions.Select(o => new ViewOptions(o.Name, o.Value, o.Language) { IsSelected = o.Value == 0 })] },
	];

	/// <summary>
	/// Saving is blocked only for a blank or whitespace name.
	/// </summary>
	private bool IsInvalidSaveAction(MenuItemGroup menuItem) => menuItem.IconParameter == MenuButtons.Save && string.IsNullOrWhiteSpace(QuiltProjectName);

	private void EmptyProjectNameValidation() => CanvasError = "Enter a project name to save the quilt.";

	/// <summary>A tapped menu item unselects the other items of its menu (the toggles excepted).</summary>
	private void ToggleMenuItemsSelection(MenuItemGroup menuItem)
	{
		// MultipleSelect and Save keep their own selection state.
		foreach (var item in SideMenuItems.Where(i => i != menuItem && i.IconParameter is not (MenuButtons.MultipleSelect or MenuButtons.Save)))
			item.IsSelected = false;
	}

	private Task HandleMenuItemActions(MenuItemGroup menuItem)
	{
		switch (menuItem.IconParameter)
		{
			// Multi-select follows the item's IsSelected, which must already be toggled. Pan and
			// Help flip on each tap.
			case MenuButtons.MultipleSelect: IsMultiSelectEnabled = menuItem.IsSelected; break;
			case MenuButtons.Pan: IsPanEnabled = !IsPanEnabled; break;
			case MenuButtons.SelectRect: IsBoxSelectEnabled = true; CanvasCursor = CustomCursorIcon.BoxSelect; break;
			case MenuButtons.ZoomRect: IsZoomToRectEnabled = true; CanvasCursor = CustomCursorIcon.ZoomToRectangle; break;
			case MenuButtons.Help: IsHelpButtonClicked = !IsHelpButtonClicked; break;
		}
		return Task.CompletedTask;
	}

	/// <summary>The menu buttons that open something: save, the template, block design and fabric popups.</summary>
	private async Task HandleMenuButtonsAction(MenuItemGroup menuItem)
	{
		switch (menuItem.IconParameter)
		{
			case MenuButtons.Save:
				await SaveAsync();
				// A failing save throws before this line, so the item stays selected.
				menuItem.IsSelected = false;
				break;
			case MenuButtons.Templates:
				// This needs a loaded project, because ProjectFile.Layout is read here.
				await _popupNavigation.PushAsync(new QuiltTemplatesPopup(ApplyPresetQuilt, ProjectFile.Layout));
				break;
			case MenuButtons.BlockDesign:
				await OpenBlockDesignPage(null);
				break;
			case MenuButtons.Fabrics:
				// GetRequiredService throws when the view model is not registered. Each push sets
				// a fresh callback.
				var fabrics = _services.GetRequiredService<FabricStashViewModel>();
				// The choice goes through SelectedFabric. Picking the fabric that is already set
				// raises no change, so nothing is assigned.
				fabrics.FabricSelected = fabric => SelectedFabric = fabric;
				await _popupNavigation.PushAsync(new FabricStashLayout { BindingContext = fabrics });
				// Loading starts after the popup is shown, so the popup is visible while it loads.
				await fabrics.LoadAsync();
				break;
		}
	}

	/// <summary>Opens the block design popup; the confirmed design becomes the quilt's block.</summary>
	private async Task OpenBlockDesignPage(QuiltBlockItem item)
	{
		var blockDesigns = _services.GetRequiredService<QuiltblockDesignViewModel>();
		blockDesigns.Load(item, selected => BlockItemSelectedCommand.ExecuteAsync(selected));
		await _popupNavigation.PushAsync(new QuiltBlockDesignLayout(blockDesigns));
	}

	/// <summary>
	/// Accepts either a bare MenuButtons value or a menu item.
	/// </summary>
	private bool IsHomeButtonAction(object data) => data is MenuButtons.Home || (data as MenuItemGroup)?.IconParameter == MenuButtons.Home;

	private Task HomeButtonClickAsync() => _navigationService.GoBackAsync();

	private void SetActiveSizePageState(QuiltPageState state) => ActiveSizePageState = state;

	private void ManageMenuItemTapped() => SelectedBlockDesignInstance = QuiltBlockList.LastOrDefault();

	private void InitializeMenuItems()
	{
		foreach (var item in SideMenuItems)
			BottomNavigationBarItems.Add(item);
	}

	private void ResetBottomNavigationBar()
	{
		foreach (var item in BottomNavigationBarItems)
			item.IsSelected = false;
	}

	private void ResetQuiltConstructionInputErrorColors() =>
		ShowQuiltWidthErrorColor = ShowQuiltHeightErrorColor = ShowBorderWidthErrorColor = ShowSashingWidthErrorColor = false;

	private void ResetQuiltConstructionInputColorsAndState()
	{
		ResetQuiltConstructionInputErrorColors();
		IsDimensionEditMode = false;
	}

	private void ResetSubOptions() => IsSubMenuVisible = false;

	/// <summary>
	/// Moving switches to Idle, and any other state switches to Moving.
	/// </summary>
	private void ChangeViewState() => ApplicationViewState = ApplicationViewState == ApplicationViewState.Moving ? ApplicationViewState.Idle : ApplicationViewState.Moving;

	private void MenuItemTapped(SubMenu menu) => IsSubMenuVisible = false;

	private Task ClRuleOnClick(SubMenu menu, int degrees)
	{
		// 90 maps to style 1, and every other value maps to 0.
		CurrentRadioButtonRule.RadioButtonStyleCurrent = degrees == 90 ? (RadioButtonStyle)1 : (RadioButtonStyle)0;
		CurrentCanvasLayout.ReDrawRulerAreas();
		return Task.CompletedTask;
	}

	private Task SideTabMenuIsTapped(SideTabMenu sideTabMenu)
	{
		IsProjectOptionsMode = sideTabMenu.Title == "options";
		return Task.CompletedTask;
	}

	/// <summary>Selects the chosen option in the sub menu.</summary>
	private Task<SubMenuGroup> SubMenuItemIsTapped(SubMenuGroup subMenu, ViewOptions options)
	{
		foreach (var option in subMenu.MenuOptions)
			option.ChangeState(option.Value == options.Value);
		return Task.FromResult(subMenu);
	}

	private void DisplayMessage(string message, string button, string title, FlowDirection flowDirection) =>
		Application.Current?.Windows.FirstOrDefault()?.Page?.DisplayAlert(title, message, button);

	private Task ProjectNameEntered() => Task.CompletedTask;

	/// <summary>
	/// fileName must include the .qpf extension to match the files SaveAsync writes.
	/// </summary>
	private bool FileExists(string fileName) => File.Exists(Path.Combine(_recentsService.QuiltsFolder, fileName));

	private void ResultSave(string name, bool overwrite)
	{
		QuiltProjectName = name;
		// The save is not awaited, so its exceptions go unobserved.
		_ = SaveAsync();
	}

	/// <summary>Ends the selection of the canvas.</summary>
	private sealed class SelectionEditor(CanvasPageViewModel viewModel)
	{
		public ValueTask SelectOut()
		{
			viewModel.SelectedQuiltAreas.Clear();
			viewModel.InvalidateCanvas?.Invoke();
			return ValueTask.CompletedTask;
		}
	}
	#endregion
}
