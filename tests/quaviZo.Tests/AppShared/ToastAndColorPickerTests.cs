using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels.ColorPicker;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.App.Shared.Views.Toast;
using MauiHost;
using Mopups.Services;

namespace quaviZo.Tests.AppShared;

public class ToastAndColorPickerTests
{
    [Fact]
    public async Task ToastService_shows_the_message_as_a_modal_page_with_the_type_icon()
    {
        var app = await TestHost.App;

        await app.InvokeAsync(() => ToastService.ShowToast("Could not save", ToastType.Error));

        var toast = Assert.IsType<ToastMessage>(Shell.Current.Navigation.ModalStack.Last());
        Assert.Equal("Could not save", toast.FindByName<Label>("ToastLabel").Text);
        Assert.Equal(FontIcons.Stop_24, toast.FindByName<Label>("Icon").Text);
        // The toast closes itself: popped here first, its own later pop would take whatever page is on top then.
        await TestHost.Until(() => app.InvokeAsync(() => !Shell.Current.Navigation.ModalStack.Contains(toast)));
    }

    [Fact]
    public async Task ColorPicker_hands_back_the_chosen_colour_and_keeps_it_first_in_the_recents()
    {
        await TestHost.App;
        var service = new ColorPickerService(Preferences.Default);
        var viewModel = new ColorPickerViewModel(service, new PageDialogService());
        Color picked = null;
        viewModel.InitData(color => picked = color, null, null, null, Colors.White);
        var patch = viewModel.ColorPalette[3].Patches[2];

        viewModel.ColorPatchSelected(patch, fromRecentList: false);
        viewModel.ApplyCommand.Execute(null);

        Assert.Equal(patch.Color, picked);
        Assert.Equal(patch.Color.ToArgbHex(true), service.GetRecentlyUsedColors()[0].Color.ToArgbHex(true));
        Assert.Equal("Choose color", viewModel.TitleText);
    }

    // Closed without applying (back button on a phone's sheet, the popup popped elsewhere), the
    // picker's wait ends with the colour it was opened with.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ColorPicker_closed_without_applying_hands_back_the_colour_it_opened_with(bool phone)
    {
        var app = await TestHost.App;
        HeadlessPlatform.Device.Idiom = phone ? DeviceIdiom.Phone : DeviceIdiom.Desktop;
        await app.InvokeAsync(async () =>
        {
            // "XS" is a Thickness in the app's merged Values, and the picker's layout casts it to a font size.
            Application.Current.Resources["XS"] = 12d;
            try
            {
                var picked = ColorPicker.ShowColorPickerDialogAsync("Colour", null, null, Colors.Red);
                if (phone)
                    Application.Current.MainPage.Navigation.ModalStack.Last().SendBackButtonPressed();
                else
                    await MopupService.Instance.PopAsync();
                Assert.Equal(Colors.Red, await picked.WaitAsync(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                Application.Current.Resources.Remove("XS");
                HeadlessPlatform.Device.Idiom = DeviceIdiom.Desktop;
            }
        });
    }
}
