/*
 * Shows a short-lived toast banner in response to ToastMessageRequest messages from the default
 * weak-reference messenger. For each message, the handler sets Message and Type. Their property
 * callbacks write the text into ToastLabel and choose the icon and resource styles through
 * SetToastType. The view is then made visible and ShowAsync runs. ShowAsync fades and slides the
 * border in, waits 1.5 seconds, and calls CloseToastAsync to fade and slide it out; a newer
 * message cancels the pending wait through the shared _cts. The constructor registers for
 * messages, and OnParentSet unregisters when Parent becomes null.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Models;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace quasaBex.App.Shared.Views.Toast
{
    public partial class ToastmessageContentView : ContentView
    {

        /// <summary>
        /// Defaults to an empty string; OnMessageChanged copies each new string value into
        /// ToastLabel.
        /// </summary>
        public static readonly BindableProperty MessageProperty =
                            BindableProperty.Create(
                                nameof(Message),
                                typeof(string),
                                typeof(ToastmessageContentView),
                                string.Empty,
                                BindingMode.OneWay,
                                propertyChanged: OnMessageChanged);

        /// <summary>
        /// A bindable property raises its changed callback only when the value actually differs. So
        /// assigning Info to a new view, where Info is already the default, does not run
        /// SetToastType, so the constructor applies the default type's style itself.
        /// </summary>
        public static readonly BindableProperty TypeProperty =
                            BindableProperty.Create(
                                nameof(Type),
                                typeof(ToastType),
                                typeof(ToastmessageContentView),
                                ToastType.Info,
                                BindingMode.OneWay,
                                propertyChanged: OnTypeChanged);

        /// <summary>
        /// Token source for the current display's auto-close wait. Each ShowAsync cancels the
        /// previous source before replacing it, so an earlier toast never closes the newer one.
        /// </summary>
        private CancellationTokenSource _cts;

        public string Message
        {
            get { return (string)(GetValue(MessageProperty)); }
            set { SetValue(MessageProperty, value); }
        }

        public ToastType Type
        {
            get => (ToastType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        /// <summary>
        /// InitializeComponent must run first because SetToastType and the size handler write to
        /// ToastBorder, ToastLabel and Icon, which it creates.
        /// </summary>
        public ToastmessageContentView()
        {
            InitializeComponent();
            SetToastType(Type);
            SizeChanged += ToastMessage_SizeChanged;
            SubscribeToMessages();
        }

        /// <summary>
        /// On phones, the border width tracks the view width minus 32 on every size change; for
        /// example, a 400-wide view gives a 368-wide border. On other idioms, layout decides the
        /// width.
        /// </summary>
        private void ToastMessage_SizeChanged(object sender, EventArgs e)
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                ToastBorder.WidthRequest = Width - 32; // Width - (Margin + Padding) * 2 (Pour les smartphones)
            }            
        }

        /// <summary>
        /// Runs once per instance from the parameterless constructor, which the other constructor
        /// chains to.
        /// </summary>
        private void SubscribeToMessages()
        {
            // Message and Type are set before the view becomes visible, so the text and styles are
            // in place before the show animation starts.
            WeakReferenceMessenger.Default.Register<ToastMessageRequest>(this, async (recipient, request) =>
            {
                Message = request.Message;
                Type = request.Type;

                IsVisible = true;
                await ShowAsync();
            });
        }

        /// <summary>
        /// Chaining to this() means registration and the default Info styling happen before the
        /// given values are applied.
        /// </summary>
        public ToastmessageContentView(string message, ToastType type = ToastType.Info) : this()
        {
            Message = message;            
            Type = type;
        }

        /// <summary>
        /// A null new value does not match the string pattern, so setting Message to null leaves
        /// the previous label text in place.
        /// </summary>
        private static void OnMessageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var Control = bindable as ToastmessageContentView;

            if (Control != null)
            {
                if (newValue is string message)
                {
                    Control.ToastLabel.Text = message;
                }
            }
        }

        private static void OnTypeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ucToast = bindable as ToastmessageContentView;

            if (ucToast != null && newValue is ToastType type)
            {
                ucToast.SetToastType(type);
            }
        }

        /// <summary>
        /// Each case sets the icon glyph and the border, label and icon styles by key from
        /// Application.Current.Resources, so those keys must exist. Info and Copy share the general
        /// styles, and any unlisted value gets the success look.
        /// </summary>
        public void SetToastType(ToastType type)
        {
            switch (type)
            {
                case ToastType.Error:
                    Icon.Text = FontIcons.Stop_24;
                    ToastBorder.Style = (Style)Application.Current.Resources["ToastErrorStyle"];
                    ToastLabel.Style = (Style)Application.Current.Resources["ToastErrorLabelStyle"];
                    Icon.Style = (Style)Application.Current.Resources["ToastErrorLabelStyle"];
                    break;
                case ToastType.Info:
                    Icon.Text = FontIcons.Info_32;
                    ToastBorder.Style = (Style)Application.Current.Resources["ToastGeneralStyle"];
                    ToastLabel.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
                    Icon.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
                    break;
                case ToastType.Copy:
                    Icon.Text = FontIcons.Copy;
                    ToastBorder.Style = (Style)Application.Current.Resources["ToastGeneralStyle"];
                    ToastLabel.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
                    Icon.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
                    break;
                case ToastType.Warning:
                    Icon.Text = FontIcons.Atention_alert_24;
                    ToastBorder.Style = (Style)Application.Current.Resources["ToastWarningStyle"];
                    ToastLabel.Style = (Style)Application.Current.Resources["ToastWarningLabelStyle"];
                    Icon.Style = (Style)Application.Current.Resources["ToastWarningLabelStyle"];
                    break;
                default:
                    Icon.Text = FontIcons.Apply_64;
                    ToastBorder.Style = (Style)Application.Current.Resources["ToastSuccessStyle"];
                    ToastLabel.Style = (Style)Application.Current.Resources["ToastSuccessLabelStyle"];
                    Icon.Style = (Style)Application.Current.Resources["ToastSuccessLabelStyle"];
                    break;
            }
        }

        /// <summary>
        /// The new source is created before the animations, so a call superseded while still
        /// animating finds its token already cancelled at the delay. It then skips the close, just
        /// like one cancelled mid-wait. The outer catch swallows any other failure, so callers
        /// never receive an exception.
        /// </summary>
        public async Task ShowAsync()
        {
            try
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                var token = _cts.Token;

                await ToastBorder.FadeTo(1);
                await ToastBorder.TranslateTo(0, 0, 250, Easing.CubicOut);

                try
                {
                    await Task.Delay(1500, token);
                    await CloseToastAsync();
                }
                catch (TaskCanceledException)
                {
                    // Annulation silencieuse
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fades to zero, then moves 40 units down over 250 ms, leaving the border where ShowAsync
        /// slides it back from. IsVisible is not changed here; only opacity hides it.
        /// </summary>
        public async Task CloseToastAsync()
        {
            try
            {
                await ToastBorder.FadeTo(0);
                await ToastBorder.TranslateTo(0, 40, 250, Easing.CubicIn);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registration happens only in the constructor, so a view that is detached and later
        /// reattached no longer receives toast requests.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (this.Parent == null)
            {
                // L'élément est détaché de l'arbre visuel
                WeakReferenceMessenger.Default.Unregister<ToastMessageRequest>(this);
            }
        }
    }
}
