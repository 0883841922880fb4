using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Helpers;

namespace quasaBex.Quilting.Models;

/// <summary>Block construction settings of the canvas.</summary>
public class QuiltSetting
{
	public int BlockCountInRow { get; set; } = 1;
	public double BlockSize { get; set; } = 10;
	public int TotalBlocks { get; set; } = 1;
	public double SashingWidth { get; set; }
	public QuiltBlockDesignInstance QuiltBlockDesignInstance { get; set; }
}

/// <summary>A block design placed in the quilt, with its settings and turn.</summary>
public partial class QuiltBlockDesignInstance : ObservableObject
{
	public QuiltBlockDesignInstance(QuiltLayout quiltType, QuiltBlockItem blockDesign, QuiltSetting setting)
	{
		QuiltType = quiltType;
		BlockDesign = blockDesign;
		Setting = setting;
	}

	public QuiltLayout QuiltType { get; }
	public QuiltBlockItem BlockDesign { get; }
	public QuiltSetting Setting { get; }
	public int Rotation { get; set; }
	public bool FlipHorizontal { get; set; }
	public bool FlipVertical { get; set; }

	[ObservableProperty]
	private bool _isSelected;

	public void Rotate180Degree() => Rotation = (Rotation + 180) % 360;
}

public static class QuiltBlockListExtensions
{
	/// <summary>Mirrors the instances marked selected.</summary>
	public static void FlipSelectedBlocks(this IEnumerable<QuiltBlockDesignInstance> blocks, FlipMode flipMode)
	{
		foreach (var block in blocks.Where(b => b.IsSelected))
			if (flipMode == FlipMode.Horizontal)
				block.FlipHorizontal = !block.FlipHorizontal;
			else
				block.FlipVertical = !block.FlipVertical;
	}
}

public class CsStatesParameters { }

public class RadioButtonRulerStyleTable
{
	public RadioButtonStyleValue RadioButtonStyleCurrent { get; set; }
}

/// <summary>An entry of a canvas sub menu (ruler angle, unit).</summary>
public class Rule
{
	public string Title { get; set; }
	public LanguageKey LanguageKey { get; set; }
	public Func<Task> onClick { get; set; }
	public ClRotation Rotation { get; set; }
	public bool IsSelected { get; set; }
}

/// <summary>The entries of a sub menu, as listed (Title) and as shown (Models).</summary>
public class SubMenuModels
{
	public string Title { get; set; }
	public List<Rule> Models { get; set; } = [];
}

public class SubMenu
{
	public SubMenuTitle Title { get; set; }
}

public class SubMenuOptions
{
	public int Id { get; set; }
	public string Name { get; set; }
}

public class SideTabMenu
{
	public string Title { get; set; }
	public LanguageKey Binding { get; set; }
}

/// <summary>A choice of a view option (its value stands for a unit, a ruler angle...).</summary>
public partial class ViewOptions : ObservableObject
{
	public ViewOptions(string name, int value, string language)
	{
		Name = name;
		Value = value;
		Language = language;
	}

	public string Name { get; }
	public int Value { get; }
	public string Language { get; }

	[ObservableProperty]
	private bool _isSelected;

	public void ChangeState(bool isSelected) => IsSelected = isSelected;
}

/// <summary>A canvas sub menu with its options.</summary>
public class SubMenuGroup
{
	public string Title { get; set; }
	public bool IsSelected { get; set; }
	public ClRotation Rotation { get; set; }
	public List<ViewOptions> MenuOptions { get; set; } = [];
}

/// <summary>The fabric of the stash as listed in the fabric popup.</summary>
public partial class FabricStashItem : ObservableObject
{
	public Fabric Fabric { get; set; }

	[ObservableProperty]
	private bool _isSelected;

	[ObservableProperty]
	private bool _isHovered;
}
