using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using CraftingDocumentNS;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using System.ComponentModel;
using MR.Gestures;
using SharpHook;

#if WINDOWS
using Windows.Devices.Input;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml;
using Cyvarix.Crafting.Platforms.Windows;
#endif

namespace Cyvarix.Crafting.Views;

public partial class CraftingMachineCanvasPage : Microsoft.Maui.Controls.ContentPage
{
    void InitializeKeyboardArrowEvents()
    {
        menuItemMoveUp = CreateMenuFlyoutItem("menuItemUp", _i18n.GetString2(LanguageKeys.crafting_project_move_up, "Move Up"), "↑", "Up");
        menuItemMoveDown = CreateMenuFlyoutItem("menuItemDown", _i18n.GetString2(LanguageKeys.crafting_project_move_down, "Move Down"), "↓", "Down");
        menuItemMoveRight = CreateMenuFlyoutItem("menuItemRight", _i18n.GetString2(LanguageKeys.crafting_project_move_right, "Move Right"), "→", "Right");
        menuItemMoveLeft = CreateMenuFlyoutItem("menuItemLeft", _i18n.GetString2(LanguageKeys.crafting_project_move_left, "Move Left"), "←", "Left");
    }

    Microsoft.Maui.Controls.MenuFlyoutItem CreateMenuFlyoutItem(string classId, string text, string macKey, string windowsKey)
    {
        var menuItem = new Microsoft.Maui.Controls.MenuFlyoutItem() { ClassId = classId, Text = text };
        AddKeyboardAccelerator(menuItem, macKey, windowsKey);
        menuItem.SetBinding(Microsoft.Maui.Controls.MenuItem.IsEnabledProperty, new Microsoft.Maui.Controls.Binding(nameof(CraftingMachineCanvasPageViewModel.HasSelection)));
        menuItem.Clicked += TopmenuFlyoutItemClicked;
        return menuItem;
    }

    void AddKeyboardAccelerator(Microsoft.Maui.Controls.MenuFlyoutItem menuItem, string macKey, string windowsKey)
    {
        menuItem.KeyboardAccelerators.Add(new Microsoft.Maui.Controls.KeyboardAccelerator
        {
            Modifiers = Microsoft.Maui.KeyboardAcceleratorModifiers.None,
            Key = windowsKey
        });
    }

    private void TopmenuFlyoutItemClicked(object sender, EventArgs e)
    {
        if (isTopmenuEnabled)
        {
            var menuItem = sender as Microsoft.Maui.Controls.MenuFlyoutItem;
            if (menuItem != null)
            {
                ViewModel.HandleTopMenuItemEvents(menuItem.ClassId);
            }
        }
    }

