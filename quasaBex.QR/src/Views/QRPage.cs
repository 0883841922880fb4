using Cyvarix.Crafting.CustomControls;
using quasaBex.QR.ViewModels;

namespace quasaBex.QR.Views;

/// <summary>
/// Code-only page: its InitializeComponent is in XamlCompilation.XamlTypeInfo.g.cs and keeps the
/// vCard entries in these fields.
/// </summary>
public partial class QRPage : ContentPage
{
    private BorderlessEntry FirstName, SecondName, PhoneNumber, Company, EmailVCard, WebsiteVCard;

    public QRPage(QRPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
