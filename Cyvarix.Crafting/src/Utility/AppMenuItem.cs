/*
 * Identifies every menu command. Header values such as File, Edit, Object, Arrange, View and
 * Output each head their group, followed by context-menu, rotation, pan and arrow-key actions. The
 * members take implicit sequential values, so inserting one shifts the number of every later
 * member. That matters wherever these values are stored or compared as integers.
 */
using System;

namespace Cyvarix.Crafting.Utility;

public enum AppMenuItem
{
	//FILE
	File,

	//HOME
	Home,

	//INSERT
	Insert,
	InsertFromDevice,
	InsertFromVault,
	InsertFromLibrary,

	//FILE
	Save,
	SaveAs,
	Exit,
	Open,

	//HOME
	Alignment,
	Left,
	Right,

	//EDIT
	Edit,
	Undo,
	Redo,
	Cut,
	Copy,
	Paste,
	Duplicate,
	Delete,
	SelectAll,
	SelectNone,
	BoxSelect,

	//SETTINGS
	Settings,

	//OBJECT
	Object,
	Add,
	AddLettering,
	AddSampleDesign,
	AddBasicShape,
	AddVerticalLine,
	AddHorizontalLine,
	Group,
	Ungroup,
	Attach,
	Unattach,
	Detach,
	Hide,
	ShowAll,
	Lock,
	UnlockAll,
	Align,
	HorizontalAlignLeft,
	HorizontalAlignCenter,
	HorizontalAlignRight,
	HorizontallyDistribute,
	VerticalAlignTop,
	VerticalAlignCenter,
	VerticalAlignBottom,
	VerticallyDistribute,

	//ARRANGE
	Arrange,
	MoveToFront,
	MoveForward,
	MoveBackward,
	MoveToBack,

	//WELD
	Weld,
	MakeHoles,
	BreakOutHoles,
	AddBorder,

	//VIEW
	View,
	CanvasColor,
	GridColor,
	GridSize,
	/// <summary>
	/// Grid size choices, in millimetres or inches as each name states.
	/// </summary>
	Size5mm,
	Size10mm,
	Size1_4inch,
	Size1_2inch,
	Size1inch,
	DisplayRuler,
	DisplayGrid,
	ZoomIn,
	ZoomOut,
	ZoomToCanvas,
	ZoomToSelection,

	//OUTPUT
	Output,
	ManageMachines,
	SetupConnection,
	MachineInformation,
	UpdateFirmware,

	//START
	Start,

	//HELP
	Help,
	VisitQuasabexCom,
	CheckForUpdates,

	None,
	ContextMenuOpen,
	ContextMenuClosed,

	MenuEventSubscribe,

	About,

	Rotate45,
	Rotate10,
	CounterRotate45,
	CounterRotate10,

	Pan,

	Default,

	RightKey,
	LeftKey,
	DownKey,
	UpKey

}
