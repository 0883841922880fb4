using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Enums;
using EmbroideryApp.Helpers;
using EmbroideryApp.Managers;
using EmbroideryApp.Models;
using EmbroideryApp.PopUp;
using EmbroideryApp.Resources.Languages;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
#if ANDROID
using Android.App; // allows you to use Android-specific APIs.
using Android.Content.Res; // allows you to access Android configuration resources.
#endif
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Views.Controls;
using SharpHook;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using quasaBex.App.Shared.Interfaces;
using quasaBex.Crafting.Document;
using quasaBex.App.Shared.Models.IAP;
using Application = Microsoft.Maui.Controls.Application;
using CraftingDocumentNS;
using System.ComponentModel;
using EmbroideryApp.Services.Analytics;

namespace EmbroideryApp.Views;

public partial class CraftingMachineCanvasPage : ContentPage
{
    private void InitializeKeyboardArrowEvents()
    {
        // Initialize MenuFlyoutItem controls
        menuItemMoveUp = CreateMenuFlyoutItem("menuItemUp", _i18n.GetString2(LanguageKeys.crafting_project_move_up, "Move Up"), "↑", "Up");
        menuItemMoveDown = CreateMenuFlyoutItem("menuItemDown", _i18n.GetString2(LanguageKeys.crafting_project_move_down, "Move Down"), "↓", "Down");
        menuItemMoveRight = CreateMenuFlyoutItem("menuItemRight", _i18n.GetString2(LanguageKeys.crafting_project_move_right, "Move Right"), "→", "Right");
        menuItemMoveLeft = CreateMenuFlyoutItem("menuItemLeft", _i18n.GetString2(LanguageKeys.crafting_project_move_left, "Move Left"), "←", "Left");
    }

    private MenuFlyoutItem CreateMenuFlyoutItem(string classId, string text, string macKey, string windowsKey)
    {
        var menuItem = new MenuFlyoutItem
        {
            ClassId = classId,
            Text = text
        };

        AddKeyboardAccelerator(menuItem, macKey, windowsKey);
        menuItem.SetBinding(MenuFlyoutItem.IsEnabledProperty, new Binding(nameof(ViewModel.HasSelection)));
        menuItem.Clicked += TopmenuFlyoutItemClicked;

        return menuItem;
    }


    private void AddKeyboardAccelerator(MenuFlyoutItem menuItem, string macKey, string windowsKey)
    {
        menuItem.KeyboardAccelerators.Add(new KeyboardAccelerator
        {
            Modifiers = KeyboardAcceleratorModifiers.None,
            Key = windowsKey
        });
    }

    private void TopmenuFlyoutItemClicked(object sender, EventArgs e)
    {
        if (isTopmenuEnabled)
        {
            if (sender is MenuFlyoutItem item)
            {
                string clickedItemClassId = item.ClassId;
                ViewModel.HandleTopMenuItemEvents(clickedItemClassId);
            }
        }
    }

