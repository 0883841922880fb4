/*
 * Backs a color picker popup that keeps one Color in sync with three editable 0–255 channel text
 * fields, a fixed palette and a row of recently used colors. Typing in a channel field parses the
 * text and, if the color changes, sets Color, whose setter rewrites all three field texts; palette
 * and recent-color taps set Color directly. GeneratePopup reads the "Color" parameter into Title
 * and the current color, records that color as recently used, then pushes the page and awaits its
 * result dictionary. Closing with a color saves it to the recent list and returns it under
 * "Color", while closing with null returns an empty dictionary. A help mode flag gates a help
 * command that opens a separate help popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views.Modals;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using Mopups.PreBaked.Interfaces;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using Cyvarix.Crafting.Utility;
using Mopups.PreBaked.Services;
using Cyvarix.Crafting.Views;

namespace Cyvarix.Crafting.ViewModels.Modals;

public class ColorPickerDialogViewModel : ViewModelPopupBase
{
    /// <summary>
    /// Text currently shown in each channel field; it may hold input that does not parse or lies
    /// outside 0–255, in which case Color is left as it was.
    /// </summary>
    private string _colorR;
    private string _colorG;
    private string _colorB;
    /// <summary>
    /// Integer channel triple used while replacing one channel and comparing against the current
    /// color.
    /// </summary>
    private struct RGB
    {
        public int r;
        public int g;
        public int b;
    };
    /// <summary>
    /// Pins value into the range, e.g. 300 becomes 255 and -4 becomes 0.
    /// </summary>
    static int Clamp(int value, int minValue, int maxValue)
    {
        if (value < minValue) value = minValue;
        if (value > maxValue) value = maxValue;
        return value;
    }

    /// <summary>
    /// Converts the float channels to 0–255 by flooring, so 0.5 gives 127 (127.5 floored), and
    /// clamps any result that falls outside the range.
    /// </summary>
    private RGB ReadColorAsRGB()
    {
        var r = Clamp((int)Math.Floor(_color.Red * 255), 0, 255);
        var g = Clamp((int)Math.Floor(_color.Green * 255), 0, 255);
        var b = Clamp((int)Math.Floor(_color.Blue * 255), 0, 255);
        return new RGB { r = r, g = g, b = b };
    }
    /// <summary>
    /// Applies the triple only when it differs from the current floored color; this keeps the
    /// user's text as typed, e.g. "007" stays when red is already 7, because setting Color would
    /// rewrite every field to its plain number.
    /// </summary>
    private void MaybeUpdateColorByRGB(RGB rgb)
    {
        var current = ReadColorAsRGB();
        rgb.r = Clamp(rgb.r, 0, 255);
        rgb.g = Clamp(rgb.g, 0, 255);
        rgb.b = Clamp(rgb.b, 0, 255);
        if (current.r == rgb.r && current.g == rgb.g && current.b == rgb.b) return;

        this.Color = new(rgb.r / 255.0f, rgb.g / 255.0f, rgb.b / 255.0f);
    }
    public string ColorR
    {
        get => _colorR;
        set
        {
            // The raw text is stored first so the field shows exactly what was typed; only a whole
            // number 0–255 then replaces the red channel, so "300" or "abc" is kept as text
            // without touching Color.
            SetProperty(ref _colorR, value);
            if (Int32.TryParse(value, out int r)
                && 0 <= r && r <= 255)
            {
                var rgb = ReadColorAsRGB();
                rgb.r = r;
                MaybeUpdateColorByRGB(rgb);
            }
        }
    }
    public string ColorG
    {
        get => _colorG;
        set
        {
            // Same flow as ColorR, for the green channel.
            SetProperty(ref _colorG, value);
            if (Int32.TryParse(value, out int g)
                && 0 <= g && g <= 255)
            {
                var rgb = ReadColorAsRGB();
                rgb.g = g;
                MaybeUpdateColorByRGB(rgb);
            }
        }
    }
    public string ColorB
    {
        get => _colorB;
        set
        {
            // Same flow as ColorR, for the blue channel.
            SetProperty(ref _colorB, value);
            if (Int32.TryParse(value, out int b)
                && 0 <= b && b <= 255)
            {
                var rgb = ReadColorAsRGB();
                rgb.b = b;
                MaybeUpdateColorByRGB(rgb);
            }
        }
    }
    /// <summary>
    /// Handlers are held by a weak event manager, so subscribing does not by itself keep the
    /// subscriber alive.
    /// </summary>
    public event EventHandler<PopupClosedEventArgs> RequestClose
    {
        add => finishedEventManager.AddEventHandler(value);
        remove => finishedEventManager.RemoveEventHandler(value);
    }
    public ICommand UpArrowCommand => new Command(OnUpArrowClicked);
    public ICommand DownArrowCommand => new Command(OnDownArrowClicked);
    public ICommand ApplyColorCommand => new Command<ColorSwatchItem>(OnColorSwatchClicked);
    /// <summary>
    /// The command parameter is the chosen color, or null on cancel; it is saved to the recent list
    /// first, then passed back under the "Color" key, or an empty dictionary is passed when it is
    /// null.
    /// </summary>
    public ICommand Close => new Command((color) =>
    {
        MaybeSaveColor(color);
        SafeCloseModal<ColorPickerDialog>(color == null ? new Dictionary<string, object>() : new Dictionary<string, object> { { "Color", color } });
    });
    private readonly WeakEventManager finishedEventManager = new();

    private readonly INavigationService _navigation;
    private readonly ICraftingLastUsedColors _lastUsedColors;

    /// <summary>
    /// Current color; written through the Color setter everywhere except OnDialogOpened, which
    /// assigns it straight from the parameters.
    /// </summary>
    private Color _color;
   
    private bool _isUpArrowVisible = true;
    private bool _isDownArrowVisible;
    private bool _hasScrollEnabled = true;
    private ObservableCollection<ColorSwatchItem> _lastUsedColorSwatchItems;
    
    public ColorPickerDialogViewModel(INavigationService navigation, ICraftingLastUsedColors lastUsedColors, IPreBakedMopupService popupService) : base(popupService)
    {
        _navigation = navigation;
        _lastUsedColors = lastUsedColors;
        FetchColorPaletteItems();
    }

    /// <summary>
    /// Saves the provided color in the last used color collection.
    /// In case the user pressed cancel, the provided color is NULL and nothing is saved.
    /// </summary>
    private void MaybeSaveColor(object? color)
    {
        // Truncates rather than rounds inside the range, so 127.5 becomes 127; values above 255 or
        // below 0 are pinned to the limits.
        byte Clamp_0_255(double v)
        {
            if (v > 255)
                return 255;
            else if (v < 0)
                return 0;
            else
                return (byte)v;
        };

        // Anything that is not a Color, including the null from cancel, saves nothing.
        if (color is Color c)
        {
            _lastUsedColors.AddColor(((byte)Clamp_0_255(c.Red * 255), (byte)Clamp_0_255(c.Green * 255), (byte)Clamp_0_255(c.Blue * 255)));
        }
    }

    public Color Color
    {
        get => _color;
        set
        {
            // After storing the color, each channel text is regenerated from the floored channel
            // values, and a change is raised only for fields whose text actually differs, e.g.
            // "12" replaced by "12" stays silent.
            SetProperty(ref _color, value);

            RGB rgb = ReadColorAsRGB();
            var old_r = this._colorR;
            this._colorR = rgb.r.ToString();
            if (!this._colorR?.Equals(old_r) ?? false)
            {
                OnPropertyChanged(nameof(ColorR));
            }
            var old_g = this._colorG;
            this._colorG = rgb.g.ToString();
            if (!this._colorG?.Equals(old_g) ?? false)
            {
                OnPropertyChanged(nameof(ColorG));
            }
            var old_b = this._colorB;
            this._colorB = rgb.b.ToString();
            if (!this._colorB?.Equals(old_b) ?? false)
            {
                OnPropertyChanged(nameof(ColorB));
            }
        }
    }

    public bool IsUpArrowVisible
    {
        get => _isUpArrowVisible;
        set => SetProperty(ref _isUpArrowVisible, value);
    }

    public bool IsDownArrowVisible {
        get => _isDownArrowVisible;
        set => SetProperty(ref _isDownArrowVisible, value);
    }

    /// <summary>
    /// Assigned without change notification; FetchColorPaletteItems fills it in the constructor and
    /// again before the page is pushed.
    /// </summary>
    public ObservableCollection<ColorSwatchItem> ColorSwatchItems { get; set; }
    public ObservableCollection<ColorSwatchItem> LastUsedColorSwatchItems
    {
        get => _lastUsedColorSwatchItems;
        set => SetProperty(ref _lastUsedColorSwatchItems, value);
    }
    public bool HasScrollEnabled
    {
        get => _hasScrollEnabled;
        set => SetProperty(ref _hasScrollEnabled, value);
    }

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }
    /// <summary>
    /// Acts only when a "Color" entry is present: the value lands directly in _color, is added to
    /// the recently used list with truncating byte casts (0.5 gives 127), and the recent row is
    /// rebuilt to include it before Color is announced.
    /// </summary>
    public void OnDialogOpened(Dictionary<string, object> parameters)
    {
        if (parameters.TryGetValue("Color", out _color))
        {
            _lastUsedColors.AddColor(((byte)(this._color.Red * 255), (byte)(this._color.Green * 255), (byte)(this._color.Blue * 255)));
            this.FetchColorPaletteItems();
            OnPropertyChanged(nameof(Color));
        }
    }

    /// <summary>
    /// The up and down arrows swap visibility so exactly one of them is shown at a time.
    /// </summary>
    public void OnUpArrowClicked()
    {
        IsDownArrowVisible = true;
        IsUpArrowVisible = false;
    }

    public void OnDownArrowClicked()
    {
        IsDownArrowVisible = false;
        IsUpArrowVisible = true;
    }

    /// <summary>
    /// Assigns through the setter only when the swatch differs, which also refreshes the three
    /// channel texts.
    /// </summary>
    public void OnColorSwatchClicked(ColorSwatchItem colorToApply)
    {
        if (!this.Color.Equals(colorToApply.BackgroundColor))
        {
            Color = colorToApply.BackgroundColor;
        }
    }
    //###############################
    //private states managing stuff
    //###############################
    private bool _isInHelpMd;

    /// <summary>
    /// HelpCmd can execute only while this flag is set, and a completed help action clears it
    /// again.
    /// </summary>
    public ICommand ToggleHelpMd => new Command(() => { IsInHelpMd = !IsInHelpMd; });
    public bool IsInHelpMd { get => _isInHelpMd; set => SetProperty(ref _isInHelpMd, value); }

    public HelpView.ID ModalTitleHelpID => HelpView.ID.helpid_emb_modal_color_picker_title;

    public ICommand HelpCmd =>
     new Command<object>(async helpViewID => await OnHelpAction(helpViewID), _ => IsInHelpMd);

    //###############################
    //helpcenter managing stuff
    //###############################
    private async Task OnHelpAction(object helpViewID)
    {
        // Returns without opening anything when ClickHandler.Instance.IsDoubleClick() reports
        // true.
        if (ClickHandler.Instance.IsDoubleClick()) return;
        // Enum ids are sent as their name via ToString and strings as given; any other parameter
        // type does nothing and leaves help mode on.
        switch (helpViewID)
        {
            case Cyvarix.Crafting.Views.HelpView.ID hvid:
                await OpenHelpCenter(hvid.ToString()); IsInHelpMd = false; break;
            case string hvidStr:
                await OpenHelpCenter(hvidStr); IsInHelpMd = false; break;
        }
    }

    /// <summary>
    /// Resolves preferences from the running application's service provider to build the help
    /// popup, then awaits it with the id under IdUrlKey.
    /// </summary>
    internal static async Task OpenHelpCenter(string sid3)
    {
        var helpButtonDialogViewModel = HelpButtonPopupViewModel.GenerateVM(Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<Microsoft.Maui.Storage.IPreferences>());
        await helpButtonDialogViewModel.GeneratePopup(new Dictionary<string, object>
        {
            { HelpButtonDialogViewModel.IdUrlKey, sid3 }
        });
    }

    /// <summary>
    /// Rebuilds both swatch lists; the recent row always holds six entries.
    /// </summary>
    public void FetchColorPaletteItems()
    {
        LastUsedColorSwatchItems = new (tabIntoLastUsedColors(6));
        ColorSwatchItems = new (ColorSwatchItem.GetAllSwatchItems());
    }

    /// <summary>
    /// Parameters that are not a ColorSwatchItem arrive as null and are ignored.
    /// </summary>
    public ICommand LastColorClickCmd => new Command(x => { OnLastColorClickCmd(x as ColorSwatchItem); });

    private void OnLastColorClickCmd(ColorSwatchItem item)
    {
        if (item != null && !this.Color.Equals(item.BackgroundColor))
        {
            this.Color = item.BackgroundColor;
        }
    }

    /// <summary>
    /// Yields exactly n swatches: up to n recent colors in the order GetMostRecentColors returns
    /// them, then transparent placeholders, e.g. 4 recent colors with n = 6 give 4 colored plus 2
    /// transparent; source colors past n are counted but skipped.
    /// </summary>
    private IEnumerable<ColorSwatchItem> tabIntoLastUsedColors(int n)
    {
        var i = 0;
        foreach (var color in this._lastUsedColors.GetMostRecentColors(n))
        {
            if (i < n)
                yield return new ColorSwatchItem
                {
                    BackgroundColor = new((float)(color.r / 255.0), (float)(color.g / 255.0), (float)(color.b / 255.0))
                };
            i++;
        }
        while (i < n)
        {
            yield return new ColorSwatchItem { BackgroundColor = Colors.Transparent };
            i++;
        }
    }
    /// <summary>
    /// Builds an instance from services registered in the current application's MAUI container and
    /// the instance returned by PreBakedMopupService.GetInstance().
    /// </summary>
    public static ColorPickerDialogViewModel GenerateVM() => new(
        Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<INavigationService>(),
        Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<ICraftingLastUsedColors>(),
        PreBakedMopupService.GetInstance());

    /// <summary>
    /// Shows the picker as a ColorPickerDialog page.
    /// </summary>
    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary) =>
      await this.GeneratePopup<ColorPickerDialog>(propertyDictionary);
    /// <summary>
    /// Reads the incoming "Color" entry into Title via the GetValue extension.
    /// </summary>
    private void Initialize(Dictionary<string, object> parameters)
    {
        Title = parameters.GetValue<Color>("Color");
    }

    private Color _title;
    public Color Title
    {
        get { return _title; }
        private set
        {
            SetProperty(ref _title, value); ;
        }
    }

    /// <summary>
    /// Hides the base method so the parameters are applied before the page exists: Title first,
    /// then the current color and recent list, and only then is the page pushed; the awaited result
    /// is the dictionary the popup returns on close.
    /// </summary>
    public new async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<ColorPickerDialogViewModel>, new()
    {
        Initialize(optionalProperties);
        this.OnDialogOpened(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<ColorPickerDialogViewModel, TPopupPage, Dictionary<string, object>>(this);
    }
}
