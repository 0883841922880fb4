/*
 * Shows toasts in two ways: by pushing a ToastMessage page modally on the main thread, or by
 * broadcasting a ToastMessageRequest through WeakReferenceMessenger to registered recipients.
 * UnregisterToast removes a recipient.
 */
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Views.Toast;

namespace quasaBex.App.Shared.Services;
public static class ToastService
{
    public static async Task ShowToast(string message, ToastType type = ToastType.Info)
    {
        var toastPage = new Views.Toast.ToastMessage(message, type);

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(toastPage, false);
        });
    }

    public static void ShowToastMessage(string message, ToastType type = ToastType.Info)
    {
        // If no recipient is registered for ToastMessageRequest, the send does nothing.
        WeakReferenceMessenger.Default.Send(new ToastMessageRequest(message, type));
    }

    public static void UnregisterToast(ToastmessageContentView recipient)
    {
        WeakReferenceMessenger.Default.Unregister<ToastMessageRequest>(recipient);
    }
}
