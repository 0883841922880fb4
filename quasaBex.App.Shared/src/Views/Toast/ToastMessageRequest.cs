/*
 * Immutable toast request carrying the text and kind, with Info as the default kind, which
 * ToastmessageContentView receives through the messenger.
 */
namespace quasaBex.App.Shared.Views.Toast
{
    public class ToastMessageRequest
    {
        public string Message { get;}
        public ToastType Type { get;}

        public ToastMessageRequest(string message, ToastType type = ToastType.Info)
        {
            Message = message;
            Type = type;
        }
    }
}
