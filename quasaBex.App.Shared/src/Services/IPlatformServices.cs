namespace quasaBex.App.Shared.Services;

public interface IKeyboardHelper
{
    void DismissKeyboard();
}

public interface IClipboardDataService
{
    /// <summary>
    /// The clipboard image as PNG, or null when the clipboard holds no image.
    /// </summary>
    Task<Stream> GetImageStreamFromClipboardAsync();
}

public interface IMainThreadInvoker
{
    void BeginInvokeOnMainThread(Action action);
}

public interface IPlatformService
{
    DevicePlatform Platform { get; }
    DeviceIdiom IdiomPlatform { get; }
    float GetDeviceDensity();
    void BeginInvokeOnMainThread(Action action);
    Task<FileResult> PickPhotoAsync();
}
