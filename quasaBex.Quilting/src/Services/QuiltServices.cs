using Newtonsoft.Json;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Models.SendToCrafting;
using quasaBex.Quilting.Services.Interfaces;
using SkiaSharp;

namespace quasaBex.Quilting.Services;

public class QpfParserService : IQpfParserService
{
	/// <summary>
	/// Files written by Serialize read back through this Parse.
	/// </summary>
	public QuiltProjectFile Parse(string content) => JsonConvert.DeserializeObject<QuiltProjectFile>(content);

	public string Serialize(QuiltProjectFile file) => JsonConvert.SerializeObject(file, Formatting.Indented);
}

public class QuiltLayoutService : IQuiltLayoutService
{
	/// <summary>
	/// Builds the drawable areas with IDs from 1 in a fixed order: blocks row by row, then vertical
	/// sashing, then horizontal sashing, then the four borders. Selection is carried across
	/// rebuilds by these IDs. This method also adds missing placements to file.Blocks.
	/// </summary>
	public QuiltProjectData CreateProjectData(QuiltProjectFile file)
	{
		var layout = file.Layout;
		var data = new QuiltProjectData { ProjectFile = file, ProjectLayout = layout };
		// A hidden border or sashing counts as width 0, so the blocks close up.
		float border = layout.ShowBorder ? (float)layout.BorderWidth : 0, sashing = layout.ShowSashing ? (float)layout.SashingWidth : 0;
		float block = (float)layout.BlockSize, width = (float)layout.Width, height = (float)layout.Height;
		int id = 0;
		// The design is looked up by placement.BlockId. When no design matches, Block is null, and
		// GetPieceDetails skips that area.
		void Add(QuiltAreaItemType type, SKRect rect, Fabric fabric, QuiltBlockPlacement placement = null) =>
			data.QuiltAreas.Add(new QuiltArea { ID = ++id, Type = type, Rect = rect, Fabric = fabric, Placement = placement,
				Block = placement is null ? null : file.BlockDesigns.FirstOrDefault(b => b.QuiltBlock?.Id == placement.BlockId) });

		for (int row = 0; row < layout.Rows; row++)
			for (int column = 0; column < layout.Columns; column++)
			{
				// Existing placements are kept. A missing one is added to the file with the first
				// design's id, or null when there are no designs.
				var placement = file.Blocks.FirstOrDefault(b => b.Row == row && b.Column == column);
				if (placement is null)
					file.Blocks.Add(placement = new QuiltBlockPlacement { Row = row, Column = column, BlockId = file.BlockDesigns.FirstOrDefault()?.QuiltBlock?.Id });
				// Example with border 3, block 10 and sashing 2: column 2 starts at x = 3 + 2 * 12
				// = 27.
				float x = border + column * (block + sashing), y = border + row * (block + sashing);
				Add(QuiltAreaItemType.Block, new SKRect(x, y, x + block, y + block), placement.Fabric ?? file.Fabric, placement);
			}
		if (sashing > 0)
		{
			for (int column = 1; column < layout.Columns; column++)
			{
				// A vertical strip sits in the gap before its column and spans the inner height.
				// With the numbers above, column 1 gives x = 3 + 12 - 2 = 13 to 15.
				float x = border + column * (block + sashing) - sashing;
				Add(QuiltAreaItemType.Sashing, new SKRect(x, border, x + sashing, height - border), file.SashingFabric);
			}
			// Horizontal strips run between the vertical ones, so no two strips overlap.
			for (int row = 1; row < layout.Rows; row++)
				for (int column = 0; column < layout.Columns; column++)
				{
					// A strip as wide as a block lies in the gap above its row.
					float x = border + column * (block + sashing), y = border + row * (block + sashing) - sashing;
					Add(QuiltAreaItemType.Sashing, new SKRect(x, y, x + block, y + sashing), file.SashingFabric);
				}
		}
		if (border > 0)
		{
			// The top and bottom strips span the full width, so they own the corners. The side
			// strips fit between them.
			Add(QuiltAreaItemType.Border, new SKRect(0, 0, width, border), file.BorderFabric);
			Add(QuiltAreaItemType.Border, new SKRect(0, height - border, width, height), file.BorderFabric);
			Add(QuiltAreaItemType.Border, new SKRect(0, border, border, height - border), file.BorderFabric);
			Add(QuiltAreaItemType.Border, new SKRect(width - border, border, width, height - border), file.BorderFabric);
		}
		return data;
	}

	/// <summary>
	/// Arguments are name, columns, rows, block size, sashing shown and border shown. Widths and
	/// fabrics keep the QuiltLayout defaults.
	/// </summary>
	public IReadOnlyList<QuiltProjectFile> GetPresetQuilts() =>
	[
		Preset("Baby quilt", 3, 4, 10, false, true),
		Preset("Lap quilt", 5, 6, 10, true, true),
		Preset("Twin quilt", 6, 8, 12, true, true),
	];

