/*
 * Builds, in code, a modal popup for choosing a crafting material, with a header and help toggle,
 * a material picker and list, delete and customize actions, a search box, and cancel and OK
 * buttons. Most controls bind by property name to the page's BindingContext, which supplies the
 * commands. List selection instead goes through a handler that passes the chosen item to
 * PrepareProjectViewModel.
 */
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Repository;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Enums;
using System.Collections.Generic;
using System.Diagnostics;
using Svg.Skia;
using SkiaSharp;
using quasaBex.App.Shared.Behaviors;

namespace EmbroideryApp.Views.PrepareProject
{
    public partial class PrepareProjectMaterialOption : Microsoft.Maui.Controls.ContentPage
    {
        /// <summary>
        /// Popup card. It is also the element the help overlay searches for help IDs.
        /// </summary>
        private Frame mainGrid;
        private ListView CraftingMaterialList;
        private SearchText MaterialSearch;
        private Grid okCancelGrid;
        private HelpView helpView;

        public PrepareProjectMaterialOption()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            mainGrid = new Frame();
            CraftingMaterialList = new ListView();
            MaterialSearch = new SearchText();
            okCancelGrid = new Grid();
            helpView = new HelpView();

            Shell.SetPresentationMode(this, PresentationMode.Modal);
            BackgroundColor = new Color(0f, 0f, 0f, 0.1254902f);

