/*
 * Builds a modal material-selection page entirely in code, with a material picker, a filtered
 * material list, delete and customize actions, a search box and OK/Cancel buttons, all bound by
 * property name to the page's binding context. Named elements go into the page's name scope and
 * into matching fields. Small static helpers resolve localized text and application-level
 * resources for the layout.
 */
using quasaBex.App.Shared.Models;
namespace Cyvarix.Crafting.Views.PrepareProject {
    using System.Collections.Generic;
    using Cyvarix.Crafting.Views.Controls;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Devices;
    using Microsoft.Maui.Graphics;

    public partial class PrepareProjectMaterialOption : ContentPage {
        /// <summary>
        /// Holds the outer Frame registered under this name, hence typed as View.
        /// </summary>
        private View mainGrid;
        private ListView CraftingMaterialList;
        private SearchText MaterialSearch;
        private Grid okCancelGrid;
        private HelpView helpView;
        /// <summary>
        /// Read as the list's item template right after loadDataTemplate() is called in
        /// InitializeComponent.
        /// </summary>
        private DataTemplate MaterialItemTemplate;

        /// <summary>
        /// Builds the page in code: named elements are registered in the name scope before fields
        /// are assigned, so lookups by name find the same instances. The help overlay spans all
        /// three rows and searches mainFrame for help IDs.
        /// </summary>
        private void InitializeComponent() {
            var mainFrame = new Frame();
            var globalGrid = new Grid();
            var headerGrid = new Grid();
            var headerLabel = new Label();
            var helpFrame = new Frame();
            var helpIconLabel = new Label();
            var helpTapGestureRecognizer = new TapGestureRecognizer();
            var materialContainerGrid = new Grid();
            var materialPicker = new PickerEx();
            var backgroundFrame = new Frame();
            var foregroundFrame = new Frame();
            var materialListGrid = new Grid();
            var craftingMaterialList = new ListView();
            var noMaterialLabel = new Label();
            var actionsStackLayout = new StackLayout();
            var divider = new BoxView();
            var materialButtonsGrid = new Grid();
            var deleteButton = new EmbIconTextButton();
            var customizeButton = new EmbIconTextButton();
            var materialSearch = new SearchText();
            var okCancelButtonsGrid = new Grid();
            var cancelButton = new Button();
            var okButton = new Button();
            var helpOverlay = new HelpView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "mainGrid", mainFrame);
            RegisterElementName(nameScope, "CraftingMaterialList", craftingMaterialList);
            RegisterElementName(nameScope, "MaterialSearch", materialSearch);
            RegisterElementName(nameScope, "okCancelGrid", okCancelButtonsGrid);
            RegisterElementName(nameScope, "helpView", helpOverlay);
            this.mainGrid = mainFrame;
            this.CraftingMaterialList = craftingMaterialList;
            this.MaterialSearch = materialSearch;
            this.okCancelGrid = okCancelButtonsGrid;
            this.helpView = helpOverlay;

            Shell.SetPresentationMode(this, PresentationMode.Modal);
            BackgroundColor = new Color(0f, 0f, 0f, 0.1254902f);

            mainFrame.Padding = new Thickness(0);
            mainFrame.WidthRequest = 380;
            mainFrame.HeightRequest = 640;
            mainFrame.CornerRadius = 16;
            mainFrame.VerticalOptions = LayoutOptions.CenterAndExpand;
            mainFrame.HorizontalOptions = LayoutOptions.CenterAndExpand;
            mainFrame.Margin = new Thickness(0);
            mainFrame.HasShadow = false;

            globalGrid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(new GridLength(68)));
            globalGrid.BackgroundColor = Colors.Transparent;
            globalGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            globalGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            globalGrid.RowSpacing = 32;
            globalGrid.Padding = new Thickness(0, 0, 0, 24);
            globalGrid.Margin = new Thickness(0);

