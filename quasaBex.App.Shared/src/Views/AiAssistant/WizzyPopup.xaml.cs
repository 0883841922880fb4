/*
 * A popup view that binds to its own properties, starts visible and forwards body taps to
 * PopupTapped subscribers. Its close tap toggles visibility, and hiding it on an Android or iOS
 * phone shrinks the border to 60 wide, aligned to the end.
 */
using System.ComponentModel;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Views.AiAssistant;

public partial class WizzyPopup : ContentView, INotifyPropertyChanged
{
    private bool showPopup;

    public event EventHandler? PopupTapped;

    public bool ShowPopup
    {
        get => showPopup;
        set
        {
            // Raising PropertyChanged only on a real change keeps bindings from refreshing for a
            // repeated value.
            if (showPopup != value)
            {
                showPopup = value;
                OnPropertyChanged(nameof(ShowPopup));
            }
        }
    }

    public WizzyPopup()
    {
        InitializeComponent();
        // XAML bindings such as ShowPopup resolve against this view itself.
        BindingContext = this;
        ShowPopup = true;
    }

    private void OnTapped(object sender, TappedEventArgs e)
    {
        PopupTapped?.Invoke(this, EventArgs.Empty);
    }
    
    private void CloseTapped(object sender, TappedEventArgs e)
    {
        ShowPopup = !ShowPopup;
        
        if (!ShowPopup && DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS)
            {
                RoundBorder.WidthRequest = 60;
                HorizontalOptions = LayoutOptions.End;
            }
        }
    }
}