            mainGrid.Padding = new Thickness(0);
            mainGrid.WidthRequest = 380;
            mainGrid.HeightRequest = 640;
            mainGrid.CornerRadius = 16;
            mainGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            mainGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
            mainGrid.Margin = new Thickness(0);
            mainGrid.HasShadow = false;

            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(68))
                },
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 32,
                Padding = new Thickness(0, 0, 0, 24),
                Margin = new Thickness(0)
            };

            // Header with title and help toggle
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(44)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(44))
                },
                Margin = new Thickness(0),
                Padding = new Thickness(8)
            };
            Grid.SetRow(headerGrid, 0);

            var headingLabel = new Label
            {
                AutomationId = "automation_CarftProjectLabel_lbl_prepareprojectmaterialoption",
                Margin = new Thickness(0, 24, 0, 0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                StyleClass = new List<string> { "LabelPanelHeadingT" }
            };
            Grid.SetColumn(headingLabel, 1);
            headingLabel.SetValue(Label.TextProperty, ProvideText(new I18n { Name = LanguageKeys.crafting_project_canvas_label_material }));
            headingLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_edit_mat_popup_header_material);
            headerGrid.Children.Add(headingLabel);

            var helpButtonFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 44,
                WidthRequest = 44,
                HasShadow = false,
                CornerRadius = 12
            };
            helpButtonFrame.SetBinding(VisualElement.BackgroundColorProperty, "HelpButtonBackgroundColor");
            Grid.SetColumn(helpButtonFrame, 2);

            var helpIcon = new Label
            {
                AutomationId = "automation_HelpIcon_lbl_prepareprojectmaterialoption",
                HeightRequest = 44,
                WidthRequest = 44,
                Padding = new Thickness(0),
                Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(-2, 0, 0, 0) : new Thickness(0),
                Text = FontIcons.Help
            };
            helpIcon.SetValue(Label.FontFamilyProperty, FindStaticResource("FontIcons"));
            helpIcon.SetBinding(Label.TextColorProperty, "HelpButtonIconColor");
            helpIcon.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            helpIcon.SetValue(HelpView.IDProperty, "not_a_helpid_toggle_help_mode");
            helpIcon.FontSize = 44;

            var helpTap = new TapGestureRecognizer();
            helpTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleHelpMode");
            helpIcon.GestureRecognizers.Add(helpTap);

            helpButtonFrame.Content = helpIcon;
            headerGrid.Children.Add(helpButtonFrame);
            contentGrid.Children.Add(headerGrid);

            // Material type picker, material list and item actions
            var bodyGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto)
                },
                RowSpacing = 24,
                Margin = new Thickness(24, 0, 24, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bodyGrid, 1);

            var materialPicker = new PickerEx
            {
                AutomationId = "automation_MaterialPick_picker_prepareprojectmaterialoption"
            };
            Grid.SetRow(materialPicker, 0);
            materialPicker.SetDynamicResource(Frame.BorderColorProperty, "PanelButtonBorder");
            materialPicker.SetDynamicResource(VisualElement.BackgroundColorProperty, "PanelButtonBackground");
            materialPicker.SetValue(PickerEx.FontSizeProperty, 14d);
            materialPicker.SetBinding(PickerEx.ItemsSourceProperty, "MaterialItems");
            materialPicker.SetBinding(PickerEx.SelectedItemProperty, "SelectedMaterial");
            materialPicker.ItemDisplayBinding = new Binding("Text");
            materialPicker.SetBinding(PickerEx.SelectionChangedCommandProperty, "SelectedMaterialChanged");
            materialPicker.SetBinding(VisualElement.IsEnabledProperty, "CanChangeMaterialType");
            materialPicker.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_materials_dropdown);
            bodyGrid.Children.Add(materialPicker);

            var materialListBorder = new Frame
            {
                CornerRadius = 12,
                HasShadow = false,
                Margin = new Thickness(0),
                Padding = new Thickness(4),
                WidthRequest = 330,
                HeightRequest = 140
            };
            Grid.SetRow(materialListBorder, 1);
            materialListBorder.SetDynamicResource(Frame.BorderColorProperty, "DividerColor");
            materialListBorder.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");

            var materialListFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 10,
                HasShadow = false
            };
            materialListFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");

            var materialListGrid = new Grid();
            materialListGrid.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_material_list_items);

            CraftingMaterialList.SeparatorVisibility = SeparatorVisibility.None;
            CraftingMaterialList.VerticalOptions = LayoutOptions.FillAndExpand;
            CraftingMaterialList.ItemSelected += MaterialTypeItemSelected;
            CraftingMaterialList.SetBinding(ListView.ItemsSourceProperty, "CraftingMaterialItems");
            CraftingMaterialList.VerticalScrollBarVisibility =
                DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.Android
                    ? ScrollBarVisibility.Never
                    : ScrollBarVisibility.Default;
            CraftingMaterialList.Margin = new Thickness(0);
            CraftingMaterialList.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");
            CraftingMaterialList.ItemTemplate = new DataTemplate(LoadMaterialItemTemplate);
            materialListGrid.Children.Add(CraftingMaterialList);

            var noMaterialLabel = new Label
            {
                Margin = new Thickness(4),
                AutomationId = "automation_NoMaterialText_lbl_prepareprojectmaterialoption",
                Text = "No matching materials found.",
                StyleClass = new List<string> { "LabelBody2T" },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };
            var noMaterialTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("SelectedCraftingMaterial", converter: (IValueConverter?)FindStaticResource("IsNullOrEmpty")),
                Value = "True"
            };
            noMaterialTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            noMaterialLabel.Triggers.Add(noMaterialTrigger);
            materialListGrid.Children.Add(noMaterialLabel);

            materialListFrame.Content = materialListGrid;
            materialListBorder.Content = materialListFrame;
            bodyGrid.Children.Add(materialListBorder);

            var actionsStack = new StackLayout { Spacing = 24 };
            Grid.SetRow(actionsStack, 2);
            actionsStack.Children.Add(new BoxView { StyleClass = new List<string> { "PanelDivider" } });

            var editButtonsGrid = new Grid();

            var deleteButton = new EmbIconTextButton
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            deleteButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Delete);
            deleteButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
            deleteButton.WidthRequest = 45;
            deleteButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            deleteButton.LabelStyleClassValue = new List<string> { "LabelBody2" };
            deleteButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_prepare_proj_delete);
            deleteButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, "IsDeleteVisible");
            deleteButton.SetBinding(EmbIconButtonBase.CommandProperty, "DeleteCommand");
            editButtonsGrid.Children.Add(deleteButton);

            var customizeButton = new EmbIconTextButton
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            customizeButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Edit);
            customizeButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
            customizeButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            customizeButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, "IsCustomizeAvailable");
            customizeButton.LabelTextValue = (string)ProvideText(new I18n { Name = LanguageKeys.custom_setting_customize });
            customizeButton.IsVisible = true;
            customizeButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_prepare_proj_customize);
            customizeButton.SetBinding(EmbIconButtonBase.CommandProperty, "CustomizeCommand");
            editButtonsGrid.Children.Add(customizeButton);

            actionsStack.Children.Add(editButtonsGrid);

            MaterialSearch.AutomationId = "automation_MaterialSearch_SearchView_prepareprojectmaterialoption";
            MaterialSearch.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_search_material);
            MaterialSearch.SetBinding(SearchText.ValueProperty, "MaterialSearchText", BindingMode.TwoWay);
            MaterialSearch.SetBinding(SearchText.TextChangedCommandProperty, "MaterialSearchTextChanged");
            actionsStack.Children.Add(MaterialSearch);

            bodyGrid.Children.Add(actionsStack);
            contentGrid.Children.Add(bodyGrid);

            // Cancel / OK buttons
            Grid.SetRow(okCancelGrid, 4);
            okCancelGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(132)));
            okCancelGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(132)));
            okCancelGrid.ColumnSpacing = 16;
            okCancelGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
            okCancelGrid.VerticalOptions = LayoutOptions.Center;

            var cancelButton = new Button
            {
                AutomationId = "automation_Cancel_btn_prepareprojectmaterialoption"
            };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetValue(Button.TextProperty, ProvideText(new I18n { Name = LanguageKeys.emb_btn_cancel }));
            cancelButton.HeightRequest = 44;
            cancelButton.WidthRequest = 132;
            cancelButton.StyleClass = new List<string> { "CancelButton" };
            cancelButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            cancelButton.SetBinding(Button.CommandProperty, "ClosePrepareProjectCommand");
            cancelButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_cancel_button);
            okCancelGrid.Children.Add(cancelButton);

            var okButton = new Button
            {
                AutomationId = "automation_Ok_btn_prepareprojectmaterialoption"
            };
            Grid.SetColumn(okButton, 1);
            okButton.SetValue(Button.TextProperty, ProvideText(new I18n { Name = LanguageKeys.emb_btn_ok }));
            okButton.HeightRequest = 44;
            okButton.WidthRequest = 132;
            okButton.StyleClass = new List<string> { "OKButton" };
            okButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            okButton.SetBinding(Button.CommandProperty, "ApplyMaterialOnProject");
            okButton.SetBinding(VisualElement.IsEnabledProperty, "CanChooseNextPage");
            okButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_craft_project_material_popup_apply_button);

            var okDisabledTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CanChooseNextPage"),
                Value = "False"
            };
            okDisabledTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = new Microsoft.Maui.Controls.Internals.DynamicResource("PanelButtonPressedInactiveBackground")
            });
            okDisabledTrigger.Setters.Add(new Setter
            {
                Property = Button.TextColorProperty,
                Value = new Microsoft.Maui.Controls.Internals.DynamicResource("PanelButtonInactiveText")
            });
            okButton.Triggers.Add(okDisabledTrigger);
            okCancelGrid.Children.Add(okButton);

            contentGrid.Children.Add(okCancelGrid);

            // Help overlay
            helpView.AutomationId = "automation_Help_helpview_prepareprojectmaterialoption";
            Grid.SetRow(helpView, 0);
            Grid.SetRowSpan(helpView, 3);
            helpView.SetBinding(HelpView.IsInHelpModeProperty, "IsInHelpMode");
            helpView.SetBinding(HelpView.HelpCommandProperty, "HelpCommand");
            helpView.SetValue(HelpView.SearchElementProperty, mainGrid);
            contentGrid.Children.Add(helpView);

            mainGrid.Content = contentGrid;
            Content = mainGrid;
        }

        private static object ProvideText(I18n extension)
        {
            // The I18n extension is called with no service provider, so it must resolve its text
            // without one.
            return ((Microsoft.Maui.Controls.Xaml.IMarkupExtension)extension).ProvideValue(null!);
        }

        private static object? FindStaticResource(string key)
        {
            var application = Microsoft.Maui.Controls.Application.Current;
            // Gives null when there is no current application or the key is missing.
            return application is not null && application.Resources.TryGetValue(key, out var value) ? value : null;
        }

        void MaterialTypeItemSelected(System.Object? sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
        {
            // Ignores the event unless there is a binding context, the item is a
            // CraftingMaterialItem and the sender is a ListView.
            if (e is null || BindingContext is null) return;
            if (e.SelectedItem is not CraftingMaterialItem craftingMaterialItem) return;
            if (sender is not ListView listView) return;

            if (BindingContext is EmbroideryApp.ViewModels.PrepareProjectViewModel viewModel)
            {
                viewModel.UpdateCraftingMaterialItems(craftingMaterialItem);
            }
            else
            {
                Trace.Fail($"{nameof(MaterialTypeItemSelected)}: BindingContext is not a PrepareProjectViewModel!");
            }
        }
    }
}
