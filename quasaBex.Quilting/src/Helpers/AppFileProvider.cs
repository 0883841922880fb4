using Newtonsoft.Json;
using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Helpers;

/// <summary>The app's folders: the system folder and the contents (block designs the user imported).</summary>
public class AppFileProvider
{
	public static AppFileProvider Instance { get; } = new();

	public string GetSystemFolder() => FileSystem.AppDataDirectory;

	public ContentsFolder GetContentsFolder() => new(Path.Combine(FileSystem.AppDataDirectory, "Contents"));
}

public class ContentsFolder
{
	public ContentsFolder(string path) => BlockDesigns = new BlockDesignsFolder(Path.Combine(path, "BlockDesigns"));

	public BlockDesignsFolder BlockDesigns { get; }
}

public class BlockDesignsFolder
{
	public BlockDesignsFolder(string path) => FolderPath = path;

	public string FolderPath { get; }

	/// <summary>Lets the user pick a block design file (JSON of a block) and copies it into the folder; null when none is picked.</summary>
	public async Task<QuiltBlockItem> AddFromFileAsync()
	{
		var picked = await FilePicker.Default.PickAsync();
		if (picked is null)
			return null;
		var block = JsonConvert.DeserializeObject<QuiltBlock>(await File.ReadAllTextAsync(picked.FullPath));
		Directory.CreateDirectory(FolderPath);
		File.Copy(picked.FullPath, Path.Combine(FolderPath, Path.GetFileName(picked.FullPath)), true);
		return new QuiltBlockItem { QuiltBlock = block };
	}
}
