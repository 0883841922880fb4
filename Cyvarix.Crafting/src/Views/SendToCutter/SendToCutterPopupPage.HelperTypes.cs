/*
 * Declares a private width-height pair nested in the popup page, and an observable status-text
 * item for binding.
 */
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace Cyvarix.Crafting.Views.SendToCutter;

public partial class SendToCutterPopupPage : ContentPage
{
    private struct WidthHeight
    {
        public double W;
        public double H;
    }
}

public class CutterStatusItem : ObservableObject
{
    private string _statusText;
    public string StatusText
    {
        get { return _statusText; }
        // SetProperty stores the value and raises PropertyChanged only when it differs from the
        // current one.
        set { SetProperty(ref _statusText, value); }
    }
}
