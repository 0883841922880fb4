using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models.Quilt;
using SkiaSharp;

namespace quasaBex.Quilting.Models;

public enum MeasurementUnits { Inch, Centimeter, Millimeter }

/// <summary>Sent by a DimensionsCard when its value changed.</summary>
public class DimensionChangedArgument
{
	public bool IsEntryEdited { get; set; }
	public bool IsOutSideLimit { get; set; }
}

public class QuiltProjectHeader
{
	public string ProjectName { get; set; }
	public MeasurementUnits MeasurementUnits { get; set; }
	public DateTime SaveDate { get; set; }
	/// <summary>PNG snapshot of the quilt, base64.</summary>
	public string Thumbnail { get; set; }
}

/// <summary>Construction of a quilt: a grid of blocks, optional sashing between them and a border around.</summary>
public class QuiltLayout
{
	public string Name { get; set; }
	public int Columns { get; set; } = 3;
	public int Rows { get; set; } = 3;
	public double BlockSize { get; set; } = 10;
	public bool ShowSashing { get; set; }
	public double SashingWidth { get; set; } = 1;
	public bool ShowBorder { get; set; }
	public double BorderWidth { get; set; } = 2;

	public double Width => Columns * BlockSize + Math.Max(0, Columns - 1) * Sashing + 2 * BorderSize;
	public double Height => Rows * BlockSize + Math.Max(0, Rows - 1) * Sashing + 2 * BorderSize;
	public Size Dimensions => new(Width, Height);
	double Sashing => ShowSashing ? SashingWidth : 0;
	double BorderSize => ShowBorder ? BorderWidth : 0;

	public QuiltLayout Clone() => (QuiltLayout)MemberwiseClone();
}

/// <summary>One block position of the quilt: which design it shows and how it is turned.</summary>
public class QuiltBlockPlacement
{
	public int Row { get; set; }
	public int Column { get; set; }
	public string BlockId { get; set; }
	public int Rotation { get; set; }
	public bool FlipHorizontal { get; set; }
	public bool FlipVertical { get; set; }
	public Fabric Fabric { get; set; }
}

/// <summary>The content of a .qpf quilt project file.</summary>
public class QuiltProjectFile
{
	public QuiltProjectHeader Header { get; set; } = new();
	public QuiltLayout Layout { get; set; } = new();
	public List<QuiltBlockItem> BlockDesigns { get; set; } = [];
	public List<QuiltBlockPlacement> Blocks { get; set; } = [];
	public Fabric Fabric { get; set; }
	public Fabric SashingFabric { get; set; }
	public Fabric BorderFabric { get; set; }
}

/// <summary>A piece of a block design, in block units (0..1 both ways).</summary>
public class QuiltPatch
{
	public string Name { get; set; }
	public PatchShape Shape { get; set; }
	public List<SKPoint> Points { get; set; } = [];
	public string Color { get; set; }
}

public class QuiltBlock
{
	public string Id { get; set; }
	public string Name { get; set; }
	public List<QuiltPatch> Patches { get; set; } = [];
}

/// <summary>A block design as listed to the user.</summary>
public partial class QuiltBlockItem : ObservableObject
{
	public QuiltBlock QuiltBlock { get; set; }
	public string BlockImg { get; set; }

	[ObservableProperty]
	private bool _isItemSelected;

	[ObservableProperty]
	private bool _isHovered;
}

/// <summary>A drawn part of the quilt: a block, a sashing strip or a border strip, in quilt units.</summary>
public class QuiltArea
{
	public int ID { get; set; }
	public QuiltAreaItemType Type { get; set; }
	public SKRect Rect { get; set; }
	public QuiltBlockPlacement Placement { get; set; }
	public QuiltBlockItem Block { get; set; }
	public Fabric Fabric { get; set; }
}

public struct QuiltTouchArea
{
	public SKPoint Start;
	public SKPoint End;
}

public class QuiltAreaItem
{
	public QuiltArea QuiltArea { get; set; }
	public QuiltTouchArea TouchArea => new() { Start = new(QuiltArea.Rect.Left, QuiltArea.Rect.Top), End = new(QuiltArea.Rect.Right, QuiltArea.Rect.Bottom) };
}

/// <summary>The quilt as drawn on the canvas.</summary>
public class QuiltProjectData
{
	public QuiltProjectFile ProjectFile { get; set; }
	public QuiltLayout ProjectLayout { get; set; }
	public List<QuiltArea> QuiltAreas { get; set; } = [];
}

/// <summary>A quilt file listed on the home page.</summary>
public partial class RecentQuiltItem : ObservableObject
{
	public string FilePath { get; set; }
	public string QuiltFileName => Path.GetFileNameWithoutExtension(FilePath);
	public string ProjectName { get; set; }
	public string ImageSource { get; set; }
	public double Width { get; set; }
	public double Height { get; set; }
	public MeasurementUnits MeasurementUnits { get; set; }
	public DateTime SaveDate { get; set; }

	[ObservableProperty]
	private bool _isSelected;

	[ObservableProperty]
	private bool _isHovered;
}

/// <summary>A quilt template ("pre-quilt").</summary>
public partial class PresetQuiltModel : ObservableObject
{
	public string QuiltName { get; set; }
	public ImageSource ImgSource { get; set; }
	public QuiltProjectFile QuiltProjectFile { get; set; }
	public double Width => QuiltProjectFile.Layout.Width;
	public double Height => QuiltProjectFile.Layout.Height;

	[ObservableProperty]
	private bool _isSelectedQuilt;

	[ObservableProperty]
	private bool _isHovered;
}

/// <summary>An entry of the canvas menus.</summary>
public partial class MenuItemGroup : ObservableObject
{
	public MenuButtons IconParameter { get; set; }
	public string Icon { get; set; }
	public string ToolTipText { get; set; }
	public bool HasFlyout { get; set; }
	public List<MenuItemGroup> SubMenuItems { get; set; } = [];
	public List<MenuItemGroup> Items => SubMenuItems;

	[ObservableProperty]
	private bool _isSelected;

	[ObservableProperty]
	private bool _isEnabled = true;
}

public partial class ViewModeItem : ObservableObject
{
	public ViewMode Mode { get; set; }
	public string Title { get; set; }
	public string UniCode { get; set; }

	[ObservableProperty]
	private bool _isSelected;
}
