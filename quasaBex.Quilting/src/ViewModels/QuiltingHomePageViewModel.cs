using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.Views;

namespace quasaBex.Quilting.ViewModels;

/// <summary>
/// The quilting home page: the recent quilts and the preview of the selected one.
/// </summary>
public partial class QuiltingHomePageViewModel : BaseViewModel
{
	private readonly IRecentsService _recentsService;
	private readonly INavigationService _navigationService;
	private readonly IFileSaver _fileSaver;

	public QuiltingHomePageViewModel(IRecentsService recentsService, INavigationService navigationService, IFileSaver fileSaver)
	{
		_recentsService = recentsService;
		_navigationService = navigationService;
		_fileSaver = fileSaver;
	}

	public ObservableCollection<RecentQuiltItem> RecentQuilts { get; } = [];

	[ObservableProperty]
	private RecentQuiltItem _selectedRecentQuiltSource;

	[ObservableProperty]
	private bool _isPreviewVisible;

	/// <summary>
	/// Read on every access and never announced as changed, so a binding only sees a new value when
	/// it reads again.
	/// </summary>
	public bool IsNetworkAvailable => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

	public async Task LoadRecentQuiltsAsync()
	{
		RecentQuilts.Clear();
		foreach (var item in await _recentsService.GetRecentQuiltsAsync())
			RecentQuilts.Add(item);
	}

	/// <summary>Selects a recent quilt and shows its preview.</summary>
	public void SelectRecentQuilt(RecentQuiltItem item)
	{
		foreach (var quilt in RecentQuilts)
			quilt.IsSelected = quilt == item;
		SelectedRecentQuiltSource = item;
		// The preview shows only while a quilt is selected. Passing null hides it and clears every
		// mark.
		IsPreviewVisible = item is not null;
	}

	[RelayCommand]
	private Task NewQuilt() => _navigationService.NavigateAsync(nameof(QuiltingCanvasPage), null);

	[RelayCommand]
	private Task OpenRecentQuiltInCanvas() => SelectedRecentQuiltSource is null ? Task.CompletedTask :
		_navigationService.NavigateAsync(nameof(QuiltingCanvasPage), new() { [CanvasPageViewModel.QuiltFilePathParameter] = SelectedRecentQuiltSource.FilePath });

	[RelayCommand]
	private async Task DownloadQuilt()
	{
		// Without a selection or an internet connection, the download is skipped silently.
		if (SelectedRecentQuiltSource is null || !IsNetworkAvailable)
			return;
		// The file stream stays open until SaveAsync has finished and is disposed afterwards.
		await using var stream = File.OpenRead(SelectedRecentQuiltSource.FilePath);
		await _fileSaver.SaveAsync(Path.GetFileName(SelectedRecentQuiltSource.FilePath), stream);
	}

	[RelayCommand]
	private async Task DeleteSelectedQuilt()
	{
		if (SelectedRecentQuiltSource is not { } item)
			return;
		// The quilt is removed from the store before the list. If DeleteAsync throws, the item
		// stays listed and selected.
		await _recentsService.DeleteAsync(item);
		RecentQuilts.Remove(item);
		SelectRecentQuilt(null);
	}

	[RelayCommand]
	private void ClosePreview() => SelectRecentQuilt(null);
}
