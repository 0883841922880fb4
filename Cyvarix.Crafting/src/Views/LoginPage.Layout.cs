/*
 * Builds the login page's visual tree in code: a root grid with a header background, a rounded
 * panel holding an image and the sign-in form, and a busy overlay shown while IsBusy is true.
 * Per-orientation layout values come from SetOrientationBinding, which runs
 * OnViewportOrientationExtension against the small ValueTargetProvider. Localized texts go through
 * SetLocalizedValue in the same way. Both entries' focus events toggle the landscape image.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Views.Controls;

namespace Cyvarix.Crafting.Views;

public partial class LoginPage : ContentPage
{
    private Image compactImage;
    private CustomButton SignInButton;
    private Border signInImageBorder;

	public LoginPage()
	{
        InitializeComponent();

        // Runs after InitializeComponent, so this resource colour replaces the hard-coded one set
        // there.
        this.BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
        Shell.SetNavBarIsVisible(this, false);

        HideSoftInputOnTapped = true;

        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            IsVisible = (false),
            IsEnabled = (false),
        });
    }

    /// <summary>
    /// Lets nullable analysis treat the three fields as assigned once this returns.
    /// </summary>
    [MemberNotNull(nameof(compactImage), nameof(SignInButton), nameof(signInImageBorder))]
    private void InitializeComponent()
    {
        BackgroundColor = Color.FromArgb("#1C1C1E");
        Shell.SetNavBarIsVisible(this, false);
        HideSoftInputOnTapped = true;
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });

        var isNotConverter = (IValueConverter)Application.Current.Resources["IsNot"];

        var rootGrid = new Grid { RowSpacing = 0 };
        rootGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        var titleLayout = new ContentView
        {
            AutomationId = "titleLayout",
            Margin = new Thickness(-100, -100, -100, 0),
        };
        Grid.SetColumnSpan(titleLayout, 3);
        Grid.SetRowSpan(titleLayout, 2);
        SetOrientationBinding(titleLayout, VisualElement.BackgroundProperty, new OnViewportOrientationExtension
        {
            Landscape = "#1c1c1e",
            Default = new Microsoft.Maui.Controls.Internals.DynamicResource("Gradient1"),
        });
        rootGrid.Children.Add(titleLayout);

        var headerSpacer = new ContentView();
        SetOrientationBinding(headerSpacer, VisualElement.HeightRequestProperty, new OnViewportOrientationExtension
        {
            Compact = "38",
            Default = "48",
            Landscape = "32",
        });
        rootGrid.Children.Add(headerSpacer);

        var contentBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) },
            StrokeThickness = 0,
            BackgroundColor = Color.FromArgb("#1C1C1E"),
        };
        Grid.SetRow(contentBorder, 1);
        Grid.SetColumnSpan(contentBorder, 3);
        SetOrientationBinding(contentBorder, Border.PaddingProperty, new OnViewportOrientationExtension
        {
            Default = "0",
            Landscape = "48,0,48,32",
        });

        var contentGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
        };

        compactImage = new Image { Aspect = Aspect.AspectFill };
        SetOrientationBinding(compactImage, Image.SourceProperty, new OnViewportOrientationExtension
        {
            Compact = "signup_landscape_image",
            Portrait = "signup_landscape_image",
            Default = "signup_landscape_image.png",
        });
        SetOrientationBinding(compactImage, Grid.ColumnSpanProperty, new OnViewportOrientationExtension
        {
            Compact = "4",
            Portrait = "4",
            Default = "4",
        });
        SetOrientationBinding(compactImage, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension
        {
            Landscape = "False",
        });
        contentGrid.Children.Add(compactImage);

        var formBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) },
            StrokeThickness = 0,
            Background = new SolidColorBrush(Color.FromArgb("#F21C1C1E")),
        };
        Grid.SetRow(formBorder, 1);
        SetOrientationBinding(formBorder, View.VerticalOptionsProperty, new OnViewportOrientationExtension
        {
            Compact = "FillAndExpand",
            Portrait = "End",
            Default = "FillAndExpand",
        });
        SetOrientationBinding(formBorder, Grid.ColumnProperty, new OnViewportOrientationExtension
        {
            Compact = "0",
            Default = "2",
            Portrait = "0",
            Landscape = "0",
        });
        SetOrientationBinding(formBorder, Grid.ColumnSpanProperty, new OnViewportOrientationExtension
        {
            Compact = "4",
            Default = "2",
            Portrait = "4",
        });
        SetOrientationBinding(formBorder, Border.PaddingProperty, new OnViewportOrientationExtension
        {
            Default = "0",
            Landscape = "16,0",
        });
        SetOrientationBinding(formBorder, View.MarginProperty, new OnViewportOrientationExtension
        {
            Default = "0",
            Landscape = "0,0,48,0",
        });

        var formGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            RowSpacing = 8,
        };
        Grid.SetColumn(formGrid, 1);
        SetOrientationBinding(formGrid, View.MarginProperty, new OnViewportOrientationExtension
        {
            Default = "32",
            Compact = "32,48",
            Portrait = "0,56,0,56",
        });
        SetOrientationBinding(formGrid, VisualElement.MaximumHeightRequestProperty, new OnViewportOrientationExtension
        {
            Portrait = "750",
        });

        var brandIcon = new FontIcon
        {
            Text = FontIcons.Cyvarix_brand_logo,
            FontSize = 52,
            HorizontalOptions = LayoutOptions.Center,
            TextColor = Colors.White,
            Margin = DeviceInfo.Platform == DevicePlatform.iOS
                ? new Thickness(12, 12, 12, 0)
                : new Thickness(12, 0, 12, 0),
        };
        formGrid.Children.Add(brandIcon);

        var introLabel = new Label
        {
            AutomationId = "automation_Intro_lbl_loginpage",
            Margin = new Thickness(0, -4, 0, 32),
            StyleClass = new List<string> { "SettingItemLabel" },
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center,
        };
        Grid.SetRow(introLabel, 1);
        SetLocalizedValue(introLabel, Label.TextProperty, new I18n { Name = LanguageKeys.login_intro_v2 });
        formGrid.Children.Add(introLabel);

        var emailEntry = new CustomEntry();
        SetLocalizedValue(emailEntry, CustomEntry.PlaceholderProperty, new I18n { Name = LanguageKeys.qr_page_email_address });
        Grid.SetRow(emailEntry, 2);
        emailEntry.SetValue(CustomEntry.ReturnTypeProperty, ReturnType.Next);
        emailEntry.SetValue(CustomEntry.KeyboardTypeProperty, Keyboard.Email);
        emailEntry.SetBinding(CustomEntry.TextBindingProperty, new Binding("Email"));
        emailEntry.EntryFocued += Signin_Entry_EntryFocused;
        emailEntry.EntryUnFocued += Signin_Entry_EntryUnFocused;
        SetOrientationBinding(emailEntry, VisualElement.MaximumWidthRequestProperty, new OnViewportOrientationExtension
        {
            Default = "480",
            Landscape = "600",
        });
        SetOrientationBinding(emailEntry, View.HorizontalOptionsProperty, new OnViewportOrientationExtension
        {
            Landscape = "Fill",
        });
        emailEntry.SetBinding(CustomEntry.ReturnCommandProperty, new Binding("EmailCompleted"));
        emailEntry.SetBinding(CustomEntry.ErrorProperty, new Binding("ErrorEmail"));
        emailEntry.SetBinding(CustomEntry.TextChangedCommandProperty, new Binding("TextChangedCommand"));
        formGrid.Children.Add(emailEntry);

        var passwordEntry = new CustomEntry();
        SetLocalizedValue(passwordEntry, CustomEntry.PlaceholderProperty, new I18n { Name = LanguageKeys.register_account_password });
        Grid.SetRow(passwordEntry, 3);
        passwordEntry.SetBinding(CustomEntry.TextBindingProperty, new Binding("Password"));
        passwordEntry.IsPassword = true;
        passwordEntry.SetValue(CustomEntry.ReturnTypeProperty, ReturnType.Done);
        passwordEntry.SetValue(CustomEntry.IsPasswordViewPresentProperty, true);
        passwordEntry.EntryFocued += Signin_Entry_EntryFocused;
        passwordEntry.EntryUnFocued += Signin_Entry_EntryUnFocused;
        SetOrientationBinding(passwordEntry, VisualElement.MaximumWidthRequestProperty, new OnViewportOrientationExtension
        {
            Default = "480",
            Landscape = "600",
        });
        SetOrientationBinding(passwordEntry, View.HorizontalOptionsProperty, new OnViewportOrientationExtension
        {
            Landscape = "Fill",
        });
        passwordEntry.SetBinding(CustomEntry.ErrorProperty, new Binding("ErrorPassword"));
        passwordEntry.SetBinding(CustomEntry.TextChangedCommandProperty, new Binding("TextChangedCommand"));
        formGrid.Children.Add(passwordEntry);

        var forgotPasswordLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 14,
            StyleClass = new List<string> { "ButtonLabel" },
            TextColor = Color.FromArgb("#C9C9C9"),
        };
        SetLocalizedValue(forgotPasswordLabel, Label.TextProperty, new I18n { Name = LanguageKeys.login_forgot_password });
        Grid.SetRow(forgotPasswordLabel, 4);
        SetOrientationBinding(forgotPasswordLabel, View.MarginProperty, new OnViewportOrientationExtension
        {
            Default = "0,16",
            Portrait = "16,0",
        });
        forgotPasswordLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: isNotConverter));
        var forgotPasswordTap = new TapGestureRecognizer();
        forgotPasswordTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ForgetPasswordCommand"));
        forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);
        formGrid.Children.Add(forgotPasswordLabel);

        var buttonStack = new VerticalStackLayout
        {
            Spacing = 16,
            VerticalOptions = LayoutOptions.End,
        };
        Grid.SetRow(buttonStack, 5);

        SignInButton = new CustomButton
        {
            Background = new SolidColorBrush(Color.FromArgb("#A15F9D")),
        };
        SetLocalizedValue(SignInButton, CustomButton.TextProperty, new I18n { Name = LanguageKeys.login_title });
        SignInButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSigninDisabled", converter: isNotConverter));
        SetOrientationBinding(SignInButton, VisualElement.MaximumWidthRequestProperty, new OnViewportOrientationExtension
        {
            Default = "480",
            Landscape = "600",
        });
        SetOrientationBinding(SignInButton, View.HorizontalOptionsProperty, new OnViewportOrientationExtension
        {
            Landscape = "Fill",
        });
        SignInButton.SetBinding(CustomButton.ButtonClickedCommandProperty, new Binding("Login"));
        buttonStack.Children.Add(SignInButton);

        var createAccountButton = new CustomOutlineButton();
        SetLocalizedValue(createAccountButton, CustomOutlineButton.TextProperty, new I18n { Name = LanguageKeys.create_account });
        createAccountButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: isNotConverter));
        createAccountButton.SetValue(CustomOutlineButton.OutlineColourProperty, Color.FromArgb("#FFFFE5"));
        SetOrientationBinding(createAccountButton, VisualElement.MaximumWidthRequestProperty, new OnViewportOrientationExtension
        {
            Default = "480",
            Landscape = "600",
        });
        SetOrientationBinding(createAccountButton, View.HorizontalOptionsProperty, new OnViewportOrientationExtension
        {
            Landscape = "Fill",
        });
        createAccountButton.SetBinding(CustomOutlineButton.ButtonClickedCommandProperty, new Binding("RegisterAccount"));
        buttonStack.Children.Add(createAccountButton);

        formGrid.Children.Add(buttonStack);
        formBorder.Content = formGrid;
        contentGrid.Children.Add(formBorder);

        signInImageBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20, 20, 20, 20) },
            StrokeThickness = 0,
            Background = Brush.Transparent,
        };
        SetOrientationBinding(signInImageBorder, View.VerticalOptionsProperty, new OnViewportOrientationExtension
        {
            Compact = "End",
            Portrait = "End",
            Default = "FillAndExpand",
        });
        SetOrientationBinding(signInImageBorder, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension
        {
            Default = "False",
            Landscape = "True",
        });
        SetOrientationBinding(signInImageBorder, Grid.ColumnProperty, new OnViewportOrientationExtension
        {
            Landscape = "2",
        });
        SetOrientationBinding(signInImageBorder, Grid.ColumnSpanProperty, new OnViewportOrientationExtension
        {
            Compact = "4",
            Default = "2",
            Portrait = "4",
        });

        var signInImage = new Image { Aspect = Aspect.AspectFill };
        SetOrientationBinding(signInImage, Image.SourceProperty, new OnViewportOrientationExtension
        {
            Landscape = "signup_landscape_image.png",
        });
        signInImageBorder.Content = signInImage;
        contentGrid.Children.Add(signInImageBorder);

        contentBorder.Content = contentGrid;
        rootGrid.Children.Add(contentBorder);

        var busyGrid = new Grid();
        Grid.SetRow(busyGrid, 0);
        Grid.SetRowSpan(busyGrid, 2);
        busyGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));

        var busyFrame = new Frame
        {
            Opacity = 0.75,
            IsClippedToBounds = true,
        };
        busyFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");
        busyGrid.Children.Add(busyFrame);

        var busyIndicator = new ActivityIndicator
        {
            AutomationId = "automation_indicator_ActivityIndicator_loginpage",
            WidthRequest = 40,
            HeightRequest = 40,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
        busyGrid.Children.Add(busyIndicator);

        rootGrid.Children.Add(busyGrid);

        Content = rootGrid;
    }

    private static void SetOrientationBinding(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
    {
        // The extension receives the target object and property through the provider and returns
        // the binding to attach.
        var binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
        target.SetBinding(property, binding);
    }

    private static void SetLocalizedValue(BindableObject target, BindableProperty property, I18n localized)
    {
        // Resolves the I18n key once and stores the result with SetValue, not a binding.
        var value = ((IMarkupExtension)localized).ProvideValue(new ValueTargetProvider(target, property));
        target.SetValue(property, value);
    }

    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object? GetService(Type serviceType)
        {
            // Any service other than IProvideValueTarget gets null.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }

    private void Signin_Entry_EntryFocused(object? sender, EventArgs e)
    {
        // Hides the image border while an entry has focus. The unfocus handler below shows it
        // again.
        if(signInImageBorder != null)
            signInImageBorder.IsVisible = false;
    }
    private void Signin_Entry_EntryUnFocused(object? sender, EventArgs e)
    {
        if (signInImageBorder != null)
            signInImageBorder.IsVisible = true;
    }
}
