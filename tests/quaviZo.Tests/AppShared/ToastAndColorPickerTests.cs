using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels.ColorPicker;
using quasaBex.App.Shared.Views.Toast;

namespace quaviZo.Tests.AppShared;

public class ToastAndColorPickerTests
{
    [Fact]
    public async Task ToastService_shows_the_message_as_a_modal_page_with_the_type_icon()
    {
        var app = await TestHost.App;

        await app.InvokeAsync(() => ToastService.ShowToast("Could not save", ToastType.Error));

        // The toast is pushed as a modal page, so it is the last entry on the modal stack.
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
        // The callback keeps the colour that Apply hands back; white is the colour the picker
        // starts from.
        viewModel.InitData(color => picked = color, null, null, null, Colors.White);
        // These indexes need a palette of at least four rows, the fourth holding at least three
        // patches.
        var patch = viewModel.ColorPalette[3].Patches[2];

        viewModel.ColorPatchSelected(patch, fromRecentList: false);
        viewModel.ApplyCommand.Execute(null);

        Assert.Equal(patch.Color, picked);
        // Compared as ARGB hex with alpha, because the recent list gives back its own Color
        // values, not the one picked.
        Assert.Equal(patch.Color.ToArgbHex(true), service.GetRecentlyUsedColors()[0].Color.ToArgbHex(true));
        Assert.Equal("Choose color", viewModel.TitleText);
    }
}
