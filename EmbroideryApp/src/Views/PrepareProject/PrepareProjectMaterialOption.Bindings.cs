/*
 * Holds one shared, path-only Binding for each view-model member that the material option page
 * uses, grouped by page area. Each path comes from nameof on PrepareProjectViewModel, so renaming
 * or removing a view-model member breaks the build here instead of failing silently at runtime. No
 * source is set, so each binding resolves against the BindingContext of the element it is applied
 * to.
 */
using Microsoft.Maui.Controls;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.PrepareProject;

public partial class PrepareProjectMaterialOption : ContentPage
{
    #region Help Mode
    /// <summary>
    /// These are static, so every page instance shares the same objects, which are built once when
    /// the class is first used.
    /// </summary>
    static readonly BindingBase HelpButtonBackgroundColorBinding = new Binding(nameof(PrepareProjectViewModel.HelpButtonBackgroundColor));
    static readonly BindingBase HelpButtonIconColorBinding = new Binding(nameof(PrepareProjectViewModel.HelpButtonIconColor));
    static readonly BindingBase ToggleHelpModeBinding = new Binding(nameof(PrepareProjectViewModel.ToggleHelpMode));
    #endregion

    #region Selection state for Materials
    /// <summary>
    /// No mode is given, so each binding takes the default binding mode of the target property it
    /// is attached to.
    /// </summary>
    static readonly BindingBase MaterialItemsBinding = new Binding(nameof(PrepareProjectViewModel.MaterialItems));
    static readonly BindingBase SelectedMaterialBinding = new Binding(nameof(PrepareProjectViewModel.SelectedMaterial));
    static readonly BindingBase SelectedMaterialChangedBinding = new Binding(nameof(PrepareProjectViewModel.SelectedMaterialChanged));
    static readonly BindingBase CanChangeMaterialTypeBinding = new Binding(nameof(PrepareProjectViewModel.CanChangeMaterialType));
    #endregion

    #region Projects Material Properties
    static readonly BindingBase CraftingMaterialItemsBinding = new Binding(nameof(PrepareProjectViewModel.CraftingMaterialItems));
    static readonly BindingBase IsDeleteVisibleBinding = new Binding(nameof(PrepareProjectViewModel.IsDeleteVisible));
    static readonly BindingBase DeleteCommandBinding = new Binding(nameof(PrepareProjectViewModel.DeleteCommand));
    static readonly BindingBase IsCustomizeAvailableBinding = new Binding(nameof(PrepareProjectViewModel.IsCustomizeAvailable));
    static readonly BindingBase CustomizeCommandBinding = new Binding(nameof(PrepareProjectViewModel.CustomizeCommand));
    #endregion

    #region Material Search Properties
    /// <summary>
    /// If a bound element's BindingContext has no property with the bound name, the binding finds
    /// nothing and the target keeps its default value.
    /// </summary>
    static readonly BindingBase MaterialSearchTextBinding = new Binding(nameof(PrepareProjectViewModel.MaterialSearchText));
    static readonly BindingBase MaterialSearchTextChangedBinding = new Binding(nameof(PrepareProjectViewModel.MaterialSearchTextChanged));
    #endregion

    #region BottomToolbar Command
    static readonly BindingBase ClosePrepareProjectCommandBinding = new Binding(nameof(PrepareProjectViewModel.ClosePrepareProjectCommand));
    static readonly BindingBase ApplyMaterialOnProjectBinding = new Binding(nameof(PrepareProjectViewModel.ApplyMaterialOnProject));
    static readonly BindingBase CanChooseNextPageBinding = new Binding(nameof(PrepareProjectViewModel.CanChooseNextPage));
    static readonly BindingBase IsInHelpModeBinding = new Binding(nameof(PrepareProjectViewModel.IsInHelpMode));
    static readonly BindingBase HelpCommandBinding = new Binding(nameof(PrepareProjectViewModel.HelpCommand));
    #endregion
}