    private void OpenTextEditor()
    {
        try
        {
            var rightItem = ViewModel.TopRightBarItemSource.FirstOrDefault(item => item.ItemClassID == "EditButton");

            if (!CraftingMachineCanvasPageViewModel.IsAnyTopToolbarItemSelected)
            {
                if (IsLetteringElementSelected)
                {
                    ViewModel.OnTopRightBarSelectedCommand(rightItem);
                    WeakReferenceMessenger.Default.Send(new LetteringElementMessage { LetteringMessage = "EnableTextEditor" });
                    WeakReferenceMessenger.Default.Send("EnableTextEditor");
                    WeakReferenceMessenger.Default.Send("ScrollToTop");
                }
            }
            else
            {
                ViewModel.OnTopRightBarSelectedCommand(rightItem);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Text Editor DoubleClick Exception {ex}");
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        int elapsed;
        if(Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            elapsed = 150;
        }
        else
        {
            elapsed = 0;
        }

        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(elapsed), () =>
        {
            PositionSubMenu();

            CalculateCoachMarkPositions();
            ResetCoachMarkPosition(coachmark.CoachMarkIndex);
            try
            {
                if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                    var coordinates = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<ICoordinates>();
                    if (coordinates != null)
                    {
                        var rect = coordinates.GetElementCoordinates(CanvasView);
                        _zoomCenter?.TryToCorrectZoomCenterAfterOrientationSwitch(rect.Width, rect.Height);
                    }
                    else
                    {
                        _zoomCenter?.TryToCorrectZoomCenterAfterOrientationSwitch(width, height);
                    }
                }
                else
                {
                    _zoomCenter?.TryToCorrectZoomCenterAfterOrientationSwitch(width, height);
                }
                CanvasView?.InvalidateSurface();


                if (Microsoft.Maui.Devices.DeviceInfo.Platform != DevicePlatform.WinUI && Microsoft.Maui.Devices.DeviceInfo.Platform != DevicePlatform.Android)
                {
                    helpView.HeightRequest = CanvasView.Height;
                    helpView.WidthRequest = CanvasView.Width;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred at canvas screen size change: " + ex.Message);
            }
            return false;
        });
    }

    void CalculateCoachMarkPositions()
    {
        canvasCoachmarkPosX = CanvasView.Bounds.Right / 2;
        canvasCoachmarkPosY = CanvasView.Bounds.Bottom / 2;

        topLeftbarCoachmarkPosX = topLeftBar.Bounds.Right;
        topLeftbarCoachmarkPosY = topLeftBar.Bounds.Bottom;

        var absolutePosition = GetAbsolutePosition(FilmStripControl);
        filmstripCoachmarkPosX = FilmStripControl.Bounds.Right;
        filmstripCoachmarkPosY = absolutePosition.Item2;

        rightPanelCoachmarkPosX = toolBar.Bounds.Right + right_bar_view.Bounds.Left;
        rightPanelCoachmarkPosY = right_bar_view.Bounds.Y;
    }

    private void coachmark_Dismissed(object sender, EventArgs e)
    {
        _walkThroughPreference.CraftingCanvasWalkthrough = true;
    }

    private void Right_bar_view_SizeChanged(object sender, EventArgs e)
    {
        CalculateCoachMarkPositions();
        ResetCoachMarkPosition(coachmark.CoachMarkIndex);
    }

    private void TopLeftBar_SizeChanged(object sender, EventArgs e)
    {
        CalculateCoachMarkPositions();
        ResetCoachMarkPosition(coachmark.CoachMarkIndex);
    }

    void LoadCoachmarks()
    {
        coachmark.ItemsSource = GetCoachMarksItemSource();
        coachmark.CoachMarkIndex = -1;
        coachmark.IndexChanging += Coachmark_IndexChanging;
        coachmark.CoachMarkIndex = 0;
    }


    void Coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        var oldIndex = e.CurrentIndex;
        var newIndex = e.NewIndex.Value;
        ResetCoachMarkPosition(newIndex);
    }

    void ResetCoachMarkPosition(int index, bool animate = false)
    {
        switch (index)
        {
            case 0://canvascoachmark
                {
                    try
                    {
                        AnimationUtilities.FadeAndTranslate(coachmark, canvasCoachmarkPosX, canvasCoachmarkPosY, animate);
                    }
                    catch (Exception ex)
                    {

                    }
                    break;
                }
            case 1://sidebarcoachmark scroll into place
                {
                    WeakReferenceMessenger.Default.Send(new CoachMarksMessenger { Index = index });
                    break;
                }
            case 2://topbarcoachmark
                {
                    try
                    {
                        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                        {
                            AnimationUtilities.FadeAndTranslate(coachmark, topLeftbarCoachmarkPosX, topLeftbarCoachmarkPosY, animate);
                        }
                        else
                        {
                            WeakReferenceMessenger.Default.Send(new CoachMarksMessenger { Index = index });
                        }
                        break;
                    }
                    catch (Exception ex)
                    {

                    }
                    break;
                }
            case 3://filmstripcoachmark
                {
                    AnimationUtilities.FadeAndTranslate(coachmark, filmstripCoachmarkPosX, filmstripCoachmarkPosY - coachmark.Height, false);
                    break;
                }
            case 4://rightsidebarcoachmark
                {
                    AnimationUtilities.FadeAndTranslate(coachmark, rightPanelCoachmarkPosX - coachmark.Width, rightPanelCoachmarkPosY, animate);
                    break;
                }
            case 5://quickhelpcoachmark
                {
                    WeakReferenceMessenger.Default.Send(new CoachMarksMessenger { Index = index });
                    break;
                }
        }
    }

    void ToolBar_ToolBarViewCoachMarkIndexChanged(object sender, CoachMarksIndexChangedEventArgs e)
    {
        AnimationUtilities.FadeAndTranslate(coachmark, e.PositionX, e.PositionY); return;
    }

