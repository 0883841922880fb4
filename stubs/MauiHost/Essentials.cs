// Stands in for the Essentials implementations a MAUI platform head provides (there is no MAUI platform
// for Linux; on plain net10.0 Essentials throw until given implementations).
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;

namespace MauiHost;

/// <summary>Gives MAUI Essentials their implementations, as a platform head does once at start.</summary>
public static partial class HeadlessPlatform
{
    /// <summary>Where Preferences, SecureStorage, AppData and Cache are kept (default ~/.quaviZo).</summary>
    public static string DataFolder { get; private set; }
    public static HostDisplay Display { get; } = new();
    public static HostDeviceInfo Device { get; } = new();
    public static HostAppInfo AppInfo { get; } = new();
    /// <summary>Launcher, Browser and Share: records and prints what it is asked to open.</summary>
    public static HostLauncher Launcher { get; } = new();

    public static void Init(string dataFolder = null)
    {
        DataFolder = Directory.CreateDirectory(dataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".quaviZo")).FullName;
        Set(typeof(Preferences), new FileStore(Path.Combine(DataFolder, "preferences.json")));
        Set(typeof(SecureStorage), new FileStore(Path.Combine(DataFolder, "securestorage.json")));
        Set(typeof(FileSystem), new HostFileSystem(DataFolder));
        Set(typeof(DeviceInfo), Device);
        Set(typeof(DeviceDisplay), Display);
        Set(typeof(Microsoft.Maui.ApplicationModel.AppInfo), AppInfo);
        Set(typeof(Connectivity), new HostConnectivity());
        Set(typeof(Microsoft.Maui.ApplicationModel.Launcher), Launcher);
        Set(typeof(Browser), Launcher);
        Set(typeof(Share), Launcher);
        Set(typeof(Clipboard), new HostClipboard());
        Set(typeof(FilePicker), new HostFilePicker());
        Set(typeof(Accelerometer), new HostAccelerometer());
        Set(typeof(VersionTracking), null); // MAUI's own, made again over these Preferences when next used
        DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, HostFontSizes>();
        UiThread.Install();
    }

    // The Essentials setters are internal (SetDefault or SetCurrent); platform heads call them the same way.
    static void Set(Type essential, object implementation) =>
        (essential.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static) ?? essential.GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static))
            .Invoke(null, [implementation]);
}

/// <summary>Preferences (sections by shared name) or SecureStorage, kept as JSON in one file.</summary>
sealed class FileStore(string path) : IPreferences, ISecureStorage
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly object gate = new();
    Dictionary<string, Dictionary<string, string>> data;

    T Use<T>(Func<Dictionary<string, Dictionary<string, string>>, T> use, bool save = false)
    {
        lock (gate)
        {
            data ??= File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) : new();
            var result = use(data);
            if (save)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            return result;
        }
    }

    string Read(string section, string key) => Use(d => d.TryGetValue(section ?? "", out var s) && s.TryGetValue(key, out var v) ? v : null);
    void Write(string section, string key, string value) => Use(d => { var s = d.TryGetValue(section ?? "", out var x) ? x : d[section ?? ""] = new(); s[key] = value; return 0; }, true);
    bool Delete(string section, string key) => Use(d => d.TryGetValue(section ?? "", out var s) && s.Remove(key), true);

    public bool ContainsKey(string key, string sharedName) => Read(sharedName, key) != null;
    public void Remove(string key, string sharedName) => Delete(sharedName, key);
    public void Clear(string sharedName) => Use(d => d.Remove(sharedName ?? ""), true);

    public void Set<T>(string key, T value, string sharedName)
    {
        if (value == null) Delete(sharedName, key);
        else Write(sharedName, key, value switch { DateTime t => t.ToBinary().ToString(Inv), DateTimeOffset o => o.ToString("O", Inv), IFormattable f => f.ToString(null, Inv), _ => value.ToString() });
    }

    public T Get<T>(string key, T defaultValue, string sharedName)
    {
        var s = Read(sharedName, key);
        if (s == null) return defaultValue;
        if (typeof(T) == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(s, Inv));
        if (typeof(T) == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(s, Inv);
        return (T)Convert.ChangeType(s, typeof(T), Inv);
    }

    public Task<string> GetAsync(string key) => Task.FromResult(Read("", key));
    public Task SetAsync(string key, string value)
    {
        Write("", key, value ?? throw new ArgumentNullException(nameof(value)));
        return Task.CompletedTask;
    }
    public bool Remove(string key) => Delete("", key);
    public void RemoveAll() => Clear("");
}

/// <summary>AppData and Cache under the data folder; package files are those copied to the app's output folder.</summary>
sealed class HostFileSystem(string dataFolder) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "AppData")).FullName;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "Cache")).FullName;

    static string Find(string name)
    {
        name = name.Replace('\\', '/');
        return new[] { name, "Resources/Raw/" + name }.Select(n => Path.Combine(AppContext.BaseDirectory, n)).FirstOrDefault(File.Exists);
    }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Find(filename) ?? throw new FileNotFoundException("No such app package file", filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(Find(filename) != null);
}

