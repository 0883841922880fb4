using System;
using System.Collections.Generic;

namespace Cyvarix.Crafting.Models.Vault;

// Vault server JSON (Vault2API deserialises these with Newtonsoft; names as the server sends them).

/// <summary>
/// One page of a files/search answer.
/// </summary>
public class VaultSearchResult
{
    public List<FileDetails> results { get; set; } = new();
    public int totalCount { get; set; }
}

/// <summary>
/// A vault file; the recent files service also fills the local path and synchronisation fields.
/// </summary>
public class FileDetails
{
    public string id { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public long size { get; set; }
    public DateTime lastModified { get; set; }
    public DateTime? lastSynchronized { get; set; }
    public double heightInMm { get; set; }
    public double widthInMm { get; set; }
    public List<string> techniques { get; set; }
    public object fileThumbnail { get; set; }
    public string ThumbnailURL { get; set; }
    public string uploadResultId { get; set; }
    public string FilePath { get; set; }
    public string FolderPath { get; set; }
    public string FileName { get; set; }
    public string FileType { get; set; }
}

public class AlbumWithTags
{
    public string id { get; set; }
    public string name { get; set; }
    public string parentViewId { get; set; }
    public bool isSystemDefined { get; set; }
    public List<string> tags { get; set; }
    public AlbumTypes AlbumType { get; set; }
    public List<AlbumWithTags> ChildAlbums { get; set; } = new();
    // State of the album in the vault's left panel.
    public bool IsDefaultTitleItem { get; set; }
    public bool IsSelected { get; set; }
    public bool IsExpanded { get; set; }
}

public class AlbumResponse
{
    public List<AlbumWithTags> Views { get; set; }
}

public class VaultFileRenameResult
{
    public string id { get; set; }
    public string name { get; set; }
}
