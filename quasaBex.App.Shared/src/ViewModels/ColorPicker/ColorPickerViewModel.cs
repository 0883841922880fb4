/*
 * Drives a color picker dialog. InitData loads the palette rows and the recently used colors from
 * the color picker service, sets the texts and the callback, and preselects the palette patch that
 * matches the given color. Selection is tracked separately for the palette and the recent list,
 * and picking in one list deselects the other. Apply records the chosen patch with the service as
 * a recently used color and passes its color to the callback. Patches are matched by comparing
 * color components rather than by reference.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace quasaBex.App.Shared.ViewModels.ColorPicker
{
    public partial class ColorPickerViewModel : ObservableObject
    {
        private readonly IColorPickerService _colorPickerService;
        private readonly IPageDialogService _pageDialogService;
        /// <summary>
        /// Set by InitData; Apply invokes it with the chosen color, and a null callback is skipped.
        /// </summary>
        private Action<Microsoft.Maui.Graphics.Color> _onColorPicked;

        [ObservableProperty]
        private ObservableCollection<ColorPatchRow> _colorPalette = new ObservableCollection<ColorPatchRow>();

        [ObservableProperty]
        private ObservableCollection<ColorPatch> _recentColors = new ObservableCollection<ColorPatch>();

        [ObservableProperty]
        private string _titleText;

        [ObservableProperty]
        private string _recentsText;

        /// <summary>
        /// The currently selected palette patch and recent patch; Apply prefers the palette one
        /// while its IsSelected is still true.
        /// </summary>
        private ColorPatch _selectedColor;
        private ColorPatch _selectedRecentColor;

        [ObservableProperty]
        private string _applyButtonText;

        public ColorPickerViewModel(IColorPickerService colorPickerService, IPageDialogService pageDialogService)
        {
            _colorPickerService = colorPickerService;
            _pageDialogService = pageDialogService;
        }

        [RelayCommand]
        private void Apply()
        {
            // A palette selection wins while it is marked as selected. A pick from the recent list
            // deselects it, so the recent patch is used instead. The chosen patch is unmarked
            // before it is handed to the service.
            ColorPatch colorPatchToUse = _selectedColor.IsSelected ? _selectedColor : _selectedRecentColor;
            colorPatchToUse.IsSelected = false;
            _colorPickerService.AddColor(colorPatchToUse);
            _onColorPicked?.Invoke(colorPatchToUse.Color);
        }

        private void LoadColorsForPalette()
        {
            ColorPalette =
                new ObservableCollection<ColorPatchRow>(_colorPickerService.GetColorPalette());
        }

        private void LoadRecentColors()
        {
            var loadedColors = _colorPickerService.GetRecentlyUsedColors();
            // Pads the list with transparent patches up to nine entries, e.g. four loaded colors
            // get five placeholders; a list that already has nine or more entries is left as it
            // is.
            while (loadedColors.Count < 9)
            {
                loadedColors.Add(new ColorPatch { Color = Microsoft.Maui.Graphics.Colors.Transparent, IsSelected = false });
            }
            RecentColors = new ObservableCollection<ColorPatch>(loadedColors);
        }

        public void InitData(Action<Microsoft.Maui.Graphics.Color> onColorPicked, string titleText,  string recentsText, string applyButtonText, Microsoft.Maui.Graphics.Color selectedColor)
        {
            LoadColorsForPalette();
            LoadRecentColors();

            _onColorPicked = onColorPicked;
            // Null texts fall back to English defaults, while an empty string is kept as given.
            TitleText = titleText ?? "Choose color";
            RecentsText = recentsText ?? "Last used";
            ApplyButtonText = applyButtonText ?? "Apply";
            _selectedColor = this.ColorPalette.SelectMany(row => row.Patches).FirstOrDefault(patch => AreColorsComponentEqual(patch.Color, selectedColor));
            if (_selectedColor == null)
            {
                // When no palette patch matches the given color, the first patch of the first row
                // is preselected.
                _selectedColor = ColorPalette[0].Patches[0];
            }

            _selectedColor.IsSelected = true;

        }

        public void ColorPatchSelected(ColorPatch selectedColorPatch, bool fromRecentList)
        {
            // HACK: I can't use ColorPatch.Equals here, because we copy the ColorPatch.Color instead of reusing the Instance
            bool alreadySelected = false;
            // Only the first component-equal patch in the chosen list is selected; any duplicates
            // and all other patches in that list are cleared.
            if (fromRecentList)
            {
                foreach (ColorPatch colorPatch in RecentColors)
                {
                    if (!alreadySelected && AreColorsComponentEqual(colorPatch.Color, selectedColorPatch.Color))
                    {
                        colorPatch.IsSelected = true;
                        _selectedRecentColor = colorPatch;
                        alreadySelected = true;
                    }
                    else
                    {
                        colorPatch.IsSelected = false;
                    }
                }

                if (_selectedColor != null)
                {
                    _selectedColor.IsSelected = false;
                }
            }
            else
            {
                foreach (ColorPatchRow colorPatchRow in this.ColorPalette)
                {
                    foreach (ColorPatch colorPatch in colorPatchRow.Patches)
                    {
                        if (!alreadySelected && AreColorsComponentEqual(colorPatch.Color, selectedColorPatch.Color))
                        {
                            colorPatch.IsSelected = true;
                            _selectedColor = colorPatch;
                            alreadySelected = true;
                        }
                        else
                        {
                            colorPatch.IsSelected = false;
                        }
                    }
                }

                if (_selectedRecentColor != null)
                {
                    _selectedRecentColor.IsSelected = false;
                }
            }
        }

        public static bool AreColorsComponentEqual(Microsoft.Maui.Graphics.Color firstColor, Microsoft.Maui.Graphics.Color secondColor)
        {
            // Red, green, blue and alpha are compared exactly as floats, so colors that differ
            // only by rounding count as different.
            return firstColor.Red == secondColor.Red && firstColor.Green == secondColor.Green &&
                   firstColor.Blue == secondColor.Blue && firstColor.Alpha == secondColor.Alpha;
        }
    }
}
