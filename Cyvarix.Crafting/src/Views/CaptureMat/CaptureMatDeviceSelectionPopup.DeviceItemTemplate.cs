/*
 * Builds in code the visual for one entry of a device list: a rounded border holding a two-column
 * grid with an icon label and a name label, both bound to a MachineDescription. A name scope on
 * the border lets the IsSelected data trigger find both labels by name and recolour them. A
 * "Selected" visual state in "CommonStates" swaps the background. The constructor loads the XAML
 * part and fetches the database instance once.
 */
using Mopups.Interfaces;
using Mopups.Services;
using Mopups.Pages;


using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using CommunityToolkit.Maui;

namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class CaptureMatDeviceSelectionPopup : ContentPage
{
    private readonly Data.DataBase _database;

    public CaptureMatDeviceSelectionPopup()
	{
		InitializeComponent();
		
		_database = Data.DataBase.Instance();
	}

    /// <summary>
    /// Each call creates a new tree, so every item gets its own controls and name scope.
    /// </summary>
    protected object LoadDataTemplate()
    {
        // View
        var border = new Border()
        {
            StrokeShape = new RoundRectangle { CornerRadius = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 12d : 10d },
            StrokeThickness = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 2d : 1.5d,
			Padding = new Microsoft.Maui.Thickness(8)
		};

		border.SetValue(quasaBex.App.Shared.Behaviors.CursorBehavior.CursorProperty, quasaBex.App.Shared.Enums.CursorIcon.Hand);
		border.SetAppTheme<object>(Border.StrokeProperty,
			Application.Current.Resources["LightPanelButtonPressedBackground"],
			Application.Current.Resources["DarkPanelButtonPressedBackground"]);

		// The trigger setters' TargetName values only resolve to labels registered under the same
		// names in this scope.
		var nameScope = new NameScope();
		NameScope.SetNameScope(border, nameScope);

		// Triggers -
		border.Triggers.Add(new DataTrigger(typeof(Border))
		{
			Binding = new Binding("IsSelected"),
			Value = "True",
            Setters =
			{
				new Setter
				{
					// While IsSelected matches, both labels turn white in light theme and black in
					// dark theme.
					TargetName = "LabelIcon",
					Property = Label.TextColorProperty,
					Value = new AppThemeColor
					{
						Light = Colors.White,
						Dark = Colors.Black
					}.GetBinding()
				},
				new Setter
				{
					TargetName = "LabelName",
					Property = Label.TextColorProperty,
					Value = new AppThemeColor
					{
						Light = Colors.White,
						Dark = Colors.Black
					}.GetBinding()
				}
			}
		});

		// visual states -
		var visualStateGroup = new VisualStateGroup
		{
			Name = "CommonStates",
			States =
			{
				new VisualState
				{
					// Normal has no setters, so leaving Selected restores the default background.
					Name = "Normal"
				},
				new VisualState
				{
					Name = "Selected",
					Setters =
					{
						new Setter
						{
							// The cast fails at runtime if either highlight resource is not a
							// Color.
							Property = VisualElement.BackgroundColorProperty,
							Value = new AppThemeColor
							{
								Light = (Color)Application.Current.Resources["LightEmbroideryHighlightColor"],
								Dark = (Color)Application.Current.Resources["DarkEmbroideryHighlightColor"]
							}.GetBinding()
						}
					}
				}
			}
		};

		// "CommonStates" and "Selected" are the names MAUI collection views use when an item is
		// selected.
		VisualStateManager.GetVisualStateGroups(border).Add(visualStateGroup);

		// Content -
		var stackLayout = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(GridLength.Auto), 
				new ColumnDefinition(GridLength.Star) },
			VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center
        };

		var labelIcon = new Label
		{
			StyleId = "LabelIcon",
			FontSize = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 44d : 30d,
			Margin = new Thickness(0, 0, 10, 0),
			FontFamily = "FontIcons",
			HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center
        };

		// The FontIcons family renders the DeviceIcon string as a glyph.
		labelIcon.SetBinding(Label.TextProperty, nameof(MachineDescription.DeviceIcon));
		// The dynamic resource is the unselected colour; the trigger setter overrides it while the
		// item is selected.
		labelIcon.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
		((INameScope)nameScope).RegisterName("LabelIcon", labelIcon);

        // Column 0 is auto-sized to the icon, and the name fills the remaining star column.
        stackLayout.Add(labelIcon, 0);

        var labelName = new Label
        {
            StyleId = "LabelName",
			VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
			StyleClass = new List<string> { "LabelBody2T" }
        };

		labelName.SetBinding(Label.TextProperty, nameof(MachineDescription.name));
		((INameScope)nameScope).RegisterName("LabelName", labelName);

		stackLayout.Add(labelName, 1);

		border.SetValue(Border.PaddingProperty, new Thickness(8));
		border.SetValue(Border.ContentProperty, stackLayout);

        return border;
    }
}
