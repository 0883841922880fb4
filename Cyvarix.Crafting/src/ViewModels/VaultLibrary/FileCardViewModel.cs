/*
 * Holds the display and identity data for one file card as bindable properties, each raising
 * change notification through ObservableObject.SetProperty when a new value differs from the old
 * one. Two cards count as equal when their FileId and ModifiedDateTime strings, joined, match. The
 * same file at the same modification time therefore compares equal even if other fields differ,
 * and GetHashCode uses the same key, so cards behave consistently in hash sets and as dictionary
 * keys.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace Cyvarix.Crafting.ViewModels.VaultLibrary
{
    public class FileCardViewModel : ObservableObject, IEquatable<FileCardViewModel>
    {
        private string _fileId = "";
        private string _layersNumber = "";
        private string _fileSize = "";
        private string _fileName = "";
        private string _folderPath = "";
        private bool _isSupported;
        private string _heightMm;
        private string _widthMm;
        private string _type = "";
        private string _fileType = "";
        private bool _isCraftingFile = false;
        /// <summary>
        /// Starts as an empty list, so Techniques is non-null until a caller assigns null;
        /// SetProperty compares by reference, so adding items to the existing list raises no
        /// property change.
        /// </summary>
        private List<CraftingTechniques> _techniques = new List<CraftingTechniques>();
        private object _imageSourceOrURI;
        private bool _isSelected;
        private string _title = "";
        private string _modifiedDateAsText = "";
        private string _modifiedDateTime = "";
        private string _modifiedDate;
        private string _designSymbol;
        private Source _source;

        public bool IsSupported { get => _isSupported; set => SetProperty(ref _isSupported, value); }

        /// <summary>
        /// Id is a plain auto-property: setting it raises no change notification and it plays no
        /// part in equality.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// A null argument gives false; otherwise only ComparsionId is compared, so IsSelected,
        /// Title, Source and every other field are ignored.
        /// </summary>
        public bool Equals(FileCardViewModel other)
        {
            if (other is null)
                return false;

            return ComparsionId == other.ComparsionId;
        }

        /// <summary>
        /// Concatenates the two strings with no separator, e.g. FileId "A1" and ModifiedDateTime
        /// "X9" give "A1X9"; string concatenation treats a null part as empty.
        /// </summary>
        public string ComparsionId => FileId + ModifiedDateTime;


        /// <summary>
        /// Hashes the same key that Equals compares, so equal cards always produce equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            return ComparsionId.GetHashCode();
        }


        public string FileId { get => _fileId; set => SetProperty(ref _fileId, value); }

        public string LayersNumber { get => _layersNumber; set => SetProperty(ref _layersNumber, value); }

        public string FileSize { get => _fileSize; set => SetProperty(ref _fileSize, value); }

        public string FileName { get => _fileName; set => SetProperty(ref _fileName, value); }

        public string FolderPath { get => _folderPath; set => SetProperty(ref _folderPath, value); }

        public string HeightMm { get => _heightMm; set => SetProperty(ref _heightMm, value); }

        public string WidthMm { get => _widthMm; set => SetProperty(ref _widthMm, value); }

        public string Type { get => _type; set => SetProperty(ref _type, value); }

        public string FileType { get => _fileType; set => SetProperty(ref _fileType, value); }

        public bool IsCraftingFile { get => _isCraftingFile; set => SetProperty(ref _isCraftingFile, value); }

        public List<CraftingTechniques> Techniques { get => _techniques; set => SetProperty(ref _techniques, value); }

        public object ImageSourceOrURI { get => _imageSourceOrURI; set => SetProperty(ref _imageSourceOrURI, value); }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public string ModifiedDateAsText { get => _modifiedDateAsText; set => SetProperty(ref _modifiedDateAsText, value); }

        public string ModifiedDateTime { get => _modifiedDateTime; set => SetProperty(ref _modifiedDateTime, value); }

        public string ModifiedDate { get => _modifiedDate; set => SetProperty(ref _modifiedDate, value); }

        public string DesignSymbol { get => _designSymbol; set => SetProperty(ref _designSymbol, value); }

        public Source Source { get => _source; set => SetProperty(ref _source, value); }
    }
}
