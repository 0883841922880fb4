using System.Collections.Generic;
using System.Linq;

namespace JOSReader
{
    /// <summary>
    /// A string value for a setting, and the attribute that name needs
    /// </summary>
    public interface ISewableSetting
    {
        /// <summary>
        /// Whether the setting was located in a setting tag
        /// </summary>
        bool LocatedInSettingTag { get; }
        /// <summary>
        /// The key name (as specified)
        /// </summary>
        string? Key { get; }
        /// <summary>
        /// The value being set
        /// </summary>
        string? Value { get; }
    }
    /// <summary>
    /// How to handle this sewable
    /// </summary>
    public interface ISewable
    {
        /// <summary>
        /// Identifier of this sewable
        /// </summary>
        string? Id { get; }
        /// <summary>
        /// How the designer stated it should be used (may be little reason to use this)
        /// </summary>
        string? LoadType { get; }
        /// <summary>
        /// The enum value, if recognized
        /// </summary>
        ELoadType? LoadTypeEnum { get; }
        /// <summary>
        /// The file containing an icon representing this step
        /// </summary>
        string? IconSource { get; }
        /// <summary>
        /// The file containing this sewable
        /// </summary>
        string? SewableSource { get; }
        /// <summary>
        /// The type of sewable
        /// </summary>
        PresentableKind? SewableKind { get; }
        /// <summary>
        /// The set of values this sewable needs to be loaded: key-value pairs
        /// </summary>
        ICollection<ISewableSetting>? Settings { get; }
        /// <summary>
        /// How the authors describe how the item should be loaded
        /// </summary>
        public enum ELoadType
        {
            /// <summary>
            /// Used to replace the current file completely
            /// </summary>
            embroideryEdit_clearAndLoad,
            /// <summary>
            /// Insert into the existing file
            /// </summary>
            currentEditor_insert,
            /// <summary>
            /// Load directly into SewMode
            /// </summary>
            sewMode_load,
            Overwrite = embroideryEdit_clearAndLoad,
            Additive = currentEditor_insert,
            MoveAfter = sewMode_load
        }
        /// <summary>
        /// Types of sewable supported by different supported machines.
        /// </summary>
        public enum PresentableKind
        {
            /// <summary>
            /// The .spx
            /// </summary>
            spx,
            /// <summary>
            /// The .sh7
            /// </summary>
            sh7,
            /// <summary>
            /// The .vp3
            /// </summary>
            vp3,
            Video = spx,
            Image = sh7,
            PopupHelp = vp3
        }
    }
    /// <summary>
    /// Information about what a step contains, references and text
    /// </summary>
    public interface IStepInformation
    {
        /// <summary>
        /// Linkable identifier, sometimes empty
        /// </summary>
        string PresentableID { get; }
        /// <summary>
        /// Linkable identifier, sometimes empty
        /// </summary>
        string SewableID { get; }
        /// <summary>
        /// 1..number of steps, usually (sometimes empty and non-contributing)
        /// </summary>
        int StepIndex { get; }
        /// <summary>
        /// From the tutorial, how to cut animation before and after this step
        /// </summary>
        int? animation_start_second { get; }
        /// <summary>
        /// From the tutorial, how to cut animation before and after this step
        /// </summary>
        int? animation_stop_second { get; }
        /// <summary>
        /// Header text for the presentation module.
        /// </summary>
        string Heading { get; }
        /// <summary>
        /// Step's text as HTML markup
        /// </summary>
        string BodyHtml { get; }
        /// <summary>
        /// The references, as loadable file URIs (sometimes file names) and intended type.
        /// </summary>
        ICollection<(string File, StepResourcePresentableType PresentableType, StepResourceSubType ResourceType)> Resources { get; }
        /// <summary>
        /// Extra data per step that can come from the sewing machine
        /// </summary>
        ISewable Sewable { get; }
    }
    /// <summary>
    /// The type of a step's presentable resource
    /// </summary>
    public enum StepResourcePresentableType { 
        /// <summary>
        /// Video files
        /// </summary>
        video,
        /// <summary>
        /// Images such as png
        /// </summary>
        image,
    }
    /// <summary>
    /// The kind of a step's resource file
    /// </summary>
    public enum StepResourceSubType
    {
        /// <summary>
        /// The presentable file itself
        /// </summary>
        presentable_file,
        /// <summary>
        /// Symbolic small icon equivalent
        /// </summary>
        icon_file,
        /// <summary>
        /// A Vimeo video
        /// </summary>
        vimeo_video,
        /// <summary>
        /// A Vimeo player
        /// </summary>
        vimeo_player,
        /// <summary>
        /// A partial Vimeo player
        /// </summary>
        vimeo_player_partial,
    }
    /// <summary>
    /// Provides the contents of the files contained in a .zip file.
    /// </summary>
    public interface IJOSContentsProvider
    {
        /// <summary>
        /// finds the definition file 'root.xml'
        /// </summary>
        byte[] GetStreamOnRootXml();
        /// <summary>
        /// finds a definition file by name.
        /// </summary>
        /// <param name="name">The name of the item</param>
        byte[] GetStreamNamedItem(string name);
    }
    /// <summary>
    /// Creates contents providers for a location.
    /// </summary>
    public interface IJOSContentsProviderFactory
    {
        /// <summary>
        /// Creates the contents provider for the given location
        /// </summary>
        /// <param name="location">The location of the contents</param>
        IJOSContentsProvider Create(string location);
    }
}
