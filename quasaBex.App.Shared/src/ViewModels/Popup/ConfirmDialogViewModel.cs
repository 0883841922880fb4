namespace quasaBex.App.Shared.ViewModels.Popup;

/// <summary>
/// The view model of a confirmation popup. Its only caller (a Quilting popup's constructor) takes it and calls none
/// of its members.
/// </summary>
public class ConfirmDialogViewModel
{
}