    void FilmStripControl_FilmstripCoachMarkIndexChanged(object sender, CoachMarksIndexChangedEventArgs e)
    {
        AnimationUtilities.FadeAndTranslate(coachmark, e.PositionX, filmstripCoachmarkPosY + e.PositionY - coachmark.Height);
        return;
    }

    void TopLeftBar_TopLeftBarCoachmarksIndexChanged(object sender, CoachMarksIndexChangedEventArgs e)
    {
        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            AnimationUtilities.FadeAndTranslate(coachmark, toolBar.Bounds.Right + e.PositionX, topLeftbarCoachmarkPosY);
        }
        else
        {
            AnimationUtilities.FadeAndTranslate(coachmark, e.PositionX, topLeftbarCoachmarkPosY);
        }
        return;
    }

    List<CoachMarkItem> GetCoachMarksItemSource()
    {

        return new List<CoachMarkItem>()
        {
            new CoachMarkItem{
                Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_design_canvas_title, "Design Canvas", null)),
                Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_design_canvas_description, "Design Canvas", null)),
                PointerPosition = CoachMarkPointerPosition.Right,
                Index = 1
            },
            new CoachMarkItem{
                Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_left_toolbar_title, "Left Toolbar", null)),
                Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_left_toolbar_description, "Left Toolbar", null)),
                PointerPosition = CoachMarkPointerPosition.Right,
                Index = 2
            },
            new CoachMarkItem{
                Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_top_toolbar_title, "Top Toolbar", null)),
                Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_top_toolbar_description, "Top Toolbar", null)),
                PointerPosition = CoachMarkPointerPosition.Top,
                Index = 3
            },
            new CoachMarkItem{
                Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_filmstrip_title, "Filmstrip", null)),
                Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_filmstrip_description, "Filmstrip", null)),
                PointerPosition = CoachMarkPointerPosition.Bottom,
                Index = 4
            },
            new CoachMarkItem{
                Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_right_menu_title, "Right Side Menu Panels", null)),
                Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_right_menu_description, "Right Side Menu Panels", null)),
                PointerPosition = CoachMarkPointerPosition.Left,
                Index = 5
            },
            new CoachMarkItem{
                Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_quick_help_title, "Quick Help", null)),
                Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_quick_help_description, "Quick Help", null)),
                PointerPosition = CoachMarkPointerPosition.None,
                Index = 6
            }
        };
    }



    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            if (hookKey != null)
            {
                hookKey.KeyPressed -= Hook_KeyPressed;
                hookKey.KeyReleased -= HookKey_KeyReleased;
                hookKey.Dispose();
            }

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error OnDisappearing " + ex.Message);
        }
    }

    void ClearViewModelCollections()
    {
        try
        {
            if (ViewModel.MultiOrGroupTabItems != null)
            {
                foreach (var item in ViewModel.MultiOrGroupTabItems)
                {
                    (item as IDisposable)?.Dispose();
                }
                ViewModel.MultiOrGroupTabItems.Clear();
            }

            if (ViewModel.CraftingPathPenItemSource != null)
            {
                foreach (var item in ViewModel.CraftingPathPenItemSource)
                {
                    (item as IDisposable)?.Dispose();
                }
                ViewModel.CraftingPathPenItemSource.Clear();
            }

            if (ViewModel.SubMenuItemSource != null)
            {
                foreach (var item in ViewModel.SubMenuItemSource)
                {
                    (item as IDisposable)?.Dispose();
                }
                ViewModel.SubMenuItemSource.Clear();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error in ClearViewModelCollections: " + (ex.InnerException ?? ex).Message);
        }
    }

    protected override async void OnAppearing()
    {
        if (!_walkThroughPreference.CraftingCanvasWalkthrough)
        {
            LoadCoachmarks();
        }
        else
        {
            coachmark.IsVisible = false;
        }
        base.OnAppearing();
        TrackKeyPress();
        RemoveTopMenu();
        InitializeTopMenu();

        if (_onAppearingCounter == 1)
        {
            await ViewModel?.InitializeAsync();
            _onAppearingCounter++;
            object counter = 5;
            if (!ZoomAllInOnePoint(ref counter))
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(25), () =>
                {
                    bool result = ZoomAllInOnePoint(ref counter);
                    return !result;
                });
            }
        }
        try
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error OnAppearing ViewModel.PropertyChanged += " + ex.Message);
        }

    }

    async void TrackKeyPress()
    {
        hookKey = new TaskPoolGlobalHook();
        hookKey.KeyPressed += Hook_KeyPressed;
        hookKey.KeyReleased += HookKey_KeyReleased;
        await hookKey.RunAsync();
    }

    private void HookKey_KeyReleased(object? sender, KeyboardHookEventArgs e)
    {
        var data = e.Data;
        switch (data.KeyCode.ToString().ToLower())
        {
            case "vcleftcontrol":
                {
                    ViewModel.IsCtrlBtnPressed = false;
                    break;
                }
            case "vcrightcontrol":
                {
                    ViewModel.IsCtrlBtnPressed = false;
                    break;
                }
        }
    }

    private void Hook_KeyPressed(object? sender, KeyboardHookEventArgs e)
    {
        var data = e.Data;
        switch (data.KeyCode.ToString().ToLower())
        {
            case "vcleftcontrol":
                {
                    ViewModel.IsCtrlBtnPressed = true;
                    break;
                }
            case "vcrightcontrol":
                {
                    ViewModel.IsCtrlBtnPressed = true;
                    break;
                }
        }
    }



    // invalidate surface to force a redraw  
    public void InvalidateSurface()
    {
        CanvasView?.InvalidateSurface();
    }

    private async void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        switch (e.PropertyName)
        {
            case nameof(CraftingMachineCanvasPageViewModel.ZoomByPercentage):
                {
                    OnZoom(ViewModel.ZoomByPercentage);
                    UpdateScrollbarPosition();
                    CanvasView?.InvalidateSurface();
                    return;
                }
            case nameof(CraftingMachineCanvasPageViewModel.BackgroundColor):
            case nameof(CraftingMachineCanvasPageViewModel.DrawMatrix):
            case nameof(CraftingMachineCanvasPageViewModel.CraftingDocument):
            case nameof(CraftingMachineCanvasPageViewModel.GridColor):
            case nameof(CraftingMachineCanvasPageViewModel.GridSizeInMm):
            case nameof(CraftingMachineCanvasPageViewModel.IsGridVisible):
            case nameof(CraftingMachineCanvasPageViewModel.IsGridElementOutside):
            case nameof(CraftingMachineCanvasPageViewModel.IsRulerVisible):
            case nameof(CraftingMachineCanvasPageViewModel.SvgElementCounter):
            case nameof(CraftingMachineCanvasPageViewModel.HasSelection):
            case nameof(CraftingMachineCanvasPageViewModel.HorizontalLinesVisible):
            case nameof(CraftingMachineCanvasPageViewModel.VerticalLinesVisible):
            case nameof(CraftingMachineCanvasPageViewModel.HorizontalRepeats):
            case nameof(CraftingMachineCanvasPageViewModel.HorizontalSize):
            case nameof(CraftingMachineCanvasPageViewModel.VerticalRepeats):
            case nameof(CraftingMachineCanvasPageViewModel.VerticalSize):
            case nameof(CraftingMachineCanvasPageViewModel.HorizontalMirrorOn):
            case nameof(CraftingMachineCanvasPageViewModel.VerticalMirrorOn):
            case nameof(CraftingMachineCanvasPageViewModel.FillMatHorizontalRepeats):
            case nameof(CraftingMachineCanvasPageViewModel.FillMatVerticalRepeats):
                {
                    CanvasView?.InvalidateSurface();
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.FillMatOffset):
                {
                    if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                    {
                        double delay = 300;
                        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(delay), () =>
                        {
                            CanvasView?.InvalidateSurface();
                            return false;
                        });
                    }
                    else
                    {
                        CanvasView?.InvalidateSurface();
                    }
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.SvgCanvasWidth):
            case nameof(CraftingMachineCanvasPageViewModel.SvgCanvasHeight):
                {
                    RedrawCanvasViewWithScrollbarReposition();
                    if (ViewModel.CraftingDocument.MultiplyProperties.MultiplyEnabled)
                    {
                        ViewModel?.DisableMultiplyMode();
                    }
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.SelectedSvgElementCounter):
                {
                    ViewModel.ResettransformLockObjectsSwitch = true;

                    ViewModel?.FilmStripItemsHighlightAfterSelectionChange();

                    UpdateTransformIndividualSwitch();

                    UpdateSelectionObjectsAndRedraw();

                    CanvasView?.InvalidateSurface();

                    if (ViewModel.CraftingDocument.MultiplyProperties.MultiplyEnabled)
                    {
                        foreach (var item in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
                        {
                            item.ForMultiply = true;
                        }
                    }

                    foreach (var item in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
                    {
                        if (item.IsDisableResize == true)
                        {
                            item.IsDisableResize = true;
                        }
                        else
                        {
                            item.IsDisableResize = false;
                        }
                    }

                    if (ViewModel.CraftingDocument.SelectedObjectsAndGroups.Any(x => x.IsDisableResize))
                    {
                        SelectionRectangle.IsDisableResize = true;
                        ViewModel.TransformLockObjects = true;
                    }
                    else
                    {
                        if (SelectionRectangle != null)
                        {
                            SelectionRectangle.IsDisableResize = false;
                        }
                        ViewModel.TransformLockObjects = false;
                    }

                    ViewModel.ResettransformLockObjectsSwitch = false;
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.ShowFilmStrip):
                {
                    BumpScrollbar();
                    await OnToggleFilmStripAsync();
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.SelectedToolbarItem):
                {
                    await HandleToolbarFlyoutOrHide();
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.SelectedTopRightItem):
                {
                    AddRightPanel();

                    if (ViewModel.SelectedTopRightItem != null)
                    {
                        if (rightPanelPlaceholder != null)
                        {
                            if (rightPanelPlaceholder.IsVisible == false)
                            {
                                SetRightPanelSize();
                                rightPanelPlaceholder.Opacity = 0;
                                rightPanelPlaceholder.IsVisible = true;
                            }
                            await rightPanelPlaceholder.FadeTo(1, 150, Easing.CubicOut);
                        }
                    }
                    else
                    {
                        if (rightPanelPlaceholder != null && rightPanelPlaceholder.IsVisible == true)
                        {
                            await rightPanelPlaceholder.FadeTo(0, 100, Easing.CubicOut);
                            rightPanelPlaceholder.IsVisible = false;
                        }
                    }
                    BumpScrollbar();

                    break;
                }
        }

        switch (e.PropertyName)
        {
            case nameof(CraftingMachineCanvasPageViewModel.SvgElementCounter):
                {
                    SetGridElementsOutsideProperties();
                    break;
                }
            case nameof(CraftingMachineCanvasPageViewModel.SelectedSvgElementCounter):
                {
                    SetSelectionRectangleIsOutsideProperty(GetEmbeddedSvgElements, GetOtherElements());
                    break;
                }
        }
    }

    void UpdateTransformIndividualSwitch()
    {
        try
        {


            if (ViewModel.CraftingDocument.SelectedObjects.Count() > 1)
            {
                int count = 0;
                foreach (var item in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (!item.IsParentGroupType())
                    {
                        count++;
                    }
                }
                if (count > 1)
                {
                    if (!ViewModel.TransformIndividuallySwitch)
                    {
                        ViewModel.TransformIndividuallySwitch = true;
                    }

                    if (ViewModel.LastUsedSwitchState == true)
                    {
                        ViewModel.TransformIndividually = true;
                    }

                    updateLastState = true;
                }
                else
                {
                    resetAndRememberTransformIndividually();
                }
            }
            else
            {
                resetAndRememberTransformIndividually();
            }
        }
        catch (Exception ex)
        {

        }
    }

    void resetAndRememberTransformIndividually()
    {
        if (updateLastState)
        {
            ViewModel.LastUsedSwitchState = ViewModel.TransformIndividually;
            updateLastState = false;
        }
        ViewModel.TransformIndividuallySwitch = false;
        ViewModel.TransformIndividually = false;
    }

    public void SetGridElementsOutsideProperties()
    {
        var embeddedSvgElements = GetEmbeddedSvgElements;
        var otherElements = GetOtherElements();

        var isGridElementOutside = GridElementOutside(embeddedSvgElements, otherElements);

        if (ViewModel.IsGridElementOutside != isGridElementOutside)
        {
            ViewModel.IsGridElementOutside = isGridElementOutside;
        }

        if (SelectionRectangle == null) { return; }
        SelectionRectangle.IsOutside = GridSelectedElementOutside(embeddedSvgElements, otherElements);
    }
}
