/*
 * Holds app-wide settings: file and folder names, preference keys, image and support endpoints,
 * and project-reader category IDs. The two path properties join fixed names to the MAUI app data
 * directory each time they are read. The machine mapping is built lazily under a lock from a
 * service resolved through the running application, then kept in a static field for the life of
 * the process. The category icon mapping is rebuilt on every call.
 */
using quasaBex.App.Shared.Models;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.SewingAssistant;

public static class Constants
{
	private const string DbFileName = "SewingAssistantDatabase.db3";

	private const string SewingAssistantImageFolderName = "CacheImage";

	public const string OnboardingPrefernceName = "OnboardingStatus";
	public const string MachineSetupPrefernceName = "MachineSetupCompleted";

	public const string PdfDestinationUrl = "https://manuals.example/content/4suzuer5fb/pdf/4423_EN_AR_FR.pdf?u=q3jo33";
	public const string PdfFileName = "user_manual.pdf";

	private const string S3Url_Cloudfront_Prod="https://images.example/";
	private const string S3Url_Cloudfront_Staging = "https://images-staging.example/";
	private const string S3Url_Cloudfront_QA = "https://images-qa.example/";
	/// <summary>
	/// ImageUrlCloudFormat copies this value, so changing which base is assigned here changes both.
	/// </summary>
	public const string S3Url = S3Url_Cloudfront_Prod;
	public const string ImageUrlCloudFormat = S3Url;
	public const string SewingAssistantImagesZipFileName = "SewingAssistantImages.zip";

	private const string Dev_Support_Email = "developer@support.example";
	private const string Prod_Support_Email = "appfeedback@support.example";
	public const string SupportEmail = "appfeedback@support.example";
	/// <summary>
	/// Holds the same ID as PRCategory_Sewing, and the icon mapping is keyed by this one.
	/// </summary>
	public const string ProjectReaderSewingCategory = "68025639";

	public const string PRCategory_StabilizerGuide = "68002308";
	public const string PRCategory_Sewing = "68025639";
	public const string PRCategory_Quilting = "68025641";
	public const string PRCategory_Embroidering = "68025643";
	public const string PRCategory_GetStarted = "68025657";
	public const string PRCategory_AdvancedFeatures = "68025658";
	public const string PRCategory_Accessories = "68025659";
	public const string PRCategory_Needles = "68025661";
	public const string PRCategory_Stabilizers = "68025662";

	public static string DatabasePath =>
		Path.Combine(FileSystem.AppDataDirectory, DbFileName);

	public static string SewingAssistantImageFolderPath =>
		   Path.Combine(FileSystem.AppDataDirectory, SewingAssistantImageFolderName);

	/// <summary>
	/// Stays null until a build finishes, so a failed build leaves nothing cached.
	/// </summary>
	private static Dictionary<string, string>? _prmMapping = null;

	/// <summary>
	/// Builds once and caches the mapping from machine code to machine ID,
	/// taken from the project reader machines service.
	/// </summary>
	public static IReadOnlyDictionary<string, string> MakeProjectReaderMachineMapping()
	{
		// The lock makes concurrent first callers wait, so the service is queried once and every
		// caller gets the same dictionary.
		lock (typeof(Constants))
		{
			if (_prmMapping is not null)
			{
				return _prmMapping;
			}

			// The field is assigned only after the mapping is complete, so if the lookup throws,
			// later calls retry.
			var mapping = new Dictionary<string, string>();
			// A missing application, handler or context yields null and ends in
			// NullReferenceException, so this works only after the app's handler exists.
			var apiSDKProjectReader = Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext?.Services.GetRequiredService<IProjectReaderMachines>()
				?? throw new NullReferenceException($"Service {nameof(IProjectReaderMachines)} is not available.");
			foreach (var (machine, code) in apiSDKProjectReader.GetMachineCodeIDPairs())
			{
				// Pairs arrive as (machine, code) and are stored with code as the key; a repeated
				// code makes Add throw.
				mapping.Add(code, machine);
			}

			_prmMapping = mapping;
			return _prmMapping;
		}
	}

	public static List<string> NewUserLearningFilteredSortNames = new List<string>
	{
		"0240.0005.0001",
		"0240.0010.0001",
		"0240.0010.0002",
		"0240.0010.0003",
		"0240.0010.0004",
		"0240.0010.0008",
		"0240.0010.0009"
	};

	public static List<string> ComputerizedMachineIDList = new List<string>
	{
	"68027682"
	};

	/// <summary>
	/// Sewing is not listed separately because its ID equals ProjectReaderSewingCategory, and a
	/// second entry would make the initializer throw on a duplicate key.
	/// </summary>
	public static Dictionary<string, string> MakeCategoryIconMapping()
	{
		return new Dictionary<string, string>
		{
			{ ProjectReaderSewingCategory, FontIcons.Stitch_24 },
			{ Constants.PRCategory_Quilting, FontIcons.Quilt_24 },
			{ Constants.PRCategory_Embroidering, FontIcons.Embroidery_24 },
			{ Constants.PRCategory_GetStarted, FontIcons.Getting_started_24 },
			{ Constants.PRCategory_AdvancedFeatures, FontIcons.Features_24 },
			{ Constants.PRCategory_Accessories, FontIcons.Accesories_24 },
			{ Constants.PRCategory_Needles, FontIcons.Needle_24 },
			{ Constants.PRCategory_Stabilizers, FontIcons.Stabilizers_24 },
			{ Constants.PRCategory_StabilizerGuide, FontIcons.Stabilizers_24 }, //Stabilizer Guide category uses the same icon as Stabilizers category
		};
	}
}
