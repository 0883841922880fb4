/*
 * Holds the bindable state of one file card in a vault library view, with each property kept in a
 * backing field through SetProperty, which raises PropertyChanged only when the value differs.
 * Card identity for equality and hashing is not Id but FileId followed by ModifiedDateTime, so two
 * cards with matching values there count as equal even when their other properties differ.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EmbroideryApp.Models.Crafting;
using EmbroideryApp.Services;
using Newtonsoft.Json;
using quasaBex.Crafting.Document;
using System.Collections.Generic;

namespace EmbroideryApp.ViewModels.VaultLibrary;

public class FileCardViewModel : ObservableObject, IEquatable<FileCardViewModel>
{
	public bool IsSupported
	{
		get => _isSupported;
		set => SetProperty(ref _isSupported, value);
	}

	public int Id { get; set; }

	/// <summary>
	/// Returns false for a null argument; otherwise compares the two ComparsionId strings with
	/// ordinal string equality.
	/// </summary>
	public bool Equals(FileCardViewModel other)
	{
		if (other == null)
		{
			return false;
		}
		return ComparsionId == other.ComparsionId;
	}

	/// <summary>
	/// Plain concatenation with no separator, so FileId "12" and ModifiedDateTime "T3" give "12T3".
	/// </summary>
	public string ComparsionId => FileId + ModifiedDateTime;

	/// <summary>
	/// Hashes the same string that Equals compares, so equal cards share a hash. Keep FileId and
	/// ModifiedDateTime unchanged while a card sits in a hash-based set or dictionary, since
	/// changing either changes this value.
	/// </summary>
	public override int GetHashCode()
	{
		return ComparsionId.GetHashCode();
	}

	public string FileId
	{
		get => _fileId;
		set => SetProperty(ref _fileId, value);
	}

	public string LayersNumber
	{
		get => _layersNumber;
		set => SetProperty(ref _layersNumber, value);
	}

	public string FileSize
	{
		get => _fileSize;
		set => SetProperty(ref _fileSize, value);
	}

	public string FileName
	{
		get => _fileName;
		set => SetProperty(ref _fileName, value);
	}

	public string FolderPath
	{
		get => _folderPath;
		set => SetProperty(ref _folderPath, value);
	}

	public string HeightMm
	{
		get => _heightMm;
		set => SetProperty(ref _heightMm, value);
	}

	public string WidthMm
	{
		get => _widthMm;
		set => SetProperty(ref _widthMm, value);
	}

	public string Type
	{
		get => _type;
		set => SetProperty(ref _type, value);
	}

	public string FileType
	{
		get => _fileType;
		set => SetProperty(ref _fileType, value);
	}

	public bool IsCraftingFile
	{
		get => _isCraftingFile;
		set => SetProperty(ref _isCraftingFile, value);
	}

	/// <summary>
	/// SetProperty compares list references, so adding to or removing from the current list raises
	/// no notification; assign a new list to notify.
	/// </summary>
	public List<CraftingTechniques> Techniques
	{
		get => _techniques;
		set => SetProperty(ref _techniques, value);
	}

	public object ImageSourceOrURI
	{
		get => _imageSourceOrURI;
		set => SetProperty(ref _imageSourceOrURI, value);
	}

	public bool IsSelected
	{
		get => _isSelected;
		set => SetProperty(ref _isSelected, value);
	}

	public string Title
	{
		get => _title;
		set => SetProperty(ref _title, value);
	}

	public string ModifiedDateAsText
	{
		get => _modifiedDateAsText;
		set => SetProperty(ref _modifiedDateAsText, value);
	}

	public string ModifiedDateTime
	{
		get => _modifiedDateTime;
		set => SetProperty(ref _modifiedDateTime, value);
	}

	public string ModifiedDate
	{
		get => _modifiedDate;
		set => SetProperty(ref _modifiedDate, value);
	}

	public string DesignSymbol
	{
		get => _designSymbol;
		set => SetProperty(ref _designSymbol, value);
	}

	public Source Source
	{
		get => _source;
		set => SetProperty(ref _source, value);
	}

	private string _fileId = "";
	private string _layersNumber = "";
	private string _fileSize = "";
	private string _fileName = "";
	private string _folderPath = "";
	private bool _isSupported;
	/// <summary>
	/// _heightMm, _widthMm, _modifiedDate and _designSymbol start as null while the other string
	/// fields start empty.
	/// </summary>
	private string _heightMm;
	private string _widthMm;
	private string _type = "";
	private string _fileType = "";
	private bool _isCraftingFile;
	/// <summary>
	/// Starts as an empty list so Techniques is not null before anything is assigned.
	/// </summary>
	private List<CraftingTechniques> _techniques = new();
	private object _imageSourceOrURI;
	private bool _isSelected;
	private string _title = "";
	private string _modifiedDateAsText = "";
	private string _modifiedDateTime = "";
	private string _modifiedDate;
	private string _designSymbol;
	private Source _source;
}