	static QuiltProjectFile Preset(string name, int columns, int rows, double blockSize, bool sashing, bool border) => new()
	{
		Header = new QuiltProjectHeader { ProjectName = name, MeasurementUnits = MeasurementUnits.Inch },
		Layout = new QuiltLayout { Name = name, Columns = columns, Rows = rows, BlockSize = blockSize, ShowSashing = sashing, ShowBorder = border },
	};
}

public class RecentsService : IRecentsService
{
	private readonly IQpfParserService _parser;

	public RecentsService(IQpfParserService parser) => _parser = parser;

	public string QuiltsFolder => Path.Combine(FileSystem.AppDataDirectory, "Quilts");

	public async Task<List<RecentQuiltItem>> GetRecentQuiltsAsync()
	{
		var items = new List<RecentQuiltItem>();
		if (!Directory.Exists(QuiltsFolder))
			return items;
		// Only the top folder is searched. A file that fails to read or parse ends the whole
		// listing with its exception.
		foreach (var path in Directory.GetFiles(QuiltsFolder, "*.qpf"))
		{
			var file = await LoadAsync(path);
			items.Add(new RecentQuiltItem
			{
				FilePath = path, ProjectName = file.Header.ProjectName, ImageSource = file.Header.Thumbnail, SaveDate = file.Header.SaveDate,
				Width = file.Layout.Width, Height = file.Layout.Height, MeasurementUnits = file.Header.MeasurementUnits,
			});
		}
		// Newest save first.
		return items.OrderByDescending(i => i.SaveDate).ToList();
	}

	/// <summary>
	/// ConfigureAwait(false) lets Parse finish off the UI thread. GetData blocks on this task with
	/// GetResult, so the continuation must not wait for that thread.
	/// </summary>
	public async Task<QuiltProjectFile> LoadAsync(string filePath) => _parser.Parse(await File.ReadAllTextAsync(filePath).ConfigureAwait(false));

	public async Task<string> SaveAsync(QuiltProjectFile file)
	{
		Directory.CreateDirectory(QuiltsFolder);
		// The date is set before serializing so the stored file carries it for the recents
		// ordering.
		file.Header.SaveDate = DateTime.Now;
		// The file is named after the project, so two projects with one name share one file and
		// the later save replaces the earlier one.
		var path = Path.Combine(QuiltsFolder, $"{file.Header.ProjectName}.qpf");
		await File.WriteAllTextAsync(path, _parser.Serialize(file));
		return path;
	}

	public Task DeleteAsync(RecentQuiltItem item)
	{
		// A file that is already gone raises no error.
		File.Delete(item.FilePath);
		return Task.CompletedTask;
	}
}

public class QuiltBlockDesignService : IQuiltBlockDesignService
{
	/// <summary>
	/// Patch points lie in the unit square from 0 to 1 and are scaled to the block size later. The
	/// half-square triangle splits along the diagonal from (1,0) to (0,1). The four patch uses the
	/// quarters.
	/// </summary>
	public IReadOnlyList<QuiltBlockItem> GetBlockDesigns() =>
	[
		Block("plain", "Plain square", (PatchShape.Rectangle, "#E0E0E0", [new(0, 0), new(1, 0), new(1, 1), new(0, 1)])),
		Block("hst", "Half-square triangle", (PatchShape.Triangle, "#C62828", [new(0, 0), new(1, 0), new(0, 1)]), (PatchShape.Triangle, "#FFFFFF", [new(1, 0), new(1, 1), new(0, 1)])),
		Block("four-patch", "Four patch",
			(PatchShape.Rectangle, "#1565C0", [new(0, 0), new(.5f, 0), new(.5f, .5f), new(0, .5f)]), (PatchShape.Rectangle, "#FFFFFF", [new(.5f, 0), new(1, 0), new(1, .5f), new(.5f, .5f)]),
			(PatchShape.Rectangle, "#FFFFFF", [new(0, .5f), new(.5f, .5f), new(.5f, 1), new(0, 1)]), (PatchShape.Rectangle, "#1565C0", [new(.5f, .5f), new(1, .5f), new(1, 1), new(.5f, 1)])),
	];

	/// <summary>
	/// Patches are named by their order from 1, for example "Four patch 1" to "Four patch 4".
	/// </summary>
	static QuiltBlockItem Block(string id, string name, params (PatchShape shape, string color, SKPoint[] points)[] patches) => new()
	{
		QuiltBlock = new QuiltBlock { Id = id, Name = name, Patches = patches.Select((p, i) => new QuiltPatch { Name = $"{name} {i + 1}", Shape = p.shape, Color = p.color, Points = [.. p.points] }).ToList() },
	};
}

