/*
 * Keeps LearningDetails in step with the vault's recent .proj files by polling the vault service.
 * StartVaultProjectSynchronization loads once, then runs LoadData every 10 seconds on a dispatcher
 * timer until CancelVaultProjectSynchronization stops it. Each pass fetches the files and asks the
 * service to clean its cache. It then drops shown items whose file changed or vanished and adds
 * items for IDs not yet shown.
 */
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.ViewModels;

public class ProjectVaultViewModel : ViewModelBase
{
	private readonly IVaultProjectFilesService _vaultProjectFilesService;
	/// <summary>
	/// Snapshot of the last successful fetch; null until the first one, so the first pass skips
	/// removal.
	/// </summary>
	private List<IVaultProjectFile> _vaultProjectFiles;
	private IDispatcherTimer _timerSyncVaultProjectFiles;
	public ObservableRangeCollection<Project> LearningDetails { get; set; } = new ObservableRangeCollection<Project>();

	public ProjectVaultViewModel(INavigationService navigationService, IAnalytics analytics, IVaultProjectFilesService vaultProjectFilesService) : base(analytics, navigationService)
	{
		_vaultProjectFilesService = vaultProjectFilesService;
	}

	public void CancelVaultProjectSynchronization()
	{
		_timerSyncVaultProjectFiles?.Stop();
		// Clearing the field lets a later StartVaultProjectSynchronization call build a new timer
		// instead of returning early.
		_timerSyncVaultProjectFiles = null;
	}

	public async Task StartVaultProjectSynchronization()
	{
		if (_timerSyncVaultProjectFiles != null)
			return; // already running
			
		await LoadData();
		
		// If Application.Current is null no timer is created, the field stays null, and only the
		// single load above runs.
		IDispatcherTimer? timer = Microsoft.Maui.Controls.Application.Current?.Dispatcher.CreateTimer();
		if (timer != null)
		{
			_timerSyncVaultProjectFiles = timer;
			timer.Interval = TimeSpan.FromSeconds(10);
			timer.Tick += async (s, e) =>
			{
				await LoadData();
			};
			timer.Start();
		}
	}

	private async Task LoadData()
	{
		List<string> extensionFilter = new() { "proj" };
		var result = await _vaultProjectFilesService.FetchRecentFiles(extensionFilter);
		// On a failed fetch the shown items and the snapshot stay as they were, so the next tick
		// compares against the last good list.
		if (result.Result == IVaultProjectFilesService.FetchResult.Failed)
			return;

		var vaultProjectFiles = result.VaultProjectFiles;
		_vaultProjectFilesService.CleanupCachedProjectFiles(vaultProjectFiles); // remove files that are not part of the vault anymore

		// remove ui items that are not loaded as a vault project anymore
		if (_vaultProjectFiles != null)
		{
			// Comparing (ID, LastModified) pairs also catches edited files: if file A was known at
			// t1 and now reports t2, the pair (A, t1) is missing from the new set, so A is removed
			// here and re-added below with its current name and image.
			var oldFileIDs = _vaultProjectFiles.Select(x => (x.ID, x.LastModified))
				.Except(vaultProjectFiles.Select(x => (x.ID, x.LastModified))).Select(x => x.ID);
			var removedProjectFiles = LearningDetails.Where(x => oldFileIDs.Contains(x.ID)).ToList();
			foreach (var removedProjectFile in removedProjectFiles)
				LearningDetails.Remove(removedProjectFile);
		}

		// remember current loaded vault project list and show only newly added files
		_vaultProjectFiles = vaultProjectFiles.ToList();
		foreach (var projectFile in _vaultProjectFiles)
		{
			// only re-add items to vault project list if not already added
			if (!LearningDetails.Select(x => x.ID).Contains(projectFile.ID))
			{
				var project = new Project { ID = projectFile.ID, Name = projectFile.Name, ImageSourceOrURI = projectFile.Image };
				if (project.ImageSourceOrURI == null)
				{
					var fontImageSource = new FontImageSource()
					{
						FontFamily = "FontIcons",
						Glyph = quasaBex.App.Shared.Models.FontIcons.Miscellaneous,
						Color = Color.FromArgb("121212"),
						Size = 88
					};
					project.ImageSourceOrURI = fontImageSource;
				}
				
				LearningDetails.Add(project);
			}
		}
	}
}
