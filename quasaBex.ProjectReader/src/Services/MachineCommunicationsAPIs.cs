/*
 * Talks to a REST server for this device: it polls the status of the machine's loaded project and
 * posts commands to load a project, load a sewable or change the step. Each call first checks
 * network access and EnsureClientHasCorrectAuthorization, which lazily creates one shared
 * HttpClient and rebuilds its headers whenever the token changes. UpdateMachineStatus writes every
 * outcome to LastMachineStatus, writes only parsed server replies to LastGoodMachineStatus, and
 * returns flags saying which of the two changed. No request is sent while ProjectId is empty;
 * ClearSyncParameters clears it together with the machine identifier and both cached statuses.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using quasaBex.ProjectReader.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quasaBex.ProjectReader.Services;

public class MachineCommunicationsAPIs : IMachineCommunicationAPI
{
	#region Internal

	internal class Constants
	{
		/// <summary>
		/// These are properties, so ServerAddress.Apply runs on every read, not once.
		/// </summary>
		internal static string MachineMessagesURL => quasaBex.App.Shared.Utility.ServerAddress.Apply("https://service.example/server/rest/device/machineMessages/");
		internal static string ProjectStatusURL => quasaBex.App.Shared.Utility.ServerAddress.Apply("https://service.example/server/rest/device/projectStatus/");
	}

	#endregion

	/// <summary>
	/// Written on every completed, non-skipped update. Failures store the default status with a
	/// null step. Counter is the sequence number of the call that wrote it.
	/// </summary>
	public (IMachineCommunicationAPI.MachineStatus MachineStatus, int? Step, int Counter)? LastMachineStatus { get; set; }
	/// <summary>
	/// Written only after a server reply was received and parsed, so failures leave the last real
	/// reading here.
	/// </summary>
	public (IMachineCommunicationAPI.MachineStatus MachineStatus, int? Step, int Counter)? LastGoodMachineStatus { get; set; }

	async Task<IMachineCommunicationAPI.UpdateMachineStatusFlags> IMachineCommunicationAPI.UpdateMachineStatus((string?, bool) fabricId, bool forceUpdate)
	{
		// Counts calls in flight. Only the call that raises the count to 1 proceeds unless
		// forceUpdate is set. Example: with one call awaiting the server, a second call gets 2 and
		// returns None.
		int updateMachineStatusIsBusy = Interlocked.Increment(ref _updateMachineStatusIsPending);
		// Decrements on every exit path, including the early return just below, so the in-flight
		// count cannot stay raised.
		using var guard = new Cyvarix.Crafting.Utility.ScopeGuard(() => { Interlocked.Decrement(ref _updateMachineStatusIsPending); });
		// Taken before the busy check, so skipped calls still use up a sequence number.
		int myMachineStatusCounter = Interlocked.Increment(ref _increasingMachineStatusCounter);
		if (updateMachineStatusIsBusy != 1 && !forceUpdate)
			return IMachineCommunicationAPI.UpdateMachineStatusFlags.None;

		// Snapshots of the statuses before this call, which MakeUpdateMachineStatus compares
		// against.
		var oldLastMachineStatus = LastMachineStatus;
		var oldLastGoodMachineStatus = LastGoodMachineStatus;

		var me = (IMachineCommunicationAPI)this;
		// Offline, no project or no token: only LastMachineStatus is reset, so at most
		// MachineStatusChanged can be reported.
		if (!HasInternet || string.IsNullOrEmpty(me.ProjectId) || !EnsureClientHasCorrectAuthorization())
		{
			LastMachineStatus = (default(IMachineCommunicationAPI.MachineStatus), null, myMachineStatusCounter);
			return MakeUpdateMachineStatus();
		}

		var url = $"{Constants.ProjectStatusURL}{me.MachineIdentifier}";

		// When the cached status came from the same machine, its time is appended to the request
		// path.
		if (_lastProjectStatus?.machineId?.Equals(me.MachineIdentifier) ?? false)
			url = $"{url}/{_lastProjectStatus.time}";

		HttpRequestMessage httpRequest = new HttpRequestMessage()
		{
			Method = HttpMethod.Get,
			RequestUri = new Uri(url)
		};

		HttpResponseMessage? response = null;
		// Exceptions from sending are swallowed and handled like a missing response below.
		try
		{
			response = await _client!.Value.Item1.SendAsync(httpRequest);
		}
		catch { }


		// Any status other than 200 takes the same failure path as no response.
		if ((response is null) || (response.StatusCode != System.Net.HttpStatusCode.OK))
		{
			LastMachineStatus = (default(IMachineCommunicationAPI.MachineStatus), null, myMachineStatusCounter);
			return MakeUpdateMachineStatus();
		}

		var content = await response.Content.ReadAsStringAsync();
		var projectStatus = JsonConvert.DeserializeObject<ProjectStatus>(content);

		if (projectStatus is null)
		{
			LastMachineStatus = (default(IMachineCommunicationAPI.MachineStatus), null, myMachineStatusCounter);
			return MakeUpdateMachineStatus();
		}

		_lastProjectStatus = projectStatus;

		// RightProject needs the loaded project to equal ProjectId and the fabric check to pass. A
		// null loadedProject gives OtherProject.
		IMachineCommunicationAPI.MachineStatus machineStatus = (projectStatus.loadedProject?.Equals(me.ProjectId) ?? false) && CheckFabric(projectStatus) ? IMachineCommunicationAPI.MachineStatus.RightProject : IMachineCommunicationAPI.MachineStatus.OtherProject;
		// currentStep is an int, so a reply without that field yields step 0 rather than null.
		int? step = projectStatus.currentStep;

		LastGoodMachineStatus = (machineStatus, step, myMachineStatusCounter);
		LastMachineStatus = (machineStatus, step, myMachineStatusCounter);

		return MakeUpdateMachineStatus();



		// When fabricId.Item2 is false the fabric is not compared. Otherwise currentFabric must
		// equal Item1, and a null currentFabric fails.
		bool CheckFabric(ProjectStatus projectStatus)
		{
			if (!fabricId.Item2)
				return true;
			return projectStatus.currentFabric?.Equals(fabricId.Item1) ?? false;
		}

		// Compares status and step only. Example: (RightProject, 3, counter 7) followed by
		// (RightProject, 3, counter 8) returns None.
		IMachineCommunicationAPI.UpdateMachineStatusFlags MakeUpdateMachineStatus()
		{
			// if updateMachineStatus detected a change, we want to report it

			IMachineCommunicationAPI.UpdateMachineStatusFlags result = IMachineCommunicationAPI.UpdateMachineStatusFlags.None;

			if (!EqualsExcludingCounter(LastMachineStatus, oldLastMachineStatus))
				result |= IMachineCommunicationAPI.UpdateMachineStatusFlags.MachineStatusChanged;
			if (!EqualsExcludingCounter(LastGoodMachineStatus, oldLastGoodMachineStatus))
				result |= IMachineCommunicationAPI.UpdateMachineStatusFlags.GoodMachineStatusChanged;
			return result;
		}
	}

	/// <summary>
	/// Two nulls are equal, but null against a failure value is not, because default(MachineStatus)
	/// is non-null. So the first failed update after ClearSyncParameters reports
	/// MachineStatusChanged.
	/// </summary>
	private bool EqualsExcludingCounter((IMachineCommunicationAPI.MachineStatus MachineStatus, int? Step, int Counter)? a, (IMachineCommunicationAPI.MachineStatus MachineStatus, int? Step, int Counter)? b)
	{
		var aStatus = a?.MachineStatus;
		var aStep = a?.Step;
		var bStatus = b?.MachineStatus;
		var bStep = b?.Step;
		return aStatus == bStatus && aStep == bStep;
	}

	/// <summary>
	/// Shape of the project status reply. The stored copy's machineId and time decide the next poll
	/// URL.
	/// </summary>
	public class ProjectStatus
	{
		public long time { get; set; }
		public string? machineId { get; set; }
		public string? loadedProject { get; set; }
		public string? loadedDesign { get; set; }
		public string? loadedStitch { get; set; }
		public int currentStep { get; set; }
		public string? currentFabric { get; set; }
	}

	/// <summary>
	/// Changed only through Interlocked, because overlapping awaits can run on different threads.
	/// </summary>
	private int _updateMachineStatusIsPending = 0;
	private ProjectStatus? _lastProjectStatus;
	private int _increasingMachineStatusCounter = 0;

	readonly Interfaces.IGetQuasaBexToken _tokenGetter;

	public MachineCommunicationsAPIs(Interfaces.IGetQuasaBexToken tokenGetter)
	{
		_tokenGetter = tokenGetter;
	}
	/// <summary>
	/// The client paired with the token its headers were last built from.
	/// </summary>
	private (HttpClient, string)? _client;
	/// <summary>
	/// Returns false when no token is available and leaves any existing client as it is. Otherwise
	/// it creates the client, or reuses it and rebuilds the headers only when the token differs
	/// from the stored one.
	/// </summary>
	private bool EnsureClientHasCorrectAuthorization()
	{
		void SetupHeaders(HttpClient client, string token)
		{
			// Clearing first matters because Add appends, and the old Session-Token would
			// otherwise stay next to the new one.
			client.DefaultRequestHeaders.Clear();
			client.DefaultRequestHeaders.Add("Accept", application_json);
			client.DefaultRequestHeaders.Add("Session-Token", token);
		}

		lock (this)
		{
			string token = _tokenGetter.GetQuasaBexTokenOrNull();
			if (string.IsNullOrEmpty(token))
				return false;
			if (!_client.HasValue)
			{
				var client = new HttpClient();
				_client = (client, token);
				SetupHeaders(client, token);
			}
			else
			{
				if (_client.Value.Item2?.Equals(token) ?? false)
					return true;
				var client = _client.Value.Item1;
				SetupHeaders(client, token);
				_client = (client, token);
			}
			return true;
		}
	}

	/// <summary>
	/// Afterwards the next update compares against null, so its result is reported as a change.
	/// </summary>
	void IMachineCommunicationAPI.ClearSyncParameters()
	{
		LastGoodMachineStatus = null;
		LastMachineStatus = null;
		((IMachineCommunicationAPI)this).MachineIdentifier = null;
		((IMachineCommunicationAPI)this).ProjectId = null;
	}

	/// <summary>
	/// Only full internet access counts; constrained or local-only access reads as offline.
	/// </summary>
	bool HasInternet => Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet;

	/// <summary>
	/// Static, so one value is generated per process and shared by every instance.
	/// </summary>
	static readonly string _guid = Guid.NewGuid().ToString();

	string IMachineCommunicationAPI.DeviceIdentifier { get; set; } = _guid;

	static readonly string _name = Microsoft.Maui.Devices.DeviceInfo.Current.Model;

	string IMachineCommunicationAPI.DeviceName { get; set; } = _name;

	string? IMachineCommunicationAPI.MachineIdentifier { get; set; }

	string? IMachineCommunicationAPI.ProjectId { get; set; }

	/// <summary>
	/// Builds a {"key": ..., "value": ...} pair, the element type of each command's parameters
	/// array.
	/// </summary>
	static JObject MakeJObjectKeyValue(string key, JValue value)
	{
		var jObject = new JObject();
		jObject["key"] = key;
		jObject["value"] = value;
		return jObject;
	}

	const string application_json = "application/json";

	static StringContent MakeJsonStringContentUtf8(JObject body)
	{
		JsonSerializerSettings jsonSerializerOptions = new()
		{
			StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
		};
		var json = JsonConvert.SerializeObject(body, jsonSerializerOptions);
		return new StringContent(json, Encoding.UTF8, application_json);
	}

	/// <summary>
	/// Posts a load-project command with project, sewable, step and fabric parameters. Returns
	/// false when offline, without a token or without ProjectId; otherwise returns whether the
	/// reply status is 2xx.
	/// </summary>
	async Task<bool> IMachineCommunicationAPI.LoadProject(string sewableIdentifier, string fabricIdentifier, int stepNumber)
	{
		var me = (IMachineCommunicationAPI)this;

		if (!HasInternet || !EnsureClientHasCorrectAuthorization() || string.IsNullOrEmpty(me.ProjectId))
			return false;

		JObject body = new JObject();
		body["id"] = "load-project";
		body["deviceId"] = me.DeviceIdentifier;
		body["deviceName"] = me.DeviceName;
		JArray parameters = new JArray();
		body["parameters"] = parameters;
		parameters.Add(MakeJObjectKeyValue("project-id", new JValue(me.ProjectId)));
		parameters.Add(MakeJObjectKeyValue("sewable-id", new JValue(sewableIdentifier)));
		parameters.Add(MakeJObjectKeyValue("step-number", new JValue(stepNumber)));
		parameters.Add(MakeJObjectKeyValue("fabric", new JValue(fabricIdentifier)));

		var url = $"{Constants.MachineMessagesURL}{me.MachineIdentifier}";
		HttpRequestMessage httpRequest = new HttpRequestMessage()
		{
			Method = HttpMethod.Post,
			RequestUri = new Uri(url),
			Content = MakeJsonStringContentUtf8(body)
		};



		var response = await _client?.Item1.SendAsync(httpRequest);
		if (response is null)
			return false;
		return response.IsSuccessStatusCode;
	}

	/// <summary>
	/// Same flow as LoadProject with only project and sewable parameters. It also rejects an empty
	/// sewableIdentifier.
	/// </summary>
	async Task<bool> IMachineCommunicationAPI.LoadSewable(string sewableIdentifier)
	{
		var me = (IMachineCommunicationAPI)this;

		if (!HasInternet || !EnsureClientHasCorrectAuthorization() || string.IsNullOrEmpty(me.ProjectId) || string.IsNullOrEmpty(sewableIdentifier))
			return false;

		JObject body = new JObject();
		body["id"] = "load-sewable";
		body["deviceId"] = me.DeviceIdentifier;
		body["deviceName"] = me.DeviceName;
		JArray parameters = new JArray();
		body["parameters"] = parameters;
		parameters.Add(MakeJObjectKeyValue("project-id", new JValue(me.ProjectId)));
		parameters.Add(MakeJObjectKeyValue("sewable-id", new JValue(sewableIdentifier)));

		var url = $"{Constants.MachineMessagesURL}{me.MachineIdentifier}";
		HttpRequestMessage httpRequest = new HttpRequestMessage()
		{
			Method = HttpMethod.Post,
			RequestUri = new Uri(url),
			Content = MakeJsonStringContentUtf8(body)
		};

		var response = await _client?.Item1.SendAsync(httpRequest);
		if (response is null)
			return false;
		return response.IsSuccessStatusCode;
	}

	/// <summary>
	/// Same flow as LoadProject without a sewable parameter.
	/// </summary>
	async Task<bool> IMachineCommunicationAPI.ChangeStep(string fabricIdentifier, int stepNumber)
	{
		var me = (IMachineCommunicationAPI)this;

		if (!HasInternet || !EnsureClientHasCorrectAuthorization() || string.IsNullOrEmpty(me.ProjectId))
			return false;

		JObject body = new JObject();
		body["id"] = "change-step";
		body["deviceId"] = me.DeviceIdentifier;
		body["deviceName"] = me.DeviceName;
		JArray parameters = new JArray();
		body["parameters"] = parameters;
		parameters.Add(MakeJObjectKeyValue("project-id", new JValue(me.ProjectId)));
		parameters.Add(MakeJObjectKeyValue("step-number", new JValue(stepNumber)));
		parameters.Add(MakeJObjectKeyValue("fabric", new JValue(fabricIdentifier)));

		var url = $"{Constants.MachineMessagesURL}{me.MachineIdentifier}";
		HttpRequestMessage httpRequest = new HttpRequestMessage()
		{
			Method = HttpMethod.Post,
			RequestUri = new Uri(url),
			Content = MakeJsonStringContentUtf8(body)
		};

		var response = await _client?.Item1.SendAsync(httpRequest);
		if (response is null)
			return false;
		return response.IsSuccessStatusCode;
	}
}