public class StitchingInstructionsService : IStitchingInstructionsService
{
	/// <summary>One entry per block design (with how many blocks use it), one for the sashing and one for the border.</summary>
	public List<QuiltPieceDetail> GetPieceDetails(QuiltProjectData data)
	{
		var details = new List<QuiltPieceDetail>();
		// Only blocks with a found design are listed, grouped by design id. All blocks in a layout
		// share one size, so the first block's rect stands for the group.
		foreach (var group in data.QuiltAreas.Where(a => a.Type == QuiltAreaItemType.Block && a.Block != null).GroupBy(a => a.Block.QuiltBlock.Id))
		{
			var area = group.First();
			float size = area.Rect.Width;
			details.Add(new QuiltPieceDetail
			{
				QuiltAreaType = QuiltAreaItemType.Block, BlockInstace = group.Count(), BlockWidth = size, BlockHeight = size,
				StitchingInstruction = new StitchingInstruction { Instruction = new Instruction { Title = area.Block.QuiltBlock.Name }, Picture = BlockSvg(area.Block) },
				Patches = area.Block.QuiltBlock.Patches.Select(p => Patches(QuiltAreaItemType.Block, p.Shape, p.Points.Select(pt => new SKPoint(pt.X * size, pt.Y * size)).ToList(),
					new Fabric { Name = p.Name, Color = p.Color }, group.Count())).ToList(),
			});
		}
		// Sashing and border each get one entry, which is left out when there are no strips.
		foreach (var type in new[] { QuiltAreaItemType.Sashing, QuiltAreaItemType.Border })
		{
			var strips = data.QuiltAreas.Where(a => a.Type == type).ToList();
			if (strips.Count == 0)
				continue;
			details.Add(new QuiltPieceDetail
			{
				QuiltAreaType = type, BlockInstace = strips.Count, BlockWidth = strips.Max(s => s.Rect.Width), BlockHeight = strips.Max(s => s.Rect.Height),
				StitchingInstruction = new StitchingInstruction { Instruction = new Instruction { Title = type.ToString() } },
				Patches = strips.GroupBy(s => (s.Rect.Width, s.Rect.Height)).Select(g => Patches(type, PatchShape.Rectangle,
					[new(0, 0), new(g.Key.Width, 0), new(g.Key.Width, g.Key.Height), new(0, g.Key.Height)], g.First().Fabric, g.Count())).ToList(),
			});
		}
		return details;
	}

	/// <summary>
	/// Width and Height are the bounding box of the points. An empty point list would make Max
	/// throw.
	/// </summary>
	static QuiltPatches Patches(QuiltAreaItemType type, PatchShape shape, List<SKPoint> points, Fabric fabric, int count) => new()
	{
		Count = count,
		FabricYardage = new FabricYardage { Shape = new PieceGeometry { QuiltAreaType = type, Type = shape, Points = points, Fabric = fabric,
			Width = points.Max(p => p.X) - points.Min(p => p.X), Height = points.Max(p => p.Y) - points.Min(p => p.Y) } },
	};

	/// <summary>
	/// The 100 by 100 viewBox takes unit points times 100. Invariant formatting keeps the decimal
	/// point, because a comma from another culture would break the points list.
	/// </summary>
	static string BlockSvg(QuiltBlockItem block) =>
		"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" width=\"100\" height=\"100\">" +
		string.Concat(block.QuiltBlock.Patches.Select(p => $"<polygon points=\"{string.Join(" ", p.Points.Select(pt => FormattableString.Invariant($"{pt.X * 100},{pt.Y * 100}")))}\" fill=\"{p.Color}\" stroke=\"#636363\"/>")) +
		"</svg>";
}

public class MenuLayoutService : IMenuLayoutService
{
	/// <summary>
	/// The order matters: LeftMenuGroups puts the first two items (Home, Save) in their own group.
	/// </summary>
	public List<MenuItemGroup> GetSideMenuItems() =>
	[
		new() { IconParameter = MenuButtons.Home, ToolTipText = "Home" },
		new() { IconParameter = MenuButtons.Save, ToolTipText = "Save" },
		new() { IconParameter = MenuButtons.Templates, ToolTipText = "Templates" },
		new() { IconParameter = MenuButtons.BlockDesign, ToolTipText = "Block designs" },
		new() { IconParameter = MenuButtons.Fabrics, ToolTipText = "Fabric stash" },
		new() { IconParameter = MenuButtons.MultipleSelect, ToolTipText = "Multiple select" },
		new() { IconParameter = MenuButtons.ZoomFlyout, ToolTipText = "Zoom", HasFlyout = true,
			SubMenuItems = [new() { IconParameter = MenuButtons.ZoomRect, ToolTipText = "Zoom to rectangle" }, new() { IconParameter = MenuButtons.SelectRect, ToolTipText = "Select rectangle" }] },
		new() { IconParameter = MenuButtons.Help, ToolTipText = "Help" },
	];
}

public class QpfDataSyncService : IQpfDataSyncService { }
public class FileService : IFileService { }
public class PlatformInfoService : IPlatformInfoService { }
public class StorageService : IStorageService { }
public class ScreenCaptureService : IScreenCaptureService { }
