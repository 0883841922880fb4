/*
 * Drives a machine status dialog whose title, message, icon, colour and visibility flags all
 * derive from navigation parameters. InitializeAsync reads those parameters, keeps the
 * MonitorPageViewModel reference they carry, and hands them to InitializeMessage.
 * InitializeMessage ignores a parameter set equal to the one last shown. Otherwise it resets the
 * dialog, sets the machine name and fills the dialog either as a previous-state popup or from the
 * CurrentState string. The change-thread and previous-state paths read the current and previous
 * colour blocks from the stored MonitorPageViewModel, so InitializeAsync must have run with that
 * parameter first. CloseCommand simply navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Services;
using static Cyvarix.Crafting.Services.II18nExtensions;

namespace quasaBex.Monitor.ViewModels;

public class MachineStatusPageViewModel : ViewModelBase
{
    private readonly II18n _i18n;
    private readonly IReviewService _reviewService;
    private readonly INavigationService _navigation;

    private Brush _color;
    private bool _changeThreadVisible;
    private string _iconName;
    private string _message;
    private string _machineName;
    private bool _svgIconMessageVisible;
    private string _title;
    private MonitorPageViewModel _monitorPageViewModel;
    private Dictionary<string, object> _parameters;

    public MachineStatusPageViewModel(II18n i18n, IAnalytics analytics, INavigationService navigation, IReviewService reviewService) : base(analytics)
    {
        _i18n = i18n;
        _reviewService = reviewService;
        _navigation = navigation;
        // Navigates back without passing any result parameters.
        CloseCommand = new AsyncRelayCommand(async () =>
        {
            Console.WriteLine("Close status dialog through UI...");
            await _navigation.GoBackAsync();
        });
    }

    public bool ChangeThreadVisible
    {
        get => _changeThreadVisible;
        private set => SetProperty(ref _changeThreadVisible, value);
    }

    public ICommand CloseCommand { get; }

    public Brush Color
    {
        get => _color;
        private set => SetProperty(ref _color, value);
    }

    public string IconName
    {
        get => _iconName;
        private set
        {
            // ResetDialog assigns an empty string here, so a reset dialog always points at
            // "empty.png" rather than a blank name.
            if (string.IsNullOrEmpty(value))
            {
                SetProperty(ref _iconName, "empty.png");
            }
            else
            {
                // The theme is read once, at assignment, so a later theme switch does not rename
                // the icon. Example: "popup_hoop_flip" under the dark theme becomes
                // "popup_hoop_flip_dark.png", and "popup_hoop_flip.png" otherwise.
                SetProperty(ref _iconName, value + (Application.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark ? "_dark" : "") + ".png");
            }
        }
    }

    public string MachineName
    {
        get => _machineName;
        private set => SetProperty(ref _machineName, value);
    }

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    public bool SvgIconMessageVisible
    {
        get => _svgIconMessageVisible;
        private set => SetProperty(ref _svgIconMessageVisible, value);
    }

    public string Title
    {
        get => _title;
        private set => SetProperty(ref _title, value);
    }

    protected override string ScreenName => "machine_status";

    public Task InitializeAsync()
    {
        var parameters = this._navigation.GetParameters();
        // Stored before the message is built because InitializeChangeThread and
        // InitializeAsPreviousStatePopup read the colour blocks through this reference.
        _monitorPageViewModel = parameters.GetValue<MonitorPageViewModel>("MonitorPageViewModel");

        // if this page is shown due to a change of todos or error statuses, update the dialog
        if (parameters != null)
        {
            this.InitializeMessage(parameters);
        }
        else
        {
            ResetDialog();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Initialize the dialog with all infos based on the machine todos and error states.
    /// </summary>
    public void InitializeMessage(Dictionary<string, object> parameters)
    {
        // Avoid resetting if both dicts are the same
        static bool AreDictsNonNullAndEqual(Dictionary<string, object> m, Dictionary<string, object> s)
        {
            if (m == null || s == null)
            {
                return false;
            }
            // Two dictionaries match when their counts are equal and every key of m exists in s
            // with an equal value. Values use Equals, so objects without their own override match
            // only when they are the same instance. A null value in m never matches, so such a set
            // is always treated as new. Example: {"CurrentState": "cut-thread"} delivered twice
            // returns early the second time.
            return m.Count == s.Count && m.All(kvp => s.TryGetValue(kvp.Key, out var v) && (kvp.Value?.Equals(v) ?? false));
        }
        if (AreDictsNonNullAndEqual(this._parameters, parameters))
        {
            return;
        }
        // Kept before the reset so the next call can compare against it.
        this._parameters = parameters;

        // reset the dialog before showing a new message
        this.ResetDialog();

        var machine = parameters.GetValue<MachineDescription>("MachineDescription");
        this.MachineName = machine?.name ?? "";
        // Used only by the analytics event in the embroidery-finished branch; it is an empty
        // string when no machine description was passed.
        var itemId = machine?.productId ?? "";
        
        // handle popups
        if (parameters.TryGetValue<bool>("PreviousStatePopup", out var isPreviousStatePopup) && isPreviousStatePopup)
        {
            this.InitializeAsPreviousStatePopup();
            return;
        }

        // A missing or null state leaves the dialog in its reset form, with only the machine name
        // filled.
        if (!parameters.TryGetValue<string>("CurrentState", out var currentState) || currentState == null) return;

        // handle states
        if (currentState.Equals("server-error"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString2(LanguageKeys.failed_to_communicate_with_server, "Failed to communicate with server");
            this.IconName = "popup_status_error";
        }
        else if (currentState.Equals("change-thread"))
        {
            this.InitializeChangeThread();
        }
        else if (currentState.Equals("cut-thread"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.cut_thread);
            this.IconName = "popup_thread_cut";
        }
        else if (currentState.Equals("turn-hoop"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.turn_hoop);
            this.IconName = "popup_hoop_turn";
        }
        else if (currentState.Equals("flip-hoop"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.flip_hoop);
            this.IconName = "popup_hoop_flip";
        }
        else if (currentState.Equals("turn-hoop-and-change-thread"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.turn_hoop_and_change_thread);
            this.IconName = "popup_hoop_turn";
        }
        else if (currentState.Equals("flip-hoop-and-change-thread"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.flip_hoop_and_change_thread);
            this.IconName = "popup_hoop_flip";
        }
        else if (currentState.Equals("embroidery-finished"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.embroidery_finished);
            this.IconName = "popup_status_finished";
            // Because equal parameter sets return early above, delivering the same finished state
            // twice does not track this event twice, as long as its values compare equal.
            this.Analytics.TrackEvent("monitor_end", new Dictionary<string, object>
            {
                { "item_id", itemId }
            });
            // The returned task is not awaited, so InitializeMessage returns without waiting for
            // the review request.
            this._reviewService.RequestReviewAsync();
        }
        else if (currentState.Equals("thread-breakage"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.thread_breakage);
            this.IconName = "popup_thread_breakage";
        }
        else if (currentState.Equals("embroidery-stopped-by-user") || currentState.Equals("embroidery-stopped"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.embroidery_stopped);
            this.IconName = "popup_status_stopped";
        }
        else if (currentState.Equals("bobbin-empty"))
        {
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.bobbin_empty);
            this.IconName = "popup_bobbin_empty";
        }
    }

    private void InitializeAsPreviousStatePopup()
    {
        // Only a ribbon previous block changes anything. For any other previous block type the
        // dialog stays reset. The chain requires the stored MonitorPageViewModel and its
        // PreviousColorBlock to be set.
        ColorBlock colorBlock = this._monitorPageViewModel.PreviousColorBlock.ColorBlock;
        if (colorBlock != null && colorBlock.Type == ColorBlockType.ribbon)
        {
            Console.WriteLine("Dialog Open (previous state) after ribbon");
            this.Title = this._i18n.GetString(LanguageKeys.change_from_ribbon_title);
            this.Message = this._i18n.GetString(LanguageKeys.remove_ribbon_attachment);
            this.SvgIconMessageVisible = true;
            this.IconName = "popup_remove_ribbon_attachment";
        }
    }

    private void InitializeChangeThread()
    {
        // Without a current block, the method returns with the dialog left reset.
        ColorBlock currentColorBlock = this._monitorPageViewModel?.CurrentColorBlock?.ColorBlock;
        if (currentColorBlock == null) return;
        ColorBlock previousColorBlock = this._monitorPageViewModel?.PreviousColorBlock?.ColorBlock;

        if (currentColorBlock.Type == ColorBlockType.thread)
        {
            Console.WriteLine("Dialog Open change thread");
            this.ChangeThreadVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.change_thread);
            // Joins only the non-empty thread fields, one per line. Example: manufacturer "X",
            // number "1001", no nickname gives "X\n1001".
            this.Message = string.Join("\n", new[] {
                currentColorBlock.ThreadManufacturer,
                currentColorBlock.ThreadNumber,
                currentColorBlock.ThreadNickname }.Where(s => !string.IsNullOrEmpty(s)));
            var stopCode = currentColorBlock.ThreadColors?.FirstOrDefault()?.threadColor;
            // Without a stop code, the brush set by ResetDialog stays in place.
            if (!string.IsNullOrEmpty(stopCode))
            {
                this.Color = new SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb(stopCode));
            }
        }
        else if (currentColorBlock.Type == ColorBlockType.cutting)
        {
            Console.WriteLine("Dialog Open cutting needle");
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.change_to_cutting_needle);

            var needleNumber = currentColorBlock.GetCuttingNeedleNumber();
            // check if specific icon exists
            if (needleNumber >= 1 && needleNumber <= 4)
            {
                this.IconName = $"popup_needle_{needleNumber}";
            }
            else
            {
                this.IconName = $"popup_needle_1";
            }
        }
        else if (currentColorBlock.Type == ColorBlockType.felting)
        {
            Console.WriteLine("Dialog Open felting");
            this.SvgIconMessageVisible = true;
            this.Title = this._i18n.GetString(LanguageKeys.change_to_felting_needle);
            this.IconName = "popup_needle_felting";
        }
        else if (currentColorBlock.Type == ColorBlockType.ribbon)
        {
            // The first ribbon in a run, or one after a non-ribbon block, asks for the attachment.
            // A ribbon directly following another ribbon asks the user to cut between them.
            if (previousColorBlock == null || previousColorBlock.Type != ColorBlockType.ribbon)
            {
                Console.WriteLine("Dialog Open first ribbon");
                this.SvgIconMessageVisible = true;
                this.Title = this._i18n.GetString(LanguageKeys.change_to_ribbon_title);
                this.Message = this._i18n.GetString(LanguageKeys.change_to_ribbon);
                this.IconName = "popup_ribbon_attachment";
            }
            else if (previousColorBlock != null && previousColorBlock.Type == ColorBlockType.ribbon)
            {
                Console.WriteLine("Dialog Open between ribbons");
                this.SvgIconMessageVisible = true;
                this.Title = this._i18n.GetString(LanguageKeys.change_ribbon);
                // Two localized strings are joined with a single space into one message.
                this.Message = this._i18n.GetString(LanguageKeys.cut_ribbon_description) + " " + this._i18n.GetString(LanguageKeys.cut_ribbon_description_addendum);
                this.IconName = "popup_ribbon_cut";
            }
        }
        else
        {
            // Any block type without a branch here, such as basting, leaves the dialog reset.
            Console.WriteLine("Not a valid color block type!");
        }
    }

    /// <summary>
    /// Returns every dialog field to its blank state. IconName therefore becomes "empty.png", and
    /// the brush is reset to a fixed colour.
    /// </summary>
    private void ResetDialog()
    {
        this.ChangeThreadVisible = false;
        this.SvgIconMessageVisible = false;
        this.MachineName = "";
        this.IconName = "";
        this.Title = "";
        this.Message = "";
        this.Color = new SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb("#888888"));
    }
}
