/*
 * Hosts a chat page that shows the assistant view model's messages as sent or incoming bubbles,
 * adding them as the view model raises property changes. The page listens to those changes only
 * while it is visible. When hidden, it records the message count; when shown again, it adds every
 * message that arrived in between. A waiting flag shows the typing indicator and disables sending,
 * and incoming bubbles pass feedback to the view model with their message identifier. Widths adapt
 * to phone, tablet and desktop idioms.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Views.Toast;
using quasaBex.App.Shared.Views.AiAssistant;
using quasaBex.App.Shared.Views.Controls;

namespace quasaBex.App.Shared.Views.AiAssistant;

public partial class AiAssistantDialog : ContentPage
{
    readonly INavigationService _navigation;
    readonly IKeyboardHelper _keyboardHelper;
    /// <summary>
    /// Message count recorded when the page was hidden, or null while it is showing; it is the
    /// first index to add when the page comes back.
    /// </summary>
    int? _missedMessagesFrom;
    AiAssistantViewModel? ViewModel => BindingContext as AiAssistantViewModel;
    
    public AiAssistantDialog(INavigationService navigation, AiAssistantViewModel viewModel, IKeyboardHelper keyboardHelper)
    {
        _navigation = navigation;
        _keyboardHelper = keyboardHelper;
        InitializeComponent();
        BindingContext = viewModel;
        // The greeting goes straight into the layout rather than through Messages.
        AddFirstMessage();
    }
    
    void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Each "AiMessage" change adds one view for the newest entry in Messages, so the page
        // relies on exactly one new message per notification while it is shown.
        if(e.PropertyName == "AiMessage"){
            // Normally only the last entry is added; after the page was hidden, every entry that
            // arrived meanwhile is added.
            var firstIndex = _missedMessagesFrom ?? ViewModel.Messages.Count() - 1;
            _missedMessagesFrom = null;
            // The entries are copied to a list before the loop. With an empty Messages the index
            // is -1, which Skip treats as 0, so nothing is added.
            foreach (var message in ViewModel.Messages.Skip(firstIndex).ToList())
            {
                if (message.IsUser)
                {
                    ChatMessagesLayout.Children.Add(new SentMessageView() { Message = message.Text });
                }
                else
                {
                    var incomingMessage = new IncomingMessageView() { Message = message.Text, Identifier = message.Identifier, IsText = true, IsHtml = false, Date = message.Date};
                    ChatMessagesLayout.Children.Add(incomingMessage);
                    // The handler captures this bubble, so the feedback is sent with the
                    // identifier of the message it belongs to.
                    incomingMessage.FeedbackSubmitted += async (s, feedbackType) =>
                    {
                        Console.WriteLine();
                        await ViewModel.SendFeedbackAsync(feedbackType, incomingMessage.Identifier);
                    };
                }
            }

            ScrollToLatestMessage();
        }
        
        else if (e.PropertyName == nameof(ViewModel.IsWaitingForResponse))
        {
            // The flag was raised under this property name, so both controls follow the view
            // model's current state.
            TypingIndicator.IsVisible = ViewModel.IsWaitingForResponse;
            SendButton.IsEnabled = !ViewModel.IsWaitingForResponse;
        }
    }

    async void ScrollToLatestMessage()
    {
        try
        {
            if (ChatMessagesLayout.Children.Count > 0)
            {
                // The short delay gives the layout time to measure the new view, so Height
                // includes it. Scrolling past Height by 100 brings the newest message to the
                // bottom.
                await Task.Delay(50);
                var lastMessage = ChatMessagesLayout.Children.LastOrDefault();
                await ChatScrollView.ScrollToAsync(0, ChatMessagesLayout.Height + 100, true);
            }
        }
        catch
        {
        }
    }
    
    void AddFirstMessage()
    {
        ChatMessagesLayout.Children.Add(new IncomingMessageView() { 
            Message = "Hello! I'm your assistant. What can I help you with today? \ud83d\ude0a", 
            IsText = true, 
            IsHtml = false, 
            Date = DateTime.Now.ToShortTimeString()
        });
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        var deviceIdiom = DeviceInfo.Current.Idiom;
        if (deviceIdiom == DeviceIdiom.Tablet || deviceIdiom == DeviceIdiom.Desktop)
        {
            // The container is two units wider than the page and pulled out by -1 on each side, so
            // its edges sit just beyond the page.
            ChatContainer.WidthRequest = width + 2;
        
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait &&
                deviceIdiom == DeviceIdiom.Tablet)
            {
                // For example, a 900-wide portrait tablet gets an 800-wide chat. Landscape tablets
                // and desktops always use a fixed 768.
                ChatGrid.WidthRequest = width - 100;
            }
            else
            {
                ChatGrid.WidthRequest = 768;
            }
            // Remove padding by adjusting widths
            ChatContainer.Margin = new Thickness(-1, 10, -1, 0);
        }
        else
        {
            // Handle phone layout
            ChatContainer.WidthRequest = width + 2;
            ChatContainer.Margin = new Thickness(-1);
            MyToast.MinimumWidthRequest = width;
        }
    }
    async void Home_Button_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("//DummyRootPage/SewnetHomePage");
    }
    void IconButton_Clicked(object sender, TappedEventArgs e)
    {
        BackPressedAsync();
    }
    async Task BackPressedAsync()
    {
        await _navigation.NavigateAsync("..");
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // A null field compares false, so the first appearance adds nothing. If the page was
        // hidden at 4 messages and 6 exist now, entries at indexes 4 and 5 are added.
        if (_missedMessagesFrom < ViewModel.Messages.Count())
        {
            OnViewModelPropertyChanged(ViewModel, new PropertyChangedEventArgs("AiMessage"));
        }
        // Cleared here too, so a return with no new messages does not leave an old index for the
        // next notification.
        _missedMessagesFrom = null;
        // Reapplies the waiting state, because changes to it went unseen while the page was
        // hidden.
        OnViewModelPropertyChanged(ViewModel, new PropertyChangedEventArgs(nameof(ViewModel.IsWaitingForResponse)));
        
        ViewModel.RegisterAppForOnResumeOnpauseEvents();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (ViewModel != null)
        {
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            // Unsubscribing first means no message can slip in between the count and the next
            // appearance unnoticed.
            _missedMessagesFrom = ViewModel.Messages.Count();
        }

        WeakReferenceMessenger.Default.Unregister<string>(this);
        ToastService.UnregisterToast(MyToast);
    }
    void Entry_Focused(object sender, FocusEventArgs e)
    {
        var focusedBackground = (Color)Application.Current.Resources["LightWizzyButtonHover"];
        // Change stroke of the Border instead of Entry
        if (EntryBorder != null)
        {
            EntryBorder.Stroke = new SolidColorBrush(focusedBackground);
        }
    }

    void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        // Reset the stroke of the Border to transparent
        if (EntryBorder != null)
        {
            EntryBorder.Stroke = new SolidColorBrush(Colors.Transparent);
        }
    }
    
    void OnMessageEntryCompleted(object sender, EventArgs e)
    {
        // Pressing enter while a reply is pending is ignored, matching the disabled send button.
        if (ViewModel.IsWaitingForResponse)
        {
            return;
        }
        ViewModel.SendMessageAsync();
    }
    
    void CloseKeyboard(object sender, TappedEventArgs e)
    {
        _keyboardHelper.DismissKeyboard();
    }
}
