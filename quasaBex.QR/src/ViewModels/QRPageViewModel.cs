using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.QR.Models;

namespace quasaBex.QR.ViewModels;

/// <summary>
/// Picks what the QR code holds (a website, an e-mail address, an Instagram name, a vCard or plain
/// text), shows the code and hands its text on to the embroidery page under "QRCode".
/// </summary>
public class QRPageViewModel : ObservableObject
{
    /// <summary>
    /// These strings are both the options shown and the labels QRText switches on. VCard's text is
    /// "vCard".
    /// </summary>
    public const string Website = "Website", Email = "Email", Instagram = "Instagram", VCard = "vCard", Text = "Text";
    private readonly INavigationService _navigation;
    /// <summary>
    /// Starts on Website. QRText also treats any value that is not one of these strings as Website.
    /// </summary>
    private object _selectedItem = Website;
    private string _websiteAddress, _emailAddress, _instagramUsername, _firstName, _secondName, _phoneNumber,
        _company, _emailVCard, _websiteVCard, _textString;
    private ImageSource _qrBitmapAsImageSource;

    public QRPageViewModel(INavigationService navigation)
    {
        _navigation = navigation;
        ForwardToEmbroideryButton = new AsyncRelayCommand(OnForwardAsync);
        GoBackCommand = new AsyncRelayCommand(() => _navigation.GoBackAsync());
    }

    public IList<string> Options { get; } = new[] { Website, Email, Instagram, VCard, Text };
    public object SelectedItem { get => _selectedItem; set => SetProperty(ref _selectedItem, value); }
    public string WebsiteAddress { get => _websiteAddress; set => SetProperty(ref _websiteAddress, value); }
    public string EmailAddress { get => _emailAddress; set => SetProperty(ref _emailAddress, value); }
    public string InstagramUsername { get => _instagramUsername; set => SetProperty(ref _instagramUsername, value); }
    public string FirstName { get => _firstName; set => SetProperty(ref _firstName, value); }
    public string SecondName { get => _secondName; set => SetProperty(ref _secondName, value); }
    public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }
    public string Company { get => _company; set => SetProperty(ref _company, value); }
    public string EmailVCard { get => _emailVCard; set => SetProperty(ref _emailVCard, value); }
    public string WebsiteVCard { get => _websiteVCard; set => SetProperty(ref _websiteVCard, value); }
    public string TextString { get => _textString; set => SetProperty(ref _textString, value); }
    public ImageSource QRBitmapAsImageSource { get => _qrBitmapAsImageSource; private set => SetProperty(ref _qrBitmapAsImageSource, value); }

    public ICommand ForwardToEmbroideryButton { get; }
    public ICommand GoBackCommand { get; }

    /// <summary>The text the code holds for the selected option; null when its fields are empty.</summary>
    public string QRText => (SelectedItem as string) switch
    {
        Email => string.IsNullOrWhiteSpace(EmailAddress) ? null : "mailto:" + EmailAddress.Trim(),
        Instagram => string.IsNullOrWhiteSpace(InstagramUsername) ? null : "https://instagram.com/" + InstagramUsername.Trim().TrimStart('@'),
        VCard => VCardGenerator.GenerateVCard(FirstName, SecondName, PhoneNumber, Company, EmailVCard, WebsiteVCard),
        Text => string.IsNullOrEmpty(TextString) ? null : TextString,
        _ => string.IsNullOrWhiteSpace(WebsiteAddress) ? null : WebsiteAddress.Trim(),
    };

    /// <summary>
    /// Every property change rebuilds the code image, even one that leaves the text unchanged.
    /// Changes to QRBitmapAsImageSource itself are skipped, so setting it does not recurse.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName is nameof(QRBitmapAsImageSource)) return;
        // Plain text is kept as typed, so text made only of spaces still yields a code. The other
        // options are trimmed, and blank ones yield none.
        var text = QRText;
        // No text means no image at all, rather than a code of an empty string.
        QRBitmapAsImageSource = text == null ? null : QRImageSource.FromBitMatrix(QRBitmapGenerator.GenerateFromString(text));
    }

    private Task OnForwardAsync()
    {
        // An Instagram name typed as " @rose " is trimmed and loses its leading @, giving rose
        // after the fixed profile prefix.
        var text = QRText;
        // Forwarding does nothing until the selected option has text.
        if (text == null) return Task.CompletedTask;
        return _navigation.NavigateAsync("QRGenerateEmbroideryPage", new Dictionary<string, object> { { "QRCode", text } });
    }
}