    private void OpenTextEditor()
    {
        try
        {
            var editTopTextItem = ViewModel.TopRightBarItemSource.FirstOrDefault(item => item.ItemClassID == "EditButton");
            if (!CraftingMachineCanvasPageViewModel.IsAnyTopToolbarItemSelected)
            {                
                if (IsLetteringElementSelected)
                {
                    ViewModel.OnTopRightBarSelectedCommand(editTopTextItem);
                    WeakReferenceMessenger.Default.Send(new LetteringElementMessage() { LetteringMessage = "EnableTextEditor" });
                    WeakReferenceMessenger.Default.Send("EnableTextEditor");
                    WeakReferenceMessenger.Default.Send("ScrollToTop");
                }                
            }
            else
            { 
                ViewModel.OnTopRightBarSelectedCommand(editTopTextItem);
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
        int newDelayTime = 0;
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            newDelayTime = 150;
        }

        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(newDelayTime), () =>
        {
            PositionSubMenu();
            CalculateCoachMarkPositions();
            ResetCoachMarkPosition(coachmark.CoachMarkIndex, false);

            try
            {
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) == true)
                {
                    var ifFormsPlatformView = Application.Current.Handler.MauiContext.Services.GetService<ICoordinates>();
                    if (ifFormsPlatformView != null)
                    {
                        var temp = ifFormsPlatformView.GetElementCoordinates(CanvasView);
                        _zoomCenter?.TryToCorrectZoomCenterAfterOrientationSwitch(temp.Width, temp.Height);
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

                if ((DeviceInfo.Platform != DevicePlatform.WinUI) && (DeviceInfo.Platform != DevicePlatform.Android))
                {
                    // Trigger canvas size change:
                    helpView.HeightRequest = CanvasView.Height;
                    helpView.WidthRequest = CanvasView.Width;
                }
            }
            catch (Exception ex)
            {
                // Handle the exception here
                Console.WriteLine("An error occurred at canvas screen size change: " + ex.Message);
            }
            return false;
        });
    }

    private void CalculateCoachMarkPositions()
    {
        canvasCoachmarkPosX = CanvasView.Bounds.Right / 2;
        canvasCoachmarkPosY = CanvasView.Bounds.Bottom / 2;
        topLeftbarCoachmarkPosX = topLeftBar.Bounds.Right;
        topLeftbarCoachmarkPosY = topLeftBar.Bounds.Bottom;

        var filmstripposition = GetAbsolutePosition(FilmStripControl);
        filmstripCoachmarkPosX = FilmStripControl.Bounds.Right;
        filmstripCoachmarkPosY = filmstripposition.Item2;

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
        ResetCoachMarkPosition(coachmark.CoachMarkIndex, false);
    }

    private void TopLeftBar_SizeChanged(object sender, EventArgs e)
    {
        CalculateCoachMarkPositions();
        ResetCoachMarkPosition(coachmark.CoachMarkIndex, false);
    }

    private void LoadCoachmarks()
    {
            coachmark.ItemsSource = GetCoachMarksItemSource();
            coachmark.CoachMarkIndex = -1;
            coachmark.IndexChanging += Coachmark_IndexChanging;
            coachmark.CoachMarkIndex++;
    }

