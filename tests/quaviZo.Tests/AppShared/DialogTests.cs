using MauiHost;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.AppShared;

public class DialogTests
{
    [Fact]
    public async Task PageDialogService_shows_the_alert_and_returns_the_answer()
    {
        var app = await TestHost.App;
        var dialogs = new PageDialogService();
        // InvokeAsync yields the dialog's own task, so Unwrap gives the answer itself.
        Task<bool> Ask() => app.InvokeAsync(() => dialogs.DisplayAlertAsync("Delete?", "It cannot be undone.", "Delete", "Keep")).Unwrap();

        // With no answer set, the headless alert is dismissed, which gives false.
        Assert.False(await Ask());
        HeadlessPlatform.AnswerAlert = request => true;
        try { Assert.True(await Ask()); }
        finally { HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed; }

        var alert = HeadlessPlatform.Alerts[^1];
        Assert.Equal(("Delete?", "It cannot be undone."), (alert.Title, alert.Message));
        Assert.Equal(["Delete", "Keep"], alert.Buttons);
    }
}
