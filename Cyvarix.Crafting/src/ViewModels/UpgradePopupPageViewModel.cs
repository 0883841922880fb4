/*
 * Backs an upgrade prompt with a title, description, button text, link and Lottie animation.
 * InitializeAsync reads navigation parameters that name lookup keys, not text. It falls back to
 * default keys, resolves the text through i18n and the link through remote config, then raises
 * change notification for each property. OpenUrl opens the link in the browser. GoBackCommand
 * navigates back and only logs any failure.
 */
using quasaBex.SewingAssistant.Services;
using System.Reflection;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp.Extended.UI.Controls;


namespace Cyvarix.Crafting.ViewModels;

public partial class UpgradePopupPageViewModel : ViewModelBase
{
    private readonly II18n _i18n;
    private readonly IRemoteConfig _remoteConfig;
    INavigationService _navigation;

    /// <summary>
    /// Only the analytics base constructor is used, so the base Navigation and NavigateTo stay null
    /// and every navigation goes through _navigation.
    /// </summary>
    public UpgradePopupPageViewModel(IAnalytics analytics, II18n i18n, IRemoteConfig remoteConfig, NavigationService navigationService)
        : base(analytics)
    {
        _i18n = i18n;
        _remoteConfig = remoteConfig;
        _navigation = navigationService;
    }

    /// <summary>
    /// These are plain auto-properties with no change notification of their own. Bindings only see
    /// new values through the RaisePropertyChanged calls in InitializeAsync.
    /// </summary>
    public string Title { get; set; }

    public string Description { get; set; }

    public string ButtonText { get; set; }

    public string Url { get; set; }

    public SKLottieImageSource Animation { get; set; }

    public IAsyncRelayCommand OpenUrl => new AsyncRelayCommand(OnOpenUrlAsync);


    private Task OnOpenUrlAsync()
    {
        return Browser.OpenAsync(Url);
    }

    public async Task InitializeAsync()
    {
        var parameters = _navigation.GetParameters();
        // For example, with no "DialogTitleKey" parameter the title comes from the "upgrade_title"
        // resource key.
        Title = _i18n.GetString(parameters.GetValue<string>("DialogTitleKey") ?? "upgrade_title");
        Description = _i18n.GetString(parameters.GetValue<string>("DialogDescriptionKey") ?? "upgrade_description");
        ButtonText = _i18n.GetString(parameters.GetValue<string>("DialogButtonTextKey") ?? "upgrade_button_text");
        // The link key is resolved through remote config, not i18n, so the address can change
        // without a new build.
        Url = _remoteConfig.GetString(parameters.GetValue<string>("DialogUrlKey") ?? "upgrade_url");
        // This is null when the embedded resource is missing.
        Animation = MakeSKLottieImageSourceInThisAssembly("upgrade");
        
        RaisePropertyChanged(nameof(Title));
        RaisePropertyChanged(nameof(Description));
        RaisePropertyChanged(nameof(ButtonText));
        RaisePropertyChanged(nameof(Url));
        RaisePropertyChanged(nameof(Animation));
    }

    private SKLottieImageSource? MakeSKLottieImageSourceInThisAssembly(string name)
    {
        var assembly = GetType().Assembly;
        // For "upgrade" this builds "Cyvarix.Crafting.Resources.Animations.upgrade.json", and it
        // must match the manifest resource name exactly.
        var resourcePath = $"Cyvarix.Crafting.Resources.Animations.{name}.json";
        var stream = assembly.GetManifestResourceStream(resourcePath);
        if (stream == null)
        {
            return null;
        }
        // The JSON is copied once into a byte array so the stream factory can hand out a fresh
        // MemoryStream on every call. A single shared stream would already sit at its end after
        // the first read.
        var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        byte[] json = buffer.ToArray();
        return new SKStreamLottieImageSource() { Stream = (cancellationToken) => { return Task.FromResult((Stream)new MemoryStream(json)); } };
    }

    public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

    private async Task OnGoBackCommand()
    {
        try
        {
            await _navigation.NavigateAsync("..");
        }
        catch (Exception ex)
        {
            // The exception is written to the console and not rethrown, so the command still
            // completes normally.
            System.Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }
    
}
