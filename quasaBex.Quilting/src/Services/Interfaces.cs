using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;

namespace quasaBex.Quilting.Services.Interfaces;

/// <summary>Reads and writes .qpf quilt project files.</summary>
public interface IQpfParserService
{
	QuiltProjectFile Parse(string content);
	string Serialize(QuiltProjectFile file);
}

/// <summary>Builds the drawn parts of a quilt and offers the quilt templates.</summary>
public interface IQuiltLayoutService
{
	QuiltProjectData CreateProjectData(QuiltProjectFile file);
	IReadOnlyList<QuiltProjectFile> GetPresetQuilts();
}

/// <summary>The quilt files saved on this device, newest first.</summary>
public interface IRecentsService
{
	string QuiltsFolder { get; }
	Task<List<RecentQuiltItem>> GetRecentQuiltsAsync();
	Task<QuiltProjectFile> LoadAsync(string filePath);
	Task<string> SaveAsync(QuiltProjectFile file);
	Task DeleteAsync(RecentQuiltItem item);
}

/// <summary>The block designs the user can place in a quilt.</summary>
public interface IQuiltBlockDesignService
{
	IReadOnlyList<QuiltBlockItem> GetBlockDesigns();
}

/// <summary>How each block of a quilt is sewn, with the pieces to cut.</summary>
public interface IStitchingInstructionsService
{
	List<QuiltPieceDetail> GetPieceDetails(QuiltProjectData data);
}

/// <summary>The canvas menus.</summary>
public interface IMenuLayoutService
{
	List<MenuItemGroup> GetSideMenuItems();
}

public interface IQpfDataSyncService { }
public interface IFileService { }
public interface IPlatformInfoService { }
public interface IStorageService { }
public interface IScreenCaptureService { }
