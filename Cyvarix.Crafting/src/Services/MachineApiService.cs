/*
 * Data contracts that a DataContract serializer maps to and from hyphenated wire names, so
 * renaming a property keeps the wire format, but editing a Name breaks it. A folder listing
 * arrives nested as file-area, content, folders, folder. A folder-creation reply carries a single
 * folder under that same folder key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cyvarix.Crafting.Services
{
    [DataContract]
    public class AddFileResult
    {
        [DataMember(Name = "error-message")]
        public string ErrorMessage { get; set; }

        [DataMember(Name = "meta-version")]
        public long MetaVersion { get; set; }

        [DataMember(Name = "operation-status")]
        public long OperationStatus { get; set; }

        [DataMember(Name = "sequence-number")]
        public long SequenceNumber { get; set; }
    }

    [DataContract]
    public class FileAreaMessage
    {
        [DataMember(Name = "file-area")]
        public FileArea FileArea { get; set; }
    }

    [DataContract]
    public class FileArea
    {
        [DataMember(Name = "content")]
        public FileAreaContent Content { get; set; }
    }
    
    [DataContract]
    public class FileAreaContent
    {
        [DataMember(Name = "folders")]
        public FileAreaFolders Folders { get; set; }
    }

    [DataContract]
    public class FileAreaFolders
    {
        /// <summary>
        /// The singular key and property name hold the whole list of folders.
        /// </summary>
        [DataMember(Name = "folder")]
        public List<FileAreaFolder> Folder { get; set; }
    }


    [DataContract]
    public class CreateFolderResponse
    {
        [DataMember(Name = "folder")]
        public FileAreaFolder Folder { get; set; }
    }
}