            // Header with title and help toggle
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(44)), new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(44)));
            headerGrid.Margin = new Thickness(0);
            headerGrid.Padding = new Thickness(8);

            Grid.SetColumn(headerLabel, 1);
            headerLabel.AutomationId = "automation_CarftProjectLabel_lbl_prepareprojectmaterialoption";
            headerLabel.Margin = new Thickness(0, 24, 0, 0);
            headerLabel.VerticalOptions = LayoutOptions.End;
            headerLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            headerLabel.HorizontalTextAlignment = TextAlignment.Center;
            headerLabel.StyleClass = new List<string> { "LabelPanelHeadingT" };
            var headerText = new Cyvarix.Crafting.Extensions.I18n();
            headerText.Name = LanguageKeys.crafting_project_canvas_label_material;
            headerLabel.SetValue(Label.TextProperty, ProvideLocalizedValue(headerText));
            headerLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_edit_mat_popup_header_material);
            headerGrid.Children.Add(headerLabel);

            helpFrame.SetBinding(VisualElement.BackgroundColorProperty, "HelpButtonBackgroundColor");
            helpFrame.Padding = new Thickness(0);
            Grid.SetColumn(helpFrame, 2);
            helpFrame.Margin = new Thickness(0, 0, 0, 0);
            helpFrame.VerticalOptions = LayoutOptions.Start;
            helpFrame.HorizontalOptions = LayoutOptions.End;
            helpFrame.HeightRequest = 44;
            helpFrame.WidthRequest = 44;
            helpFrame.HasShadow = false;
            helpFrame.CornerRadius = 12;

            helpIconLabel.AutomationId = "automation_HelpIcon_lbl_prepareprojectmaterialoption";
            helpIconLabel.HeightRequest = 44;
            helpIconLabel.WidthRequest = 44;
            helpIconLabel.Padding = new Thickness(0);
            helpIconLabel.Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(-2, 0, 0, 0) : new Thickness(0);
            helpIconLabel.Text = quasaBex.App.Shared.Models.FontIcons.Help;
            helpIconLabel.SetValue(Label.FontFamilyProperty, FindApplicationResource("FontIcons"));
            helpIconLabel.SetBinding(Label.TextColorProperty, "HelpButtonIconColor");
            helpIconLabel.SetValue(quasaBex.App.Shared.Behaviors.CursorBehavior.CursorProperty, quasaBex.App.Shared.Enums.CursorIcon.Pointer);
            helpIconLabel.SetValue(HelpView.IDProperty, "not_a_helpid_toggle_help_mode");
            helpIconLabel.FontSize = 44;
            helpTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleHelpMode");
            helpIconLabel.GestureRecognizers.Add(helpTapGestureRecognizer);
            helpFrame.Content = helpIconLabel;
            headerGrid.Children.Add(helpFrame);
            globalGrid.Children.Add(headerGrid);

            // Material type, material list and actions
            materialContainerGrid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto));
            materialContainerGrid.RowSpacing = 24;
            Grid.SetRow(materialContainerGrid, 1);
            materialContainerGrid.Margin = new Thickness(24, 0, 24, 0);
            materialContainerGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            Grid.SetRow(materialPicker, 0);
            materialPicker.AutomationId = "automation_MaterialPick_picker_prepareprojectmaterialoption";
            materialPicker.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "PanelButtonBorder");
            materialPicker.SetDynamicResource(VisualElement.BackgroundColorProperty, "PanelButtonBackground");
            materialPicker.SetValue(PickerEx.FontSizeProperty, 14.0);
            materialPicker.SetBinding(PickerEx.ItemsSourceProperty, "MaterialItems");
            materialPicker.SetBinding(PickerEx.SelectedItemProperty, "SelectedMaterial");
            materialPicker.ItemDisplayBinding = new Binding("Text");
            materialPicker.SetBinding(PickerEx.SelectionChangedCommandProperty, "SelectedMaterialChanged");
            materialPicker.SetBinding(VisualElement.IsEnabledProperty, "CanChangeMaterialType");
            materialPicker.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_materials_dropdown);
            materialContainerGrid.Children.Add(materialPicker);

            Grid.SetRow(backgroundFrame, 1);
            backgroundFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "DividerColor");
            backgroundFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");
            backgroundFrame.CornerRadius = 12;
            backgroundFrame.HasShadow = false;
            backgroundFrame.Margin = new Thickness(0);
            backgroundFrame.Padding = new Thickness(4);
            backgroundFrame.WidthRequest = 330;
            backgroundFrame.HeightRequest = 140;

            foregroundFrame.Margin = new Thickness(0);
            foregroundFrame.Padding = new Thickness(0);
            foregroundFrame.CornerRadius = 10;
            foregroundFrame.HasShadow = false;
            foregroundFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");

            materialListGrid.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_material_list_items);

            craftingMaterialList.SeparatorVisibility = SeparatorVisibility.None;
            craftingMaterialList.VerticalOptions = LayoutOptions.FillAndExpand;
            craftingMaterialList.ItemSelected += MaterialTypeItemSelected;
            craftingMaterialList.SetBinding(ListView.ItemsSourceProperty, "CraftingMaterialItems");
            craftingMaterialList.VerticalScrollBarVisibility = DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.Android ? ScrollBarVisibility.Never : ScrollBarVisibility.Default;
            craftingMaterialList.Margin = new Thickness(0);
            craftingMaterialList.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");
            loadDataTemplate();
            craftingMaterialList.ItemTemplate = MaterialItemTemplate;
            materialListGrid.Children.Add(craftingMaterialList);

            noMaterialLabel.Margin = new Thickness(4);
            noMaterialLabel.AutomationId = "automation_NoMaterialText_lbl_prepareprojectmaterialoption";
            noMaterialLabel.Text = "No matching materials found.";
            noMaterialLabel.StyleClass = new List<string> { "LabelBody2T" };
            noMaterialLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            noMaterialLabel.IsVisible = false;
            var noMaterialTrigger = new DataTrigger(typeof(Label));
            noMaterialTrigger.Binding = new Binding("SelectedCraftingMaterial", converter: (IValueConverter)FindApplicationResource("IsNullOrEmpty"));
            noMaterialTrigger.Value = "True";
            noMaterialTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            noMaterialLabel.Triggers.Add(noMaterialTrigger);
            materialListGrid.Children.Add(noMaterialLabel);

            foregroundFrame.Content = materialListGrid;
            backgroundFrame.Content = foregroundFrame;
            materialContainerGrid.Children.Add(backgroundFrame);

            Grid.SetRow(actionsStackLayout, 2);
            actionsStackLayout.Spacing = 24;
            divider.StyleClass = new List<string> { "PanelDivider" };
            actionsStackLayout.Children.Add(divider);

            deleteButton.HorizontalOptions = LayoutOptions.StartAndExpand;
            deleteButton.VerticalOptions = LayoutOptions.StartAndExpand;
            deleteButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, quasaBex.App.Shared.Models.FontIcons.Delete);
            deleteButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44.0);
            deleteButton.WidthRequest = 45;
            deleteButton.SetValue(quasaBex.App.Shared.Behaviors.CursorBehavior.CursorProperty, quasaBex.App.Shared.Enums.CursorIcon.Pointer);
            deleteButton.LabelStyleClassValue = new List<string> { "LabelBody2" };
            deleteButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_prepare_proj_delete);
            deleteButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, "IsDeleteVisible");
            deleteButton.SetBinding(EmbIconButtonBase.CommandProperty, "DeleteCommand");
            materialButtonsGrid.Children.Add(deleteButton);

            customizeButton.HorizontalOptions = LayoutOptions.EndAndExpand;
            customizeButton.VerticalOptions = LayoutOptions.EndAndExpand;
            customizeButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, quasaBex.App.Shared.Models.FontIcons.Edit);
            customizeButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44.0);
            customizeButton.SetValue(quasaBex.App.Shared.Behaviors.CursorBehavior.CursorProperty, quasaBex.App.Shared.Enums.CursorIcon.Pointer);
            customizeButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, "IsCustomizeAvailable");
            var customizeText = new Cyvarix.Crafting.Extensions.I18n();
            customizeText.Name = LanguageKeys.custom_setting_customize;
            customizeButton.LabelTextValue = (string)ProvideLocalizedValue(customizeText);
            customizeButton.IsVisible = true;
            customizeButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_prepare_proj_customize);
            customizeButton.SetBinding(EmbIconButtonBase.CommandProperty, "CustomizeCommand");
            materialButtonsGrid.Children.Add(customizeButton);
            actionsStackLayout.Children.Add(materialButtonsGrid);

            materialSearch.AutomationId = "automation_MaterialSearch_SearchView_prepareprojectmaterialoption";
            materialSearch.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_search_material);
            materialSearch.SetBinding(SearchText.ValueProperty, "MaterialSearchText", BindingMode.TwoWay);
            materialSearch.SetBinding(SearchText.TextChangedCommandProperty, "MaterialSearchTextChanged");
            actionsStackLayout.Children.Add(materialSearch);
            materialContainerGrid.Children.Add(actionsStackLayout);
            globalGrid.Children.Add(materialContainerGrid);

            // Cancel and OK buttons
            Grid.SetRow(okCancelButtonsGrid, 4);
            okCancelButtonsGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(132)), new ColumnDefinition(new GridLength(132)));
            okCancelButtonsGrid.ColumnSpacing = 16;
            okCancelButtonsGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
            okCancelButtonsGrid.VerticalOptions = LayoutOptions.Center;

            Grid.SetColumn(cancelButton, 0);
            cancelButton.AutomationId = "automation_Cancel_btn_prepareprojectmaterialoption";
            var cancelText = new Cyvarix.Crafting.Extensions.I18n();
            cancelText.Name = LanguageKeys.emb_btn_cancel;
            cancelButton.SetValue(Button.TextProperty, ProvideLocalizedValue(cancelText));
            cancelButton.HeightRequest = 44;
            cancelButton.WidthRequest = 132;
            cancelButton.StyleClass = new List<string> { "CancelButton" };
            cancelButton.SetValue(quasaBex.App.Shared.Behaviors.CursorBehavior.CursorProperty, quasaBex.App.Shared.Enums.CursorIcon.Pointer);
            cancelButton.SetBinding(Button.CommandProperty, "ClosePrepareProjectCommand");
            cancelButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_cancel_button);
            okCancelButtonsGrid.Children.Add(cancelButton);

            Grid.SetColumn(okButton, 1);
            okButton.AutomationId = "automation_Ok_btn_prepareprojectmaterialoption";
            var okText = new Cyvarix.Crafting.Extensions.I18n();
            okText.Name = LanguageKeys.emb_btn_ok;
            okButton.SetValue(Button.TextProperty, ProvideLocalizedValue(okText));
            okButton.HeightRequest = 44;
            okButton.WidthRequest = 132;
            okButton.StyleClass = new List<string> { "OKButton" };
            okButton.SetValue(quasaBex.App.Shared.Behaviors.CursorBehavior.CursorProperty, quasaBex.App.Shared.Enums.CursorIcon.Pointer);
            okButton.SetBinding(Button.CommandProperty, "ApplyMaterialOnProject");
            okButton.SetBinding(VisualElement.IsEnabledProperty, "CanChooseNextPage");
            okButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_apply_button);
            var okDisabledTrigger = new DataTrigger(typeof(Button));
            okDisabledTrigger.Binding = new Binding("CanChooseNextPage");
            okDisabledTrigger.Value = "False";
            okDisabledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("PanelButtonPressedInactiveBackground") });
            okDisabledTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("PanelButtonInactiveText") });
            okButton.Triggers.Add(okDisabledTrigger);
            okCancelButtonsGrid.Children.Add(okButton);
            globalGrid.Children.Add(okCancelButtonsGrid);

            // Help overlay
            helpOverlay.AutomationId = "automation_Help_helpview_prepareprojectmaterialoption";
            Grid.SetRow(helpOverlay, 0);
            Grid.SetRowSpan(helpOverlay, 3);
            helpOverlay.SetBinding(HelpView.IsInHelpModeProperty, "IsInHelpMode");
            helpOverlay.SetBinding(HelpView.HelpCommandProperty, "HelpCommand");
            helpOverlay.SetValue(HelpView.SearchElementProperty, mainFrame);
            globalGrid.Children.Add(helpOverlay);

            mainFrame.Content = globalGrid;
            Content = mainFrame;
        }

        private static void RegisterElementName(INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            // Keeps an existing StyleId; only unset ones take the registered name.
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }

        private static object ProvideLocalizedValue(Cyvarix.Crafting.Extensions.I18n i18n) {
            // Runs the I18n markup extension directly with a fresh service provider; callers cast
            // the result where they need a string.
            return ((Microsoft.Maui.Controls.Xaml.IMarkupExtension)i18n).ProvideValue(new Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider());
        }

        /// <summary>
        /// Returns null when no application exists or the key is missing.
        /// </summary>
        private static object FindApplicationResource(string key) {
            // Searches only the application dictionary, so page-level resources with the same key
            // are not found.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return null;
        }
    }
}
