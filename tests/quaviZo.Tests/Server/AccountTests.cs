using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;

namespace quaviZo.Tests.Server;

public class AccountTests : StandInTest
{
    [Fact]
    public async Task Register_log_out_wrong_password_log_in_and_delete()
    {
        var host = new RecordingHost();
        var register = host.Get<RegisterAccountPageViewModel>();
        (register.FirstName, register.LastName, register.Email) = ("Ada", "Lovelace", "ada@test.local");
        register.Password = register.ConfirmPassword = "Secret#123";
        // Toggled once, so the terms are accepted before sign-up.
        register.ToggleTermsAndConditions.Execute(null);
        await register.SignUpCommand.ExecuteAsync(null);
        Assert.Contains(("NavigateAsync", "/SewnetHomePage"), host.Navigations.Select(n => (n.Call, n.Page)));
        var api = host.Get<IApi>();
        Assert.NotNull(api.SessionToken);
        await api.Logout();
        // Logout clears the token from secure storage as well as from the API object.
        Assert.Null(await host.Get<ISecureStorage>().GetAsync("SessionToken"));
        Assert.Null(api.SessionToken);
        Assert.Null(await api.GetUserAsync());

        var login = host.Get<LoginPageViewModel>();
        (login.Email, login.Password, login.IsSigninDisabled) = ("ada@test.local", "wrong", false);
        // Cleared so that the failed login's single navigation can be picked out with
        // Assert.Single.
        host.Navigations.Clear();
        // Run on the UI thread, since a failed login opens a modal page.
        await TestHost.App.Result.InvokeAsync(() => login.Login.ExecuteAsync(null));
        // The login page's error popup; the password is cleared for another try.
        Assert.Equal("PushModalAsync", Assert.Single(host.Navigations).Call);
        Assert.Null(login.Password);

        (login.Password, login.IsSigninDisabled) = ("Secret#123", false);
        await TestHost.App.Result.InvokeAsync(() => login.Login.ExecuteAsync(null));
        Assert.Equal(("NavigateAsync", "/SewnetHomePage"), (host.Navigations[^1].Call, host.Navigations[^1].Page));
        Assert.Equal("Ada", (await api.GetUserAsync()).FirstName);
        // A restart: freshly built services read the kept token back and the start goes home, still signed in.
        Preferences.Remove("CraftingProjectID");
        var restarted = new RecordingHost();
        await restarted.Get<LoadingPageViewModel>().OnNavigatedToCommand.ExecuteAsync(null);
        Assert.Equal("/SewnetHomePage", restarted.Navigations[^1].Page);
        Assert.Equal("Ada", (await restarted.Get<IApi>().GetUserAsync()).FirstName);

        Assert.True(await api.DeleteUserAsync());
        // The deleted account's token is no longer handed to the services that send it.
        Assert.Null(api.SessionToken);
        Assert.Null(await api.GetUserAsync());
        // The deleted account's credentials no longer log in.
        Assert.False(await api.Login("ada@test.local", "Secret#123"));
    }

    [Theory]
    [InlineData("dup@test.local", "Secret#123", "IAM_email_already_registered")]
    [InlineData("new@test.local", "Other#123", "IAM_passwords_do_not_match")]
    public async Task Sign_up_refused_by_the_server_gives_its_messages(string email, string confirm, string error)
    {
        var api = new RecordingHost().Get<IApi>();
        await server.Client.PostAsync("/api/Account/Register", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["Email"] = "dup@test.local", ["Password"] = "Secret#123", ["ConfirmPassword"] = "Secret#123" }));
        var refused = await Assert.ThrowsAsync<ApiErrorsException>(() => api.RegisterAsync("Dee", "Up", email, "Secret#123", confirm));
        // Each refusal is expected to carry exactly one error key.
        Assert.Equal(error, Assert.Single(refused.Errors));
        // A refused sign-up leaves no session token behind.
        Assert.Null(api.SessionToken);
    }
}