    private void Coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        var oldIndex = e.CurrentIndex;
        var newIndex = e.NewIndex;
        ResetCoachMarkPosition(newIndex);
    }

    private void ResetCoachMarkPosition(int index, bool animate = false)
    {
        switch (index)
        {
            case 0:
                try
                {
                    coachmark.FadeAndTranslate(canvasCoachmarkPosX, canvasCoachmarkPosY, animate);
                }
                catch (Exception) { }
                break;
            case 1:
                WeakReferenceMessenger.Default.Send(new CoachMarksMessenger() { Index = index });
                break;
            case 2:
                try
                {
                    if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                    {
                        coachmark.FadeAndTranslate(topLeftbarCoachmarkPosX, topLeftbarCoachmarkPosY, animate);
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send(new CoachMarksMessenger() { Index = index });
                    }
                }
                catch (Exception) { }
                break;
            case 3:
                coachmark.FadeAndTranslate(filmstripCoachmarkPosX, filmstripCoachmarkPosY - coachmark.Height, false);
                break;
            case 4:
                coachmark.FadeAndTranslate(rightPanelCoachmarkPosX - coachmark.Width, rightPanelCoachmarkPosY, animate);
                break;
            case 5:
                WeakReferenceMessenger.Default.Send(new CoachMarksMessenger() { Index = index});
                break;
        }
    }

    private void ToolBar_ToolBarViewCoachMarkIndexChanged(object sender, CoachMarksIndexChangedEventArgs e)
    {
        coachmark.FadeAndTranslate(e.PositionX, e.PositionY, false);
    }

    private void FilmStripControl_FilmstripCoachMarkIndexChanged(object sender, CoachMarksIndexChangedEventArgs e)
    {
        coachmark.FadeAndTranslate(e.PositionX, filmstripCoachmarkPosY +e.PositionY - coachmark.Height, false);
    }

    private void TopLeftBar_TopLeftBarCoachmarksIndexChanged(object sender, CoachMarksIndexChangedEventArgs e)
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            coachmark.FadeAndTranslate(toolBar.Bounds.Right + e.PositionX, topLeftbarCoachmarkPosY, false);
        }
        else
        {
            coachmark.FadeAndTranslate(e.PositionX, topLeftbarCoachmarkPosY, false);
        }
        
    }

    private List<CoachMarkItem> GetCoachMarksItemSource()
    {
        var itemSource = new List<CoachMarkItem>
        {
            new CoachMarkItem
                {
                    Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_design_canvas_title, "Design Canvas")),
                    Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_design_canvas_description, "Design Canvas")),
                    PointerPosition = CoachMarkPointerPosition.Center,
                    Index = 1
                },
                new CoachMarkItem
                {
                    Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_left_toolbar_title, "Left Toolbar")),
                    Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_left_toolbar_description, "Left Toolbar")),
                    PointerPosition = CoachMarkPointerPosition.Center,
                    Index = 2
                },
                new CoachMarkItem
                {
                    Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_top_toolbar_title, "Top Toolbar")),
                    Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_top_toolbar_description, "Top Toolbar")),
                    PointerPosition = CoachMarkPointerPosition.Top,
                    Index = 3
                },
                new CoachMarkItem
                {
                    Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_filmstrip_title, "Filmstrip")),
                    Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_filmstrip_description, "Filmstrip")),
                    PointerPosition = CoachMarkPointerPosition.Bottom,
                    Index = 4
                },
                new CoachMarkItem
                {
                    Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_right_menu_title, "Right Side Menu Panels")),
                    Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_right_menu_description, "Right Side Menu Panels")),
                    PointerPosition = CoachMarkPointerPosition.Right,
                    Index = 5
                },
                new CoachMarkItem
                {
                    Title = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_quick_help_title, "Quick Help")),
                    Description = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_coachmark_quick_help_description, "Quick Help")),
                    PointerPosition = CoachMarkPointerPosition.None,
                    Index = 6
                },
            };
        return itemSource;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            hookKey.KeyPressed -= Hook_KeyPressed;
            hookKey.KeyReleased -= HookKey_KeyReleased;
            hookKey.Dispose();

            // Unsubscribe from ViewModel PropertyChanged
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

    private void ClearViewModelCollections()
    {
        try
        {
            // Dispose MultiOrGroupTabItems
            if (ViewModel.MultiOrGroupTabItems != null)
            {
                foreach (var item in ViewModel.MultiOrGroupTabItems)
                {
                    (item as IDisposable)?.Dispose();
                }
                ViewModel.MultiOrGroupTabItems.Clear();
            }

            // Dispose CraftingPathPenItemSource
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

    protected async override void OnAppearing()
    {
        if (_walkThroughPreference.CraftingCanvasWalkthrough == false)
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
        }


        // Handle ViewModel PropertyChanged subscription
        try
        {
            if (ViewModel != null)
            {
                // Unsubscribe first to prevent duplicate subscriptions
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                // Then subscribe
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error OnAppearing ViewModel.PropertyChanged += " + ex.Message);
        }        
    }

    private async void TrackKeyPress()
    {
        hookKey = new TaskPoolGlobalHook();
        hookKey.KeyPressed += Hook_KeyPressed;
        hookKey.KeyReleased += HookKey_KeyReleased;
        await hookKey.RunAsync();
    }

    private void HookKey_KeyReleased(object? sender, KeyboardHookEventArgs e)
    {
        var pressedKey = e.Data.KeyCode.ToString().ToLower();
        switch (pressedKey)
        {
            case "vcleftcontrol":
            case "vcrightcontrol":
                ViewModel.IsCtrlBtnPressed = false;
                break;
        }
    }

    private void Hook_KeyPressed(object? sender, KeyboardHookEventArgs e)
    {
        var pressedKey = e.Data.KeyCode.ToString().ToLower();
        switch (pressedKey)
        {
            case "vcleftcontrol":
            case "vcrightcontrol":
                ViewModel.IsCtrlBtnPressed = true;
                break;
        }
    }

    /// <summary>
    /// Refreshes the display, updating the visual appearance.
    /// </summary>
    public void InvalidateSurface()
    {
        CanvasView?.InvalidateSurface();
    }

    /// <summary>
    /// Handles any property change of the view model.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ViewModel == null) return;
        var propertyName = e.PropertyName;
        if (propertyName == nameof(ViewModel.ZoomByPercentage))
        {
            OnZoom(ViewModel.ZoomByPercentage);
            UpdateScrollbarPosition();
            CanvasView?.InvalidateSurface();
            return;
        }

        // Define the list of property names
        string[] properties = [nameof(ViewModel.BackgroundColor),
            nameof(ViewModel.DrawMatrix),
            nameof(ViewModel.CraftingDocument),
            nameof(ViewModel.GridColor),
            nameof(ViewModel.GridSizeInMm),
            nameof(ViewModel.IsGridVisible),
            nameof(ViewModel.IsGridElementOutside),
            nameof(ViewModel.IsRulerVisible),
            nameof(ViewModel.SvgElementCounter),
            nameof(ViewModel.HasSelection),
            nameof(ViewModel.HorizontalLinesVisible),
            nameof(ViewModel.VerticalLinesVisible),
            nameof(ViewModel.HorizontalRepeats),
            nameof(ViewModel.HorizontalSize),
            nameof(ViewModel.VerticalRepeats),
            nameof(ViewModel.VerticalSize),
            nameof(ViewModel.HorizontalMirrorOn),
            nameof(ViewModel.VerticalMirrorOn),
            nameof(ViewModel.FillMatHorizontalRepeats),
            nameof(ViewModel.FillMatVerticalRepeats),
        ];

        string[] propertiesF = [nameof(ViewModel.SvgCanvasWidth),
            nameof(ViewModel.SvgCanvasHeight),
        ];

        string[] propertiesG = [nameof(ViewModel.FillMatOffset),
        ];

        // Check if the changed property is within the specified list
        if (properties.Contains(propertyName))
        {
            // Update canvas
            CanvasView?.InvalidateSurface();
        }
        else if (propertiesG.Contains(propertyName))
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                {
                    CanvasView?.InvalidateSurface();
                    return false; // Return false to stop the timer
                });
            }
            else
            {
                CanvasView?.InvalidateSurface();
            }
        }
        else if (propertiesF.Contains(propertyName))
        {
            RedrawCanvasViewWithScrollbarReposition();
            if (ViewModel.CraftingDocument.MultiplyProperties.MultiplyEnabled)
            {
                ViewModel?.DisableMultiplyMode();
            }
        }
        else if (propertyName == nameof(ViewModel.SelectedSvgElementCounter))
        {
            ViewModel.ResettransformLockObjectsSwitch = true;
            ViewModel?.FilmStripItemsHighlightAfterSelectionChange();

            UpdateTransformIndividualSwitch();

            // Update the UI selection object and redraw
            UpdateSelectionObjectsAndRedraw();            
            CanvasView?.InvalidateSurface();

            if (ViewModel.CraftingDocument.MultiplyProperties.MultiplyEnabled)
            {
                foreach (var element in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
                {
                    element.ForMultiply = true;
                }
            }

            foreach (var element in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
            {
                if (element.IsDisableResize)
                {
                    element.IsDisableResize = true;
                }
                else
                {
                    element.IsDisableResize = false;
                }
            }


            if (ViewModel.CraftingDocument.SelectedObjectsAndGroups.Any(x => x.IsDisableResize == true))
            {
                SelectionRectangle.IsDisableResize = true;
                ViewModel.TransformLockObjects = true;
            }
            else
            {
                if (SelectionRectangle != null)
                    SelectionRectangle.IsDisableResize = false;
                ViewModel.TransformLockObjects = false;
            }

            ViewModel.ResettransformLockObjectsSwitch = false;
        }
        else if (propertyName == nameof(ViewModel.ShowFilmStrip))
        {
            BumpScrollbar();
            await OnToggleFilmStripAsync();
        }
        else if (propertyName == nameof(ViewModel.SelectedToolbarItem))
        {
            await HandleToolbarFlyoutOrHide();
        }
        else if (propertyName == nameof(ViewModel.SelectedTopRightItem))
        {
            AddRightPanel();
            // Set initial opacity and visibility
            if (ViewModel.SelectedTopRightItem != null)
            {
                if (rightPanelPlaceholder != null)
                {
                    if (!rightPanelPlaceholder.IsVisible)
                    {
                        SetRightPanelSize();
                        rightPanelPlaceholder.Opacity = 0;
                        rightPanelPlaceholder.IsVisible = true;
                    }
                    // Animate fade-in
                    await rightPanelPlaceholder.FadeTo(1, 150, Microsoft.Maui.Easing.CubicOut);
                }

            }
            else
            {
                if (rightPanelPlaceholder != null && rightPanelPlaceholder.IsVisible == true)
                {
                    // Fade out before hiding
                    await rightPanelPlaceholder.FadeTo(0, 100, Microsoft.Maui.Easing.CubicOut);
                    rightPanelPlaceholder.IsVisible = false;
                }

            }
            BumpScrollbar();
        }

        // Handle Element Outside of Grid Property
        // Check if the property changed is "SvgElementCounter"
        if (propertyName == nameof(ViewModel.SvgElementCounter))
        {
            // Call the action for "SvgElementCounter"
            SetGridElementsOutsideProperties();
        }
        // Check if the property changed is "SelectedSvgElementCounter"
        else if (propertyName == nameof(ViewModel.SelectedSvgElementCounter))
        {
            // Call the action for "SelectedSvgElementCounter"
            SetSelectionRectangleIsOutsideProperty(GetEmbeddedSvgElements, GetOtherElements());
        }
    }

    private void UpdateTransformIndividualSwitch()
    {
        try
        {
            if (ViewModel.CraftingDocument.SelectedObjects.Count() > 1)
            {
                int groupOrParentNotSelected = 0;
                foreach (var element in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (element.IsParentGroupType() == false)
                        groupOrParentNotSelected = groupOrParentNotSelected + 1;
                }

                if (groupOrParentNotSelected > 1)
                {
                    if (ViewModel.TransformIndividuallySwitch == false)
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
            //ignore
        }

    }

    void resetAndRememberTransformIndividually()
    {
        if (updateLastState == true)
        {
            ViewModel.LastUsedSwitchState = ViewModel.TransformIndividually;
            updateLastState = false;
        }
        ViewModel.TransformIndividuallySwitch = false;
        ViewModel.TransformIndividually = false;
    }

    /// <summary>
    /// Updates whether any element lies outside the grid and whether the selection lies outside it.
    /// </summary>
    public void SetGridElementsOutsideProperties()
    {
        var embeddedSvgElements = GetEmbeddedSvgElements;
        var otherElements = GetOtherElements();

        var gridElementOutside = GridElementOutside(embeddedSvgElements, otherElements);

        if (ViewModel.IsGridElementOutside != gridElementOutside)
        {
            ViewModel.IsGridElementOutside = gridElementOutside;
        }

        if (SelectionRectangle == null) return;
        SelectionRectangle.IsOutside = GridSelectedElementOutside(embeddedSvgElements, otherElements);
    }

}
