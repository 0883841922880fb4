namespace quasaBex.App.Shared.Models.Vault;

/// <summary>
/// One page of a vault file search.
/// </summary>
public class VaultSearchResponseData
{
    public List<VaultFileDetail> Results { get; set; } = new();
}

public class VaultFileDetail
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// File extension without the dot.
    /// </summary>
    public string Type { get; set; }
    public DateTime LastModified { get; set; }
    public object FileThumbnail { get; set; }
    public string ThumbnailURL { get; set; }
}

/// <summary>
/// A vault view (album) as the server sends it, and a node of the album tree built from them.
/// </summary>
public class AlbumWithTags
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string ParentViewId { get; set; }
    public bool IsSystemDefined { get; set; }
    public List<string> Tags { get; set; }
    public AlbumTypes AlbumType { get; set; }
    public List<AlbumWithTags> ChildAlbums { get; set; } = new();
}

public class AlbumResponse
{
    public List<AlbumWithTags> Views { get; set; }
}

public class VaultFileRenameResult
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public record VaultFileTypeIcon
{
    public string Icon { get; init; }
}
