/*
 * Raises PropertyChanged for the device selection popup, moving each notification onto the main
 * thread so bindings can update even when a property changes on another thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Views.CaptureMat;

/// <summary>
/// Popup-Element zur Geräteauswahl.
/// </summary>
public partial class CaptureMatDeviceSelectionPopup : ContentPage, INotifyPropertyChanged
{
    #region NotifyPropertyChanged-Implementierung

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Being async void, it returns to the caller without waiting for the handlers; the name
    /// defaults to the calling member.
    /// </summary>
    private async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        await MainThread.InvokeOnMainThreadAsync(() => { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); });
    }

    #endregion NotifyPropertyChanged-Implementierung
}
