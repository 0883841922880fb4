/*
 * Runs the canvas page's commands for building a quilt: block designs, fabrics, borders, sashing,
 * seam allowance, units, rulers and menus. Each relay command reacts to a tap or an edit and
 * changes shared view-model state such as QuiltBlockList, QuiltSetting, SelectedFabric or the
 * sub-menu lists. It then calls helpers such as Updated, UpdateDesign, UpdateQuilt and
 * UpdateCornerStone to recompute the quilt, and CanvasLayout methods to redraw it. The popup
 * commands await a close reason: CloseReclose applies changes, mostly only in left-to-right flow,
 * and CloseReopen shows the popup again by calling the command again.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Services.Popup;
using quasaBex.Quilting.Views.Popups;
using quasaBex.Quilting.Views.SubgridViews;
using Mopups.Interfaces;
using quasaBex.App.Shared.Models;
using Application = Microsoft.Maui.Controls.Application;

namespace quasaBex.Quilting.ViewModels;

public partial class CanvasPageViewModel
	: BaseViewModel
{
	/// <summary>
	/// Backs the generated BorderWidth property; the CommunityToolkit source generator raises
	/// change notifications whenever it is set.
	/// </summary>
	[ObservableProperty]
	private double _borderWidth;

	/// <summary>
	/// Enable flags for the border width plus and minus controls; they are set outside this file
	/// and read by bindings.
	/// </summary>
	[ObservableProperty]
	private bool _isBorderWidthPlusEnabled;

	[ObservableProperty]
	private bool _isBorderWidthMinusEnabled;

	/// <summary>
	/// Enable flags for the block size plus and minus icons, which bindings use the same way as the
	/// border width flags.
	/// </summary>
	[ObservableProperty]
	private bool _isBlockSizePlusIconEnabled;

	[ObservableProperty]
	private bool _isBlockSizeMinusIconEnabled;

	/// <summary>
	/// Out-of-limit flags for quilt size, border width and sashing width; each field has its own
	/// flag.
	/// </summary>
	[ObservableProperty]
	private bool _isQuiltSizeOutOfLimit;

	[ObservableProperty]
	private bool _isBorderWidthOutOfLimit;

	[ObservableProperty]
	private bool _isSashingWidthOutOfLimit;

	/// <summary>
	/// Per-field error highlight flags for quilt width, quilt height, border width and sashing
	/// width inputs.
	/// </summary>
	[ObservableProperty]
	private bool _showQuiltWidthErrorColor;

	[ObservableProperty]
	private bool _showQuiltHeightErrorColor;

	[ObservableProperty]
	private bool _showBorderWidthErrorColor;

	[ObservableProperty]
	private bool _showSashingWidthErrorColor;

	/// <summary>
	/// When true, SashingWidthTapped stores half the entered sashing width in QuiltSetting instead
	/// of the full value.
	/// </summary>
	[ObservableProperty]
	private bool _isModifyBorderEnabled;

	[ObservableProperty]
	private bool _isModifySashingEnabled;

	/// <summary>
	/// WidthDimensionChanged command.
	/// </summary>
	[RelayCommand]
	private void WidthDimensionChanged(DimensionChangedArgument argument) => UpdateBlockCount(argument);

	/// <summary>
	/// HeightDimensionChanged command.
	/// </summary>
	[RelayCommand]
	private void HeightDimensionChanged(DimensionChangedArgument argument) => UpdateBlockCount(argument);

	/// <summary>
	/// EditFabric command.
	/// </summary>
	[RelayCommand]
	private async Task EditFabric(Fabric fabric)
	{
		// A null fabric leaves SelectedFabric as it was.
		if (fabric is null)
			return;

		SelectedFabric = fabric;
	}

	/// <summary>
	/// QuiltBlockDesignEdit command task.
	/// </summary>
	[RelayCommand]
	private async Task QuiltBlockDesignEdit(QuiltBlockItem quiltBlockDesignItem)
	{
		// The image source is set to a constant before the design is selected and the page is
		// built, so the new page starts from that source.
		ImageSource = quasaBex.Quilting.Constants.ImageSourceFinal;

		SelectedQuiltDesign = quiltBlockDesignItem;

		var activeSizePage = new ActiveSizePage(this);
		// The page state is set to Design before the push, so the pushed page opens in design
		// mode.
		SetActiveSizePageState(QuiltPageState.Design);
		await Navigation.PushAsync(activeSizePage, enableAnimation);
		Updated();
		// Once the push completes, a fresh CsStatesParameters replaces the earlier one before
		// rendering is marked complete and the layout refreshes.
		CsStatesParameters = new CsStatesParameters();
		OnRenderingComplete();
		await(CurrentPage as CanvasLayout).RefreshLayout();
	}

	/// <summary>
	/// AddBlockDesign command.
	/// </summary>
	[RelayCommand]
	private async Task AddBlockDesign()
	{
		// Both folders are fetched again on each call rather than reused.
		SystemFolder = AppFileProvider.Instance.GetSystemFolder();
		ContentsFolder = AppFileProvider.Instance.GetContentsFolder();
		Task<QuiltBlockItem> blockDesignItem = ContentsFolder.BlockDesigns.AddFromFileAsync();
		var quiltBlockDesignItem = await blockDesignItem;
		// A null result from AddFromFileAsync ends the command with no change to the list.
		if (quiltBlockDesignItem is null)
			return;

		// A new instance starts as a single block in a single row with block size 10.
		var selectedBlockDesignIns = new QuiltBlockDesignInstance(SelectedQuiltType, quiltBlockDesignItem, new QuiltSetting() { BlockCountInRow = 1, BlockSize = 10, TotalBlocks = 1 });
		QuiltBlockList.Add(selectedBlockDesignIns);
		// The instance is already in QuiltBlockList before the menu handling, the update and the
		// opening of the design page run.
		ManageMenuItemTapped();
		Updated();
		await OpenBlockDesignPage(quiltBlockDesignItem);
	}

	/// <summary>
	/// QuiltDesignBlockFabricEdit command.
	/// </summary>
	[RelayCommand]
	private async Task QuiltDesignBlockFabricEdit(Fabric fabric)
	{
		if (fabric is null)
			return;

		SelectedFabric = fabric;
		// While NeedRedesign is false, a call only selects the fabric and sets the flag, so the
		// next fabric edit rebuilds the design instance, quilt, options and block details.
		if (NeedRedesign)
		{
			QuiltSetting.QuiltBlockDesignInstance = MakeSelectedQuiltBlockDesignInstance();
			UpdateQuilt(Options);
			UpdateOptions();
			await AddBlockDetails();
		}
		NeedRedesign = true;
	}

	/// <summary>
	/// DimensionFocused command.
	/// </summary>
	[RelayCommand]
	private void DimensionFocused()
	{
		// Leaves project options mode and enters dimension editing, clearing error colors so
		// earlier errors stop showing while the user types.
		IsProjectOptionsMode = false;
		IsDimensionEditMode = true;
		ResetQuiltConstructionInputErrorColors();
		OnPropertyChanged(nameof(IsDimensionEditMode));
	}

	/// <summary>
	/// SelectAllBlockDesignInstance command.
	/// </summary>
	[RelayCommand]
	private async Task SelectAllBlockDesignInstance()
	{
		// ToList makes a snapshot for the loop; every block is marked selected and then drawn that
		// way by the refresh.
		QuiltBlockList.ToList().ForEach(p => p.IsSelected = true);
		await (CurrentPage as CanvasLayout).RefreshLayout();
	}

	/// <summary>
	/// SubMenuItemTapped command.
	/// </summary>
	[RelayCommand]
	private async Task SubMenuItemTapped(SubMenu menu)
	{
		// For the ruler menu, NewSubList is rebuilt from SubList. Each ruler Rule keyed ClRuler
		// becomes two rotation options, and every other item is copied as it is.
		if(menu is not null && menu.Title == SubMenuTitle.ClRuler)
		{
			// The current ruler style is read once and decides which option starts selected: with
			// style 1 the 90° option is selected, with style 0 the 60° option.
			var newRadioButtonRule = new RadioButtonRulerStyleTable
			{
				RadioButtonStyleCurrent = CurrentCanvasLayout.RadioButtonRulerStyleTable.RadioButtonStyleCurrent
			};

			NewSubList.Models.Clear();
			foreach (var item in SubList.Models)
			{
				if (item is Rule && item.LanguageKey == LanguageKey.ClRuler)
				{
					NewSubList.Models.Add(new Rule
					{
						Title = "90° ⟲",
						onClick = ()=>ClRuleOnClick(menu, 90),
						Rotation = ClRotation.degree90,
						IsSelected = newRadioButtonRule.RadioButtonStyleCurrent == 1 ? true : false
					});
					NewSubList.Models.Add(new Rule
					{
						Title = "60° ⟲",
						onClick = ()=>ClRuleOnClick(menu, 60),
						Rotation = ClRotation.degree60,
						IsSelected = newRadioButtonRule.RadioButtonStyleCurrent == 0 ? true : false
					});
				}
				else
					NewSubList.Models.Add(item);
			}


		}
		else if(menu is not null && menu.Title == SubMenuTitle.Units)
		{
			// For the units menu, each Rule keyed UnitInch becomes four unit entries. Style 3
			// selects millimeter, 2 centimeter, 0 inch and 1 FQ, which matches the Value mapping
			// in ChangeUnit.
			var newRadioButtonRule = new RadioButtonRulerStyleTable
			{
				RadioButtonStyleCurrent = CurrentCanvasLayout.RadioButtonRulerStyleTable.RadioButtonStyleCurrent
			};

			NewSubList.Models.Clear();
			foreach (var item in SubList.Models)
			{
				if (item is Rule && item.LanguageKey == LanguageKey.UnitInch)
				{
					NewSubList.Models.Add(new Rule
					{
						Title = "Millimeter",
						LanguageKey = LanguageKey.UnitMillimeter,
						onClick = () => editor.SelectOut().AsTask(),
						IsSelected = newRadioButtonRule.RadioButtonStyleCurrent == 3 ? true : false
					});
					NewSubList.Models.Add(new Rule
					{
						Title = "Centimeter",
						LanguageKey = LanguageKey.UnitCentimeter,
						onClick = () => editor.SelectOut().AsTask(),
						IsSelected = newRadioButtonRule.RadioButtonStyleCurrent == 2 ? true : false
					});
                    NewSubList.Models.Add(new Rule
                    {
                        Title = "Inch",
                        LanguageKey = LanguageKey.UnitInch,
                        onClick = () => editor.SelectOut().AsTask(),
                        IsSelected = newRadioButtonRule.RadioButtonStyleCurrent == 0 ? true : false
                    });
                    NewSubList.Models.Add(new Rule
					{
						Title = "FQ",
						LanguageKey = LanguageKey.UnitFQ,
						onClick = () => editor.SelectOut().AsTask(),
                        IsSelected = newRadioButtonRule.RadioButtonStyleCurrent == 1 ? true : false
                    });
				}
				else
					NewSubList.Models.Add(item);
			}
		}
		else
			NewSubList.Models.Clear();

		// Sub-options are reset for every call, whichever branch ran.
		ResetSubOptions();

		// Ruler and units menus stay on their rebuilt sub-list; only other non-null menus go on to
		// the normal menu tap handling.
		if (menu is not null && menu.Title != SubMenuTitle.ClRuler && menu.Title != SubMenuTitle.Units)
			MenuItemTapped(menu);
	}

	/// <summary>
	/// SideTabTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task SideTabTapped(SideTabMenu sideTabMenu)
	{
		// A null tab is ignored.
		if (sideTabMenu is not null)
		{
			// Any of four literal titles, one of them only together with the ArrowBack binding,
			// navigates back through Lookahead(false) and skips the tab logic and the zoom.
			if (sideTabMenu.Title == "exit" || sideTabMenu.Title == "백스페이스 키" || (sideTabMenu.Title == "뒤로가기" && sideTabMenu.Binding == LanguageKey.ArrowBack) || sideTabMenu.Title == "닫기")
			{
				await Navigation.Lookahead(false);
				return;
			}

			await SideTabMenuIsTapped(sideTabMenu);

			// After a tab is handled, the canvas is zoomed to fit its content.
			await (CurrentPage as CanvasLayout).ZoomToFit();
		}
	}

	/// <summary>
	/// SubOptionTabTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task SubOptionTabTapped(SubMenuOptions subMenuOptions)
	{
		// A null option is ignored.
		if (subMenuOptions is null)
			return;

		// Names matched here only open fixed external pages through Launcher; any other name is
		// treated as a view option.
		if (subMenuOptions.Name == "BRIVITRO")
			await Launcher.OpenAsync("https://www.quiltdesigner.example");

		else if (subMenuOptions.Name == "INSTRUCTION")
			await Launcher.OpenAsync("https://youtu.be/QYspt9cYmPc");

        else if (subMenuOptions.Name == "라이선스")
            await Launcher.OpenAsync("https://www.quiltdesigner.example/apps/license-kor");

        else if (subMenuOptions.Name == "License")
            await Launcher.OpenAsync("https://www.quiltdesigner.example/apps/license-eng");

        else if (subMenuOptions.Name == "VAKASEWING")
            await Launcher.OpenAsync("https://www.sewingshop.example/");

        else if (subMenuOptions.Name == "BERNINA")
			await Launcher.OpenAsync("https://www.bernina.com/ko-KR/Products/Pattern-Editing-Software/Knowledge-Base/Tools/Seam-Allowance-Box");

		else
		{
			// The option's Id is used as a position in LanguageViewOptions, and a new ViewOptions
			// is built from that entry's name, value and language.
			ViewOptions viewOption = LanguageViewService.LanguageViewOptions.ElementAt(subMenuOptions.Id);
			ViewOptions options = new ViewOptions(viewOption.Name, viewOption.Value, viewOption.Language);
			// The selected sub-menu's currently selected option is turned off before the view
			// state changes and the tap is handled.
			var subSelection = SubMenuList.FirstOrDefault(p => p.IsSelected == true);
			var selectedViewOption = subSelection.MenuOptions.FirstOrDefault(p => p.IsSelected == true);
			selectedViewOption.ChangeState(false);
			ChangeViewState();

			// SubMenuItemIsTapped returns the updated sub-menu, which replaces the entry at index
			// 2 of SubMenuList.
			subSelection = await SubMenuItemIsTapped(subSelection, options);
			// The unit change is skipped while the view state is Moving.
			if (ApplicationViewState != ApplicationViewState.Moving)
				ChangeUnitCommand.Execute(options);
			SubMenuList[2] = subSelection;
			if (SubMenuList is not null)
			{
				// When the clRuler menu has exactly two options, they are synced to its Rotation:
				// degree90 selects value 1 and any other rotation selects value 0. With any other
				// option count nothing changes.
				var rule = SubMenuList?.FirstOrDefault(p => p.Title == "clRuler");
				if (rule is not null)
				{
					if (rule.MenuOptions is not null)
					{
						if (rule.MenuOptions.Count == 2)
						{
							rule.MenuOptions.ToList()?.ForEach(p => p.ChangeState(false));
							if (rule.Rotation == ClRotation.degree90)
								rule.MenuOptions.FirstOrDefault(p => p.Value == 1)?.ChangeState(true);
							else
								rule.MenuOptions.FirstOrDefault(p => p.Value == 0)?.ChangeState(true);
						}
					}
				}
			}

			float seamAllowanceValue = CurrentCanvasLayout.SeamAllowanceValue;
			float seamAllowanceView = CurrentCanvasLayout.SeamAllowanceView;
			// The message appears only when both seam allowance value and view are zero, so each
			// of the three scaled lines reads 0 (0 times the scale factor, rounded to two places).
			if (seamAllowanceValue == 0 && seamAllowanceView == 0)
			{
				DisplayMessage($"Belows are zero values which are from MetaRule.\r\n\r\n" +
								$"CL / Tempalte / Casing / Paper Doll \r\n" +
								$"STRIP    :  {Math.Round(seamAllowanceValue * PageToScreenScaleFactor, 2)} \r\n" +
								$"ANALOG  :  {Math.Round(seamAllowanceValue * PageToScreenScaleFactor, 2)} \r\n" +
								$"ALPHA    :  {Math.Round(seamAllowanceValue * PageToScreenScaleFactor, 2)}", "OK", "Error", FlowDirection.LeftToRight);
			}
		}
	}

	/// <summary>
	/// ProjectNameTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task ProjectNameTapped()
	{
		// The command does nothing while IsSaveButtonTapped is set.
		if (!IsSaveButtonTapped)
		{
			// The prompt is prefilled with the current name only in the Saving view state;
			// otherwise it starts empty.
			var textInput = ApplicationViewState == ApplicationViewState.Saving ? QuiltProjectName : string.Empty;
			string result = await Navigation.ShowPromptPopupAsync(LanguageKey.EnterFileName, textInput);
			// An empty or null answer cancels without renaming.
			if (!string.IsNullOrEmpty(result))
			{
				// The name is trimmed, so " Star " is stored as "Star" and checked as "Star.skpx".
				QuiltProjectName = result.Trim();
				await ProjectNameEntered();
				// When FileExists returns true, the whole prompt runs again, so the loop ends only
				// on an empty answer or on a name that fails the check.
				if (!FileExists($"{QuiltProjectName}.skpx"))
				{
					result = await Navigation.ShowPromptPopupAsync(LanguageKey.Saved, textInput);
					ResultSave(QuiltProjectName, false);
					Updated();
				}
				else
					await ProjectNameTapped();
			}
		}
	}

	/// <summary>
	/// SeamAllowanceTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task SeamAllowanceTapped()
	{
		// Input colors and state are reset before the popup opens.
		ResetQuiltConstructionInputColorsAndState();
		var closeReason = await Navigation.ShowBlockSizeSliderPopupAsync(LanguageKey.ArrowBack,
																		[LanguageKey.MoveFabricOrdering, LanguageKey.SeamAllowanceValue, LanguageKey.SeamAllowanceOption, LanguageKey.
																			SeamAllowanceQuilting, LanguageKey.ApplyChangesToAll]);

		// CloseReclose in left-to-right flow ends dimension editing and then redesigns.
		if (FlowDirection == FlowDirection.LeftToRight && closeReason is CloseReclose)
		{
			IsDimensionEditMode = false;
			await UpdateDesign();
		}
		else if (closeReason is CloseReopen)
		{
			// CloseReopen shows a second, shorter slider popup instead of reopening the first one.
			var result = await Navigation.ShowBlockSizeSliderPopupAsync("Slider Popup", new()
			{
				LanguageKey.MoveFabricOrdering,
				LanguageKey.BlockSize,
				LanguageKey.SeamAllowanceValue
			});

			// Current-page block items are refreshed here only when auto-apply is off.
			if (!LanguageViewService.IsAutoApplyChangesEnabled)
				await UpdateCurrentPageBlockItems();
		}
	}

	/// <summary>
	/// BlockSizeAreaTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task BlockSizeAreaTapped()
	{
		// Any exception from the popup flow, including a nested reopen, is written to debug output
		// and swallowed, so the command never faults.
		try
		{
			ResetQuiltConstructionInputColorsAndState();
			var closeReason = await Navigation.ShowBlockSizeSliderPopupAsync(LanguageKey.ArrowBack,
																			[LanguageKey.MoveFabricOrdering, LanguageKey.SeamAllowanceValue, LanguageKey.SeamAllowanceOption, LanguageKey.
																			SeamAllowanceQuilting, LanguageKey.ApplyChangesToAll]);

			if (FlowDirection == FlowDirection.LeftToRight && closeReason is CloseReclose)
				await UpdateDesign();
			else if (closeReason is CloseReopen)
				await BlockSizeAreaTapped();
		}
		catch (Exception ex)
		{
			Debug.WriteLine(ex.Message);
		}
	}

	/// <summary>
	/// SashingToggleEnableTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task SashingToggleEnableTapped()
	{
		// Same close-reason pattern as the other popups: reclose in left-to-right flow redesigns,
		// reopen calls the command again.
		ResetQuiltConstructionInputColorsAndState();
		var closeReason = await Navigation.ShowBorderSashingPopupAsync(LanguageKey.ArrowBack,
		[
			LanguageKey.Border,
			LanguageKey.ShowBorder,
			LanguageKey.BorderWidth,
			LanguageKey.Sashings,
			LanguageKey.ShowSashings,
			LanguageKey.SashingWidth,
			LanguageKey.Colors,
			LanguageKey.Apply,
			LanguageKey.Cancel,
			LanguageKey.OK,
			LanguageKey.Preview
		]);

		if (FlowDirection == FlowDirection.LeftToRight && closeReason is CloseReclose)
			await UpdateDesign();
		else if (closeReason is CloseReopen)
			await SashingToggleEnableTapped();
	}

	/// <summary>
	/// SashingWidthTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task SashingWidthTapped()
	{
		ResetQuiltConstructionInputColorsAndState();
		var closeReason = await Navigation.ShowSashingWidthPopupAsync(LanguageKey.ArrowBack,
		[
			LanguageKey.Sashings,
			LanguageKey.ShowSashings,
			LanguageKey.SashingWidth,
			LanguageKey.Colors,
			LanguageKey.Apply,
			LanguageKey.Cancel,
			LanguageKey.OK,
			LanguageKey.Preview
		]);

		if (closeReason is CloseReclose)
		{
			if (FlowDirection == FlowDirection.LeftToRight)
			{
				// With border modification enabled, an entered sashing width of 4 is stored as 2;
				// otherwise 4 is stored.
				if (IsModifyBorderEnabled)
					QuiltSetting.SashingWidth = SashingWidth / 2f;
				else
					QuiltSetting.SashingWidth = SashingWidth;

				// The redesign runs only in left-to-right flow, after the width is stored.
				await UpdateDesign();
			}
		}
		else if (closeReason is CloseReopen)
			await SashingWidthTapped();
	}

	/// <summary>
	/// BorderWidthTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task BorderWidthTapped()
	{
		ResetQuiltConstructionInputColorsAndState();
		var closeReason = await Navigation.ShowBorderWidthPopupAsync(LanguageKey.ArrowBack,
		[
			LanguageKey.BorderWidth,
			LanguageKey.Colors,
			LanguageKey.Apply,
			LanguageKey.Cancel,
			LanguageKey.OK,
			LanguageKey.Preview
		]);

		// Reclose redesigns only in left-to-right flow; reopen calls the command again to show the
		// popup once more.
		if (closeReason is CloseReclose)
		{
			if (FlowDirection == FlowDirection.LeftToRight && closeReason is CloseReclose)
				await UpdateDesign();
		}
		else if (closeReason is CloseReopen)
			await BorderWidthTapped();
	}

	/// <summary>
	/// NoSubscriptionDisabledTapped Command.
	/// </summary>
	[RelayCommand]
	private async Task NoSubscriptionDisabledTapped()
	{
		// The subscription popup appears only while the feature is disabled.
		if (!IsFeatureEnabled)
		{
			bool result = await Navigation.ShowAcceptPopupForSubscriptionAsync(LanguageKey.Subscription, LanguageKey.Free, LanguageKey.Plans, LanguageKey.SubscriptionMessage,
																				LanguageKey.Subscription208, LanguageKey.Plans208, LanguageKey.Free208, LanguageKey.Cancel, LanguageKey.Restore);

			if (result)
			{
				// Accepting replaces the application's main page with a new PurchasesPage, leaving
				// the current page hierarchy.
				Application.Current.MainPage = new PurchasesPage();
			}
		}
	}

	/// <summary>
	/// UpdateSeamAllowanceCommand.
	/// </summary>
	[RelayCommand]
	private void UpdateSeamAllowance()
	{
		// Seam allowance changes clear error colors and recompute cornerstones only outside
		// dimension edit mode.
		if (!IsDimensionEditMode)
		{
			ResetQuiltConstructionInputErrorColors();
			UpdateCornerStone();
		}
	}

	/// <summary>
	/// BlockItemSelectedCommand.
	/// </summary>
	[RelayCommand]
	private async Task BlockItemSelected(QuiltBlockItem blockDesignItem)
	{
		if (blockDesignItem is not null)
		{
			// Selecting a design replaces the whole list with one new instance that uses default
			// settings.
			QuiltBlockList.Clear();
			var newBlockDesignIns = new QuiltBlockDesignInstance(SelectedQuiltType, blockDesignItem, new());
			QuiltBlockList.Add(newBlockDesignIns);

			ResetQuiltConstructionInputErrorColors();
			ResetSubOptions();
			ResetBottomNavigationBar();
			// The UI state is reset and live editing turned off before the quilt and cornerstones
			// are recomputed.
			LiveEditMode = LiveEditMode.Off;

			UpdateQuilt(Options);
			UpdateCornerStone();
			SetActiveSizePageState(QuiltPageState.Layout);
			await (CurrentPage as CanvasLayout).ZoomToFit();
			// The selection is cleared last, after the page moves to Layout state and zooms to
			// fit.
			SelectedBlockDesignInstance = null;
		}
	}

	/// <summary>
	/// RemoveSelectedBlockDesignCommand.
	/// </summary>
	[RelayCommand]
	private async Task RemoveSelectedBlockDesign()
	{
		bool result = await Navigation.ShowReAcceptCancelPopupAsync(LanguageKey.Question, LanguageKey.FabricIsConnected, LanguageKey.Yes, LanguageKey.No);
		// Nothing is removed unless the confirmation popup returns true.
		if (result)
		{
            // After the selected instance is removed, the list is reloaded and the block count
            // recomputed before the cornerstones, and the selection is cleared last.
            QuiltBlockList.Remove(SelectedBlockDesignInstance);
            ReloadQuiltBlockList();
            Updated();
			UpdateBlockCount();
			UpdateCornerStone();
			SelectedBlockDesignInstance = null;
		}
	}

	/// <summary>
	/// RotateSelectedBlockDesignCommand.
	/// </summary>
	[RelayCommand]
	private async Task RotateSelectedBlockDesign()
	{
		// Needs SelectedBlockDesignInstance to be set; the instance turns 180 degrees and the
		// design is rebuilt.
		SelectedBlockDesignInstance.Rotate180Degree();
		await UpdateDesign();
	}

	/// <summary>
	/// FlipSelectedBlocksCommand.
	/// </summary>
	[RelayCommand]
	private async Task FlipSelectedBlocks(FlipMode flipMode)
	{
		// Flipping happens only with a selected instance and a non-empty list; the list flips its
		// selected blocks in the given mode and the layout redraws.
		if (SelectedBlockDesignInstance is not null && QuiltBlockList.Count() > 0)
		{
			QuiltBlockList.FlipSelectedBlocks(flipMode);
			await (CurrentPage as CanvasLayout).RefreshLayout();
		}
	}

	/// <summary>
	/// SeeInstructionCommand.
	/// </summary>
	[RelayCommand]
	private async Task SeeInstruction()
	{
		// Opens the instruction video page through Launcher.
		await Launcher.OpenAsync("https://youtu.be/QYspt9cYmPc");
	}

	/// <summary>
	/// ChangeUnitCommand.
	/// </summary>
	[RelayCommand]
	private async Task ChangeUnit(ViewOptions viewOptions)
	{
		var canvasLayout = CurrentCanvasLayout;
		// Nothing changes when there is no current canvas layout or no current radio button rule.
		if (canvasLayout is not null)
		{
			if (CurrentRadioButtonRule is not null)
			{
				RadioButtonStyle radioValue = 0;
				// Values 0 to 3 map to inch, fq, centimeter and millimeter; any other value keeps
				// the enum's zero value.
				switch (viewOptions.Value)
				{
					case 0:
						radioValue = RadioButtonStyle.inch;
						break;
					case 1:
						radioValue = RadioButtonStyle.fq;
						break;
					case 2:
						radioValue = RadioButtonStyle.centimeter;
						break;
					case 3:
						radioValue = RadioButtonStyle.millimeter;
						break;
				}

				// The new style is stored before SetUnitValue, and the rulers are then redrawn
				// with it.
				CurrentRadioButtonRule.RadioButtonStyleCurrent = radioValue;
				canvasLayout.SetUnitValue();
				canvasLayout.ReDrawRulerAreas();
				Updated();
			}
		}
	}
}