/// <summary>A desktop unless set (a test on a tablet sets Tablet).</summary>
public sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Headless";
    public string Manufacturer => "MauiHost";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    // The app's only head is Windows: the host reports what it reports, so the app takes its desktop paths.
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom { get; set; } = DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>One fixed screen (1920x1080 at density 1 unless set).</summary>
public sealed class HostDisplay : IDeviceDisplay
{
    DisplayInfo info = new(1920, 1080, 1, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60);
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo
    {
        get => info;
        set { info = value; MainDisplayInfoChanged?.Invoke(this, new(value)); }
    }
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
}

/// <summary>Name and version are read from the app's assembly when it starts; the theme is settable (Light).</summary>
public sealed class HostAppInfo : IAppInfo
{
    public string PackageName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name;
    public string Name { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name;
    public Version Version { get; set; } = new(1, 0);
    public string VersionString => Version.ToString();
    public string BuildString => Math.Max(Version.Build, 0).ToString(CultureInfo.InvariantCulture);
    public AppTheme RequestedTheme { get; set; } = AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    public void ShowSettingsUI() => Console.WriteLine("[host] settings UI requested");

    internal void ReadFrom(Assembly app) => (PackageName, Name, Version) = (app.GetName().Name, app.GetName().Name, app.GetName().Version);
}

/// <summary>Reports the machine's network interfaces that are up; a change is raised on the UI thread, as a platform raises it.</summary>
sealed class HostConnectivity : IConnectivity
{
    public HostConnectivity() => NetworkChange.NetworkAddressChanged += (s, e) => UiThread.Current.Dispatch(() => ConnectivityChanged?.Invoke(this, new(NetworkAccess, ConnectionProfiles)));

    static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

    public IEnumerable<ConnectionProfile> ConnectionProfiles => Up.Select(n => n.NetworkInterfaceType switch
    {
        NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
        NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT => ConnectionProfile.Ethernet,
        _ => ConnectionProfile.Unknown
    }).Distinct().ToList();

    public NetworkAccess NetworkAccess => Up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet
        : Up.Any() ? NetworkAccess.Local : NetworkAccess.None;

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

/// <summary>There is nothing to open addresses or share with here: each request is recorded and printed.</summary>
public sealed class HostLauncher : ILauncher, IBrowser, IShare
{
    readonly List<string> opened = new();
    public IReadOnlyList<string> Opened { get { lock (opened) return opened.ToArray(); } }

    Task<bool> Open(string what)
    {
        lock (opened) opened.Add(what);
        Console.WriteLine($"[host] open: {what}");
        return Task.FromResult(true);
    }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open(uri.ToString());
    public Task RequestAsync(ShareTextRequest request) => Open("share " + (request.Text ?? request.Uri));
    public Task RequestAsync(ShareFileRequest request) => Open("share " + request.File.FullPath);
    public Task RequestAsync(ShareMultipleFilesRequest request) => Open("share " + string.Join(", ", request.Files.Select(f => f.FullPath)));
}

/// <summary>The clipboard of this process.</summary>
sealed class HostClipboard : IClipboard
{
    string text;
    public bool HasText => !string.IsNullOrEmpty(text);
    public event EventHandler<EventArgs> ClipboardContentChanged;
    public Task<string> GetTextAsync() => Task.FromResult(text);
    public Task SetTextAsync(string value)
    {
        text = value;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
}

/// <summary>No user to pick a file: the picker is cancelled, as when the user closes it.</summary>
sealed class HostFilePicker : IFilePicker
{
    public Task<FileResult> PickAsync(PickOptions options) => Task.FromResult<FileResult>(null);
    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options) => Task.FromResult(Enumerable.Empty<FileResult>());
}

/// <summary>A device lying flat and still, screen up: once started, a reading of 1 g on Z at the asked speed.</summary>
sealed class HostAccelerometer : IAccelerometer
{
    Timer timer;
    public bool IsSupported => true;
    public bool IsMonitoring => timer != null;
    public event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;
    public event EventHandler ShakeDetected { add { } remove { } }

    public void Start(SensorSpeed sensorSpeed)
    {
        if (IsMonitoring) throw new InvalidOperationException("Accelerometer has already been started.");
        var period = TimeSpan.FromMilliseconds(sensorSpeed switch { SensorSpeed.Fastest => 5, SensorSpeed.Game => 20, SensorSpeed.UI => 60, _ => 200 });
        timer = new Timer(_ => ReadingChanged?.Invoke(this, new(new AccelerometerData(0, 0, 1))), null, TimeSpan.Zero, period);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }
}
