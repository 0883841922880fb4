/*
 * Opens a stream on a project's JOS file, either from cache or by download.
 */
namespace quasaBex.ProjectReader.Interfaces
{
	public interface IProjectJOSProvider
	{
		/// <summary>
		/// FAILED is 0, so a default value of this enum reads as failure.
		/// </summary>
		public enum Result
		{
			cannotGetJOS = 0,
			streamFromCache = 1,
			streamFromDownload = 2,
			FAILED = cannotGetJOS,
			ALREADY_CACHED = streamFromCache,
			FROM_CLOUD = streamFromDownload,
		}

		/// <summary>
		/// When the cache-only flag is set, the result can only be a cache hit or a failure.
		/// </summary>
		Task<(Result result, System.IO.Stream? josStream)> GetStreamOnJOSFile(string projectID, bool onlyAllowAccessFromCache);
		void ClearCache();
		bool IsMachineValid(string machineID);
	}
}
