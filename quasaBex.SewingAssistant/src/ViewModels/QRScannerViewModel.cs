/*
 * Turns a scanned QR payload into a machine lookup and reports failures to the view through
 * ScanFailed. GetMachineAsync reads the "id" field from the JSON and fetches the machine. An
 * unselected machine opens QRMachineSelectionPage; any other outcome raises an error code. Each
 * failure helper raises the event, then waits until the view calls SetResponse, and then one more
 * second, before the camera resumes detection. _scanCount grows on every call, and from the third
 * scan on every failure reports code 1 instead of the specific one.
 */
using System.Text.Json;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Services;
using ZXing.Net.Maui.Controls;

namespace quasaBex.SewingAssistant.ViewModels;
public class QRScanningFailedEventArgs : EventArgs
{
	public int ErrorCode;

	public QRScanningFailedEventArgs(int error)
	{
		ErrorCode = error;
	}
}

/// <summary>
/// The ErrorCode values of QRScanningFailedEventArgs.
/// </summary>
public static class QRScanningFailedErrorCode
{
	public const int ScanningFailed = 0;
	public const int MachineNotAddeded = 1;
	public const int MachineNotFound = 2;
	public const int MachineAlreadyAdded = 3;
}

public class QRScannerViewModel : ViewModelBase
{
	private readonly IMachineRepository _machineRepository;
	private readonly ISettingsService _settingsService;
	private readonly INavigationService _navigationService;

	private int _scanCount;
	public event EventHandler<QRScanningFailedEventArgs>? ScanFailed;
	/// <summary>
	/// Replaced by WaitForResponseAsync on each wait; SetResponse completes whichever source is
	/// current and does nothing before the first wait.
	/// </summary>
	private TaskCompletionSource<bool> responseCompletionSource;

	public void SetResponse(bool response)
	{
		responseCompletionSource?.SetResult(response);
	}

	private Task<bool> WaitForResponseAsync()
	{
		responseCompletionSource = new TaskCompletionSource<bool>();
		return responseCompletionSource.Task;
	}

	public QRScannerViewModel(IMachineRepository machineRepository, INavigationService navigationService, ISettingsService settingsService, IAnalytics analytics) : base(analytics, navigationService)
	{
		_machineRepository = machineRepository;
		_scanCount = 0;
		_settingsService = settingsService;
		_navigationService = navigationService;
	}

	public async Task GetMachineAsync(string jsonString, CameraBarcodeReaderView cameraView)
	{
		try
		{
			_scanCount++;

			// Parse the JSON string
			JsonDocument doc = JsonDocument.Parse(jsonString);
			JsonElement root = doc.RootElement;

			// Retrieve the ID
			string id = root.GetProperty("id").GetString();

			if (id != null)
			{
				var machine = await _machineRepository.GetMachineByID(id);
				if (machine != null)
				{
					if (machine.Selected > 0)
					{
						await InvokeEventWhenMachineIsSelected();
						cameraView.IsDetecting = true;
					}
					else
					{
						// The machine goes under "QueriedMachine", the key
						// QRMachineSelectionViewModel.OnNavigatedTo reads; detection is not
						// re-enabled on this path.
						var data = new Dictionary<string, object>
					{
						{ "QueriedMachine", machine}
					};
						_navigationService.RemoveCurrentPage();
						await _navigationService.NavigateAsync("QRMachineSelectionPage", data);
					}
				}
				else
				{
					await InvokeEventWhenMachineIsNull();
					cameraView.IsDetecting = true;
				}
			}
			else
			{
				await InvokeEventWhenMachineIsNull();
				cameraView.IsDetecting = true;
			}
		}
		catch (Exception)
		{
			await InvokeEventWhenExceptionOccur();
			cameraView.IsDetecting = true;
		}
	}

	private async Task InvokeEventWhenMachineIsSelected()
	{
		// Example: the first two scans of an already selected machine report 3
		// (MachineAlreadyAdded); the third and later scans report 1.
		if (_scanCount >= 3)
		{

			ScanFailed?.Invoke(this, new QRScanningFailedEventArgs(1));
			await WaitForResponseAsync();
		}
		else
		{
			ScanFailed?.Invoke(this, new QRScanningFailedEventArgs(3));
			await WaitForResponseAsync();
		}
		await Task.Delay(1000);
	}

	private async Task InvokeEventWhenMachineIsNull()
	{
		if (_scanCount >= 3)
		{
			ScanFailed?.Invoke(this, new QRScanningFailedEventArgs(1));
			await WaitForResponseAsync();
		}
		else
		{
			ScanFailed?.Invoke(this, new QRScanningFailedEventArgs(2));
			await WaitForResponseAsync();
		}
		await Task.Delay(1000);
	}

	private async Task InvokeEventWhenExceptionOccur()
	{
		if (_scanCount >= 3)
		{
			ScanFailed?.Invoke(this, new QRScanningFailedEventArgs(1));
			await WaitForResponseAsync();
		}
		else
		{
			ScanFailed?.Invoke(this, new QRScanningFailedEventArgs(0));
			await WaitForResponseAsync();
		}
		await Task.Delay(1000);
	}
}
