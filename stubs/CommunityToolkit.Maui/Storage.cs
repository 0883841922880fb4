// Stand-in for CommunityToolkit.Maui.Storage: with no save dialog, FileSaver writes the stream into the
// folder it is given, or into "Saved" under the app data folder.
namespace CommunityToolkit.Maui.Storage
{
	public record FileSaverResult(string? FilePath, Exception? Exception)
	{
		public bool IsSuccessful => Exception is null;
		public void EnsureSuccess() { if (Exception is not null) throw Exception; }
	}

	public interface IFileSaver
	{
		Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default);
		Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
	}

	public class FileSaver : IFileSaver
	{
		public static IFileSaver Default { get; } = new FileSaver();

		public async Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default)
		{
			try
			{
				Directory.CreateDirectory(initialPath);
				var path = Path.Combine(initialPath, Path.GetFileName(fileName));
				await using (var file = File.Create(path)) await stream.CopyToAsync(file, cancellationToken);
				return new FileSaverResult(path, null);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				return new FileSaverResult(null, ex);
			}
		}

		public Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
		{
			string folder;
			try { folder = Path.Combine(FileSystem.Current.AppDataDirectory, "Saved"); }
			catch (Exception ex) { return Task.FromResult(new FileSaverResult(null, ex)); }
			return SaveAsync(folder, fileName, stream, cancellationToken);
		}
	}
}
