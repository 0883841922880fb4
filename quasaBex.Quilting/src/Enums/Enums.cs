namespace quasaBex.Quilting.Enums;

public enum FlipMode { Horizontal, Vertical }

public enum QuiltPageState { Layout, Design }

public enum ApplicationViewState { Idle, Moving, Saving }

public enum LiveEditMode { Off, On }

/// <summary>
/// degree60 and degree90 have the values 0 and 1, not the angles.
/// </summary>
public enum ClRotation { degree60, degree90 }

/// <summary>
/// Enum.Parse and ToString use the member names exactly as written, including the lower-case ones.
/// </summary>
public enum RadioButtonStyle { inch, fq, centimeter, millimeter }

public enum SubMenuTitle { ClRuler, Units }

public enum ApplicationTheme { Light, Dark }

/// <summary>
/// Members are in alphabetical order. Inserting one shifts the numeric value of every later member.
/// </summary>
public enum LanguageKey
{
	Apply, ApplyChangesToAll, ArrowBack, BlockSize, Border, BorderWidth, Cancel, ClRuler, Colors, EnterFileName,
	FabricIsConnected, Free, Free208, MoveFabricOrdering, No, OK, Plans, Plans208, Preview, Question, Restore,
	SashingWidth, Sashings, Saved, SeamAllowanceOption, SeamAllowanceValue, SeamAllowanceQuilting, ShowBorder,
	ShowSashings, Subscription, Subscription208, SubscriptionMessage, UnitCentimeter, UnitFQ, UnitInch, UnitMillimeter, Yes,
}
