/*
 * Defines the sewing assistant's data model: SQLite entities for machines and their learnings,
 * part lists, stitches and FAQs, link classes that join a machine to each of these, and plain
 * objects for views and settings. Attributes from SQLiteNetExtensions resolve the many-to-many
 * lists through the link classes. The Newtonsoft "identifier" and "step" attributes let one class
 * both read incoming JSON and map to a table. Most image properties read
 * DataCache.IsImageUpdateNeeded on each access and return either a remote UriImageSource or a
 * local file path. Machine parses its UserGuide JSON again on every read of its manual properties.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using CommunityToolkit.Maui.Views;
using SkiaSharp.Extended.UI.Controls;
using System.ComponentModel;


namespace quasaBex.SewingAssistant.Models
{
  public partial class Machine : ObservableObject
  {
    #region Database

    /// <summary>
    /// Incoming JSON carries this key as "identifier", and the link classes below refer to it
    /// through their foreign keys.
    /// </summary>
    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Manufacturer { get; set; }
    [NotNull]
    public string Description { get; set; }
    [NotNull]
    public string Image { get; set; }
    [NotNull]
    public int Selected { get; set; }
    public string ThumbnailImage { get; set; }
    public string ProductPageURL { get; set; }
    public string LearningCenter { get; set; }
    public string UserGuide { get; set; }
    public string DesignBooklet { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// The return type is object so one binding can take either a UriImageSource or a string path.
    /// The flag is checked on every read, so flipping it changes the next read, but the getter
    /// raises no PropertyChanged itself. For example, with the flag false and Image "a.png", the
    /// result is Path.Combine(SewingAssistantImageFolderPath, "a.png").
    /// </summary>
    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);
    /// <summary>
    /// Works the same way as ImagePath but uses ThumbnailImage.
    /// </summary>
    [Ignore]
    public object ThumbnailPath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.ThumbnailImage}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.ThumbnailImage);

    #endregion

    #region User Manual
    /// <summary>
    /// Deserializes UserGuide on every read and picks the entry whose LanguageCode matches the UI
    /// culture's two-letter code, falling back to "en". For example, under fr-FR with only an "en"
    /// entry, it returns that entry's FileName. It returns an empty string when UserGuide is empty
    /// or neither language is present, and malformed JSON throws from the getter.
    /// </summary>
    [Ignore]
    public string UserManual
    {
      get
      {
        if (!string.IsNullOrEmpty(UserGuide))
        {
          var userGuideInfo = JsonConvert.DeserializeObject<List<UserGuideDetails>>(UserGuide);
          var selectedInfo = userGuideInfo?.FirstOrDefault(u => u.LanguageCode == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                              ?? userGuideInfo?.FirstOrDefault(u => u.LanguageCode == "en");

          return selectedInfo != null ? selectedInfo.FileName : string.Empty;
        }
        else
        {
          return string.Empty;
        }
      }
    }
    /// <summary>
    /// Uses the same language choice as UserManual, but returns null rather than empty when nothing
    /// matches.
    /// </summary>
    [Ignore]
    public string UserManualUrl
    {
      get
      {
        if (!string.IsNullOrEmpty(UserGuide))
        {
          var userGuideInfo = JsonConvert.DeserializeObject<List<UserGuideDetails>>(UserGuide);
          var selectedInfo = userGuideInfo?.FirstOrDefault(u => u.LanguageCode == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                              ?? userGuideInfo?.FirstOrDefault(u => u.LanguageCode == "en");

          if (selectedInfo != null)
          {
            // With no Folder, the file sits at the host root. Otherwise the path is built from
            // Manufacturer, Folder and FileName, and only the "Translated Manuals" segment is
            // pre-escaped. For example, Manufacturer "M", Folder "de" and FileName "g.pdf" give
            // .../Translated%20Manuals/M/de/g.pdf.
            return string.IsNullOrEmpty(selectedInfo?.Folder)
              ? $"https://images.example/{selectedInfo?.FileName}"
              : $"https://images.example/Translated%20Manuals/{this.Manufacturer}/{selectedInfo?.Folder}/{selectedInfo?.FileName}";
          }
          else
          {
            return null;
          }
        }
        else
        {
          return null;
        }
      }
    }
    #endregion

    /// <summary>
    /// These lists are filled only by SQLiteNetExtensions child-loading calls. The type passed to
    /// each attribute names the intermediate table that holds the pairs.
    /// </summary>
    [ManyToMany(typeof(MachineAccessory))]
    public List<Accessory> Accessories { get; set; }

    [ManyToMany(typeof(MachineFabric))]
    public List<Fabric> Fabrics { get; set; }

    [ManyToMany(typeof(MachineFAQ))]
    public List<FAQ> FAQs { get; set; }

    [ManyToMany(typeof(MachineLearning))]
    public List<Learning> Learnings { get; set; }

    [ManyToMany(typeof(MachinePartList))]
    public List<PartList> MachinePartLists { get; set; }

    [ManyToMany(typeof(MachineStitch))]
    public List<Stitch> Stitches { get; set; }

    [ManyToMany(typeof(MachineTechnique))]
    public List<Technique> Techniques { get; set; }

    /// <summary>
    /// The toolkit generates a public IsActive property from this field, and that property raises
    /// PropertyChanged when set.
    /// </summary>
    [ObservableProperty]
    private bool _isActive;
  }

  /// <summary>
  /// A list of machines that carries a Manufacturer header. The base constructor copies the given
  /// machines, so later changes to the source list do not reach the group, and a null list throws.
  /// </summary>
  public class MachineGroup : List<Machine>
  {
    public string Manufacturer { get; private set; }

    public MachineGroup(string manufacturer, List<Machine> machines) : base(machines)
    {
      Manufacturer = manufacturer;
    }
  }

  /// <summary>
  /// Required members must be set in the object initializer, or the code does not compile.
  /// </summary>
  public class MachineData
  {
    public required string Manufacturer { get; set; }
    public required string ModelName { get; set; }
    public required string Description { get; set; }
    public required string Image { get; set; }
  }

  public class Learning
  {
    #region Database

    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }

    /// <summary>
    /// Stored in a column named Desc. The JSON "step" key goes to Steps instead.
    /// </summary>
    [Column("Desc")]
    public string Description { get; set; }
    [JsonProperty("step")]
    public string Steps { get; set; }
    public string Video { get; set; }
    public string Thumbnail { get; set; }
    public string Image { get; set; }
    public string HtmlImageList { get; set; }
    public string Category { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// Chooses remote or local the same way as Machine.ImagePath.
    /// </summary>
    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    [Ignore]
    public object ThumbnailPath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Thumbnail}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Thumbnail);

    #endregion

    [ManyToMany(typeof(MachineLearning))]
    public List<Machine> Machines { get; set; }

    /// <summary>
    /// Ignored by SQLite, so it is never persisted and must be set at runtime.
    /// </summary>
    [Ignore]
    public int LearnItemNumber { get; set; }

  }

  public partial class LearningDetail : ObservableObject
  {
    /// <summary>
    /// A flattened view of one machine and learning pair. Completed and IsSelected are generated
    /// observable properties, so the UI updates when they change.
    /// </summary>
    public int StepNumber { get; set; }
    public string MachineID { get; set; }
    public string LearningID { get; set; }
    public string Name { get; set; }
    public sbyte PositionStatus { get; set; }
    public string SortName { get; set; }
    [ObservableProperty]
    private bool _completed;
    [ObservableProperty]
    private bool _isSelected;

    public LearningDetail() { }
  }

  /// <summary>
  /// Besides the two foreign keys, each row carries a StepNumber, a Completed flag and a SortName
  /// for that pair. This lets the same learning have a different order and completion state on each
  /// machine.
  /// </summary>
  public class MachineLearning
  {
    
    public int StepNumber { get; set; }

    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(Learning))]
    public string LearningID { get; set; }

    public bool Completed { get; set; }
    public string SortName { get; set; }

  }

  public class PartList
  {
    #region Database

    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    /// <summary>
    /// The column name and the lower-case JSON key "steps" are stated explicitly here, unlike the
    /// "step" key used by Learning and FAQ.
    /// </summary>
    [Column("Steps")]
    [NotNull]
    [JsonProperty("steps")]
    public string Steps { get; set; }
    public string Image { get; set; }
    public string Type { get; set; }
    #endregion

    #region Source Image

    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    #endregion

    [ManyToMany(typeof(MachinePartList))]
    public List<Machine> Machines { get; set; }
  }

  public class MachinePartList
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(PartList))]
    public string PartListID { get; set; }
  }

  public partial class Part : ObservableObject
  {
    #region Database

    /// <summary>
    /// Has no primary key attribute, and an IsSelected property is generated from _isSelected for
    /// selection binding.
    /// </summary>
    [NotNull]
    public string Name { get; set; }
    public string Description { get; set; }
    public string Image { get; set; }
    public int StepNumber { get; set; }
    public string Type { get; set; }

    #endregion

    #region Source Image

    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    #endregion

    [ObservableProperty]
    private bool _isSelected;
  }

  /// <summary>
  /// Has no primary key attribute.
  /// </summary>
  public class Advanced
  {
    #region Database

    public string Name { get; set; }
    public string Description { get; set; }
    public string Image { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// Unlike the other image properties, the remote URL here is built from
    /// Constants.ImageUrlCloudFormat followed by the image name.
    /// </summary>
    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"{Constants.ImageUrlCloudFormat}{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    #endregion
  }

  /// <summary>
  /// Links a machine to an AdvancedFeature by ID.
  /// </summary>
  public class MachineAdvancedFeature
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(AdvancedFeature))]
    public string AdvancedFeatureID { get; set; }
  }

  /// <summary>
  /// Links a machine to an AdvancedTechnique by ID.
  /// </summary>
  public class MachineAdvancedTechnique
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(AdvancedTechnique))]
    public string AdvancedTechniqueID { get; set; }
  }

  public class MachineAccessory
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(Accessory))]
    public string AccessoryID { get; set; }
  }

  /// <summary>
  /// ImageSourceOrURI is typed object so it can hold either an image source or a URI string.
  /// Machine holds a plain string rather than a relation.
  /// </summary>
  public class Project : IProject
  {
    public string ID { get; set; }
    public string Name { get; set; }
    public object ImageSourceOrURI { get; set; }
    public string Machine { get; set; }
  }

  /// <summary>
  /// The ProjectID foreign key points at Project, which declares no primary key attribute.
  /// </summary>
  public class MachineProject
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(Project))]
    public string ProjectID { get; set; }
  }

  public partial class ProjectCategory : ObservableObject
  {
    public int StepNumber { get; set; }
    public string MachineID { get; set; }
    public string CategoryID { get; set; }
    public string Name { get; set; }
    public int FilteredProjectCount { get; set; }

    /// <summary>
    /// The field is public, and the toolkit also generates an IsSelected property from it. Only the
    /// generated property raises change notifications.
    /// </summary>
    [ObservableProperty]
    public bool isSelected;
  }

  /// <summary>
  /// One row per table, keyed by table name, holding the stored VersionNumber, a FileName and a
  /// LastUpdated value.
  /// </summary>
  public class TableVersion
  {
    [PrimaryKey]
    public string TableName { get; set; }
    [NotNull]
    public int VersionNumber { get; set; }
    public string FileName { get; set; }
    [NotNull]
    public long LastUpdated { get; set; }
  }

  public partial class Stitch : ObservableObject, ISewingResource
  {
    #region Database

    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }

    /// <summary>
    /// Stored in column Desc, while JSON "step" maps here into Description, not into a Steps
    /// property.
    /// </summary>
    [Column("Desc")]
    [NotNull]
    [JsonProperty("step")]
    public string Description { get; set; }
    [NotNull]
    public string Image { get; set; }
    public string Thumbnail { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// Always a local path whatever the value of DataCache.IsImageUpdateNeeded, unlike
    /// ThumbnailPath below.
    /// </summary>
    [Ignore]
    public string ImagePath => Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    /// <summary>
    /// Switches between remote and local on the flag, like the other image properties.
    /// </summary>
    [Ignore]
    public object ThumbnailPath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Thumbnail}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Thumbnail);

    #endregion

    [ManyToMany(typeof(MachineStitch))]
    public List<Machine> Machines { get; set; }

    [ObservableProperty]
    private bool _isSelected;
  }

  public class MachineStitch
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(Stitch))]
    public string StitchID { get; set; }
  }

  public class MachineFabric
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(Fabric))]
    public string FabricID { get; set; }
  }

  public class MachineTechnique
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(Technique))]
    public string TechniqueID { get; set; }
  }

  /// <summary>
  /// Links a machine to an FAQ by ID.
  /// </summary>
  public class MachineFAQ
  {
    [ForeignKey(typeof(Machine))]
    public string MachineID { get; set; }

    [ForeignKey(typeof(FAQ))]
    public string FAQID { get; set; }
  }

  public partial class FAQ : ObservableObject
  {
    #region Database

    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }
    /// <summary>
    /// The JSON "step" key is read into Steps.
    /// </summary>
    [NotNull]
    [JsonProperty("step")]
    public string Steps { get; set; }
    public string Video { get; set; }
    public string Thumbnail { get; set; }
    public string Image { get; set; }
    public int IssueNumbers { get; set; }
    public string Keywords { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// Chooses remote or local the same way as the other entities.
    /// </summary>
    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    [Ignore]
    public object ThumbnailPath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Thumbnail}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Thumbnail);

    #endregion

    [ManyToMany(typeof(MachineFAQ))]
    public List<Machine> Machines { get; set; }

    [ObservableProperty]
    private bool _isSelected;
  }

  /// <summary>
  /// Used for a new user to provide a visual on information on how the app works
  /// </summary>
  public class SewingAssistantOnboardingModel
  {
    #region Properties

    /// <summary>
    /// TitlePrimary is required, while Title defaults to empty and may be omitted.
    /// </summary>
    public required string TitlePrimary { get; set; }
    public string Title { get; set; } = string.Empty;
    public required string Description { get; set; }
    public required string Image { get; set; }

    #endregion
  }

  public class SelectionData
  {
    #region Properties
    public required string ID { get; set; }
    public required string Title { get; set; }
    public required string Description { get; set; }
    public required string Image { get; set; }

    /// <summary>
    /// The lower-case name is used as is. It is a plain auto-property, so setting it raises no
    /// change notification.
    /// </summary>
    [Ignore]
    public bool isSelected { get; set; }
    /// <summary>
    /// Unlike the entity image properties, this one carries no Ignore attribute. Its remote and
    /// local choice follows the same flag.
    /// </summary>
    public object ImagePath => DataCache.IsImageUpdateNeeded
    ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
    : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    #endregion
  }

  public class ProjectDetails
  {
    #region Properties

    public string Video { get; set; }
    public string Steps { get; set; }

    #endregion
  }

  public class SupportRequest
  {
    public string Email { get; set; }
    public string Message { get; set; }
    public string Name { get; set; }
    public string Phone { get; set; }
    public string SupportEmail { get; set; }
  }

  public class AppCarouselItem
  {
    #region Relative Image location, From the Wwwroot/images/appCarouselImages folder
    public string Image { get; set; }
    #endregion
  }

  public class LearningData
  {
    public required string Title { get; set; }
    public required int Index { get; set; }
  }

  public class SewingInstruction
  {
    public required int InstructionIndex { get; set; }
    public required string Instruction { get; set; }
  }

  public class AppTutorial
  {
    public required string FileName { get; set; }
  }

  public class AppConfiguration
  {
    public required string Build { get; set; }
    public required string Version { get; set; }
  }

  public class MachineNewUserVisibility
  {
    public required string Id { get; set; }
    public required bool IsVisible { get; set; }
  }

  public class ContactData
  {
    public required string Title { get; set; }
    public required string Number { get; set; }
    public required string Mode { get; set; }
  }

  public class LearningCenterModel
  {
    public required string Title { get; set; }
    public required string Image { get; set; }
    public required string Icon { get; set; }
  }

  public class MachineTutorial 
  {
    /// <summary>
    /// Both values default to empty strings, so they are never null unless set to null.
    /// </summary>
    public string ThumbnailUrl { get; set; } = string.Empty;
    public string Caption { get; set; } = string.Empty;
  }

  public class SewingData
  {
    public required string Type { get; set; }
    public required string Value { get; set; }
    public required string Image { get; set; }
    /// <summary>
    /// Returns a remote UriImageSource or a local path, depending on DataCache.IsImageUpdateNeeded
    /// at the time of each read.
    /// </summary>
    public object ImagePath => DataCache.IsImageUpdateNeeded
    ? new UriImageSource { Uri = new Uri($"https://images.example/{this.Image}") }
    : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);
  }

  public class MachineAction
  {
    public required string Action { get; set; }
    public required string Image { get; set; }
  }

  public class Step
  {
    public string Name { get; set; }
    public string Remarks { get; set; }
  }
}
