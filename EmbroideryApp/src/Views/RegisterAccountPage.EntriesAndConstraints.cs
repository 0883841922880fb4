using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views
{
    public partial class RegisterAccountPage : ContentPage
    {
        RegisterAccountViewModel mViewModel;
        public RegisterAccountPage()
        {
            InitializeComponent();
            BindingContext = mViewModel = new RegisterAccountViewModel(new Services.DataService());

            mScrollViewController = new ScrollViewController();
        }

        protected override void OnAppearing()
        {
            PasswordEntry!.Text = "";
        }


#if WINDOWS
        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);

            if (Handler is not null && Handler.PlatformView is not null && PlatformViewExtension.WindowHandle is not null && WHandle is null && !WinUIUtils.MainWindowSized)
            {
                WHandle = PlatformViewExtension.WindowHandle;
                WinUIUtils.ResizeMainWindow(400, 800);
            }
        }
#endif

        private void Account_Focused_2(object sender, FocusEventArgs e)
        {
            Focused(PasswordEntry, e.IsFocused);
        }

        private void Account_Focused(object sender, FocusEventArgs e)
        {
            Focused(EmailEntry, e.IsFocused);
        }

        void Focused(Entry entry, bool focused)
        {
            entry.TextTransform = TextTransform.None;

            if (focused)
            {
                entry.Margin = new Thickness(-1, -1, -1, -1);
                entry.HorizontalOptions = LayoutOptions.Fill;
                entry.BackgroundColor = Color.FromHex("#222");
            }
            else
            {
                entry.Margin = new Thickness(1, 0, 1, 0);

                entry.BackgroundColor = Color.FromHex("#444");
            }
        }

        private static object GetConstraint(PasswordConstraint constraint) =>
            constraint;

        private void TypeOnPasswordEntryHeightChanged(object sender, EventArgs e)
        {
            PasswordConstraints.Constraints = SetConstraints(mViewModel.Constraints);
        }

        private void TypeBeforeUnfocused(object sender, EventArgs e)
        {
            PasswordConstraints.Constraints = SetConstraints(new());
        }

        static (string, bool) SetConstraint(PasswordConstraint constraint)
        {
            return constraint is null ? default : (constraint.ConstraintText, true);
        }

        static void SetConstraint(PasswordConstraint constraint, string text)
        {
            if (constraint is not null)
            {
                constraint.ConstraintText = text;
            }
        }

        static object SetConstraints(List<PasswordConstraint> constraints) =>
            constraints
                .Select(c => SetConstraint(c))
                .Concat(Enumerable.Repeat<(string, bool)>(default, 5))
                .Take(5);

        void ContinueOnClicked(System.Object sender, System.EventArgs e)
        {
            PasswordConstraints.Constraints = SetConstraints(
                mViewModel
                    .RegisterUserPasswordOnly(PasswordEntry.Text)
                    .PasswordConstraints.ToList()
            );
        }

        bool EmailEntry_Completed(Microsoft.Maui.Platform.DoneRecognizedEventArgs arg)
        {
            var p = new System.Text.RegularExpressions.Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            if (p.IsMatch(arg.FullText))
            {
                return true;
            }
            return false;
        }

        void PasswordEntry_Completed(object sender, System.EventArgs e)
        {
            AccountEntry.Text = AccountEntry.Text.Trim();
            AccountEntry.Text = AccountEntry.Text.Replace(" ", "");
            AccountEntry.Text = AccountEntry.Text.ToLower();

            ContinueOnClicked(sender, e);
        }
    }
}
