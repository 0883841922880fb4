/*
 * Holds the project reader's fixed names, server addresses and cache limit, and computes app-data
 * paths each time they are read. WarningFirstTime passes a value through unchanged while queuing
 * at most one alert per distinct warning text on the UI dispatcher. TargetCacheDir creates its
 * folder on first access, and on later reads if the folder has been removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using MvvmHelpers;
using quasaBex.App.Shared;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Services;

namespace quasaBex.ProjectReader;

internal static class Constants
{
    internal const string IconFileTar = "icon_file-machines-4p3-0005.tar";
    internal const string IconFileExtractFolder = "project-reader-icon-file-0005";
    internal const string JOSCacheFolder = "project-reader-jos-cache";
    private const string SewingAssistantImageFolderName = "CacheImage";
    public const string S3Url = "https://sewing-assistant-staging.example/";
    public const int MaxCachedFiles = 10;
    /// <summary>
    /// Keys are warning texts already handled, and the dictionary also acts as the lock, so
    /// concurrent callers claim each text only once. The values are placeholders.
    /// </summary>
    private static Dictionary<string, object> _lock_map = new();
    /// <summary>
    /// Returns t unchanged so it can wrap an expression. The warning is marked as handled before
    /// the dispatcher is checked, so a missing dispatcher drops that alert for good, and later
    /// calls with the same text return at once.
    /// </summary>
    internal static T WarningFirstTime<T>(T t, string warning)
    {
        lock (_lock_map)
        {
            if (_lock_map.ContainsKey(warning)) return t;
            _lock_map.Add(warning, new object());
        }

        var disp = Application.Current!.Dispatcher;
        if (disp == null) return t;

        // Not awaited: waits 2000 ms, then shows the alert. Any exception is swallowed, including
        // the null dereference when no IPageDialogService is registered.
        disp.DispatchAsync(async () =>
        {
            try
            {
                await Task.Delay(2000);
                await Application.Current!.Handler.MauiContext!.Services.GetService<IPageDialogService>().DisplayAlertAsync("Warning", warning, "OK");
            }
            catch (Exception) { }
        }).SafeFireAndForget();

        return t;
    }
    private static string Cloudfront_Dev
    {
        get { return "https://cdn-dev.example/"; }
    }

    private static string Cloudfront_QA
    {
        get { return "https://projectreader-cdn.qa.example/"; }
    }

    private static string Cloudfront_Prod
    {
        get { return "https://projectreader-cdn.example/v4.3/"; }
    }

    internal static string CloudfrontURL
    {
        // The production address is passed through ServerAddress.Apply before use.
        get { return quasaBex.App.Shared.Utility.ServerAddress.Apply(Cloudfront_Prod); }
    }
    public static string SewingAssistantImageFolderPath
    {
        get
        {
            return System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, SewingAssistantImageFolderName);
        }
    }
    /// <summary>
    /// Returns null instead of throwing when the folder cannot be created, so callers must check
    /// for null.
    /// </summary>
    public static string TargetCacheDir
    {
        get
        {
            var TargetCacheDir = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, JOSCacheFolder);
            if (!System.IO.Directory.Exists(TargetCacheDir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(TargetCacheDir);
                }
                catch
                {
                    return null;
                }
            }
            return TargetCacheDir;
        }
    }
}
