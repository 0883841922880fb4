/*
 * Holds the bindable state for one material entry of a crafting project: its position, the
 * document it belongs to, color settings, elements queued for removal, the document type, the
 * chosen material, colors, nine icon slots and selection and cutting flags. Each property with a
 * setter that calls SetProperty raises a change notification, so bound views refresh when a value
 * changes. SetIcon writes one of the nine icon slots by position. An empty subclass gives element
 * entries their own type, and the template selector returns one template for every item.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.PrepareProject;
using CraftingDocumentNS;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Models;
using Color = Microsoft.Maui.Graphics.Color;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// SetProperty from ObservableObject stores the value and raises PropertyChanged only when the new
/// value differs from the old one.
/// </summary>
public class CraftingProjectMaterialItem : ObservableObject
{
    /// <summary>
    /// Starts at -1 and keeps that value until Index is assigned.
    /// </summary>
    private int _index = -1;
    public int Index
    {
        get => _index;
        set => SetProperty(ref _index, value);
    }

    /// <summary>
    /// Backed by _subNumber, which is declared further down and also starts at -1.
    /// </summary>
    public int SubIndex
    {
        get => _subNumber;
        set => SetProperty(ref _subNumber, value);
    }

    public CraftingDocumentNS.ICraftingDocument CurrentDocument
    {
        get => currentDocument;
        set => SetProperty(ref currentDocument, value);
    }
    
    public CraftingMaterialColorSettings CraftingMaterialColorSettings
    {
        get => craftingMaterialColorSettings;
        set => SetProperty(ref craftingMaterialColorSettings, value);
    }
    
    /// <summary>
    /// Starts as an empty list, so callers can add to it without a null check unless a null list is
    /// assigned.
    /// </summary>
    public List<CraftingDocumentNS.ICraftingDocumentElement> ElementsToRemove
    {
        get => elementsToRemove;
        set => SetProperty(ref elementsToRemove, value);
    }
    
    public CraftingProjectViewModel.EDocumentType EDocumentType
    {
        get => eDocumentType;
        set => SetProperty(ref eDocumentType, value);
    }
    
    public CraftingMaterialItem SelectedCraftingMaterial
    {
        get => _selectedCraftingMaterial;
        set => SetProperty(ref _selectedCraftingMaterial, value);
    }
    /// <summary>
    /// Has no initializer, so MaterialColor stays null until it is set.
    /// </summary>
    private Color _materialColor;

    /// <summary>
    /// Treats the nine icon properties as a 3×3 grid read row by row, where index = row * 3 +
    /// column. For example, 4 (row 1, column 1) sets IconCenterMiddle and 7 (row 2, column 1) sets
    /// IconBottomMiddle. An index outside 0–8 matches no case and changes nothing.
    /// </summary>
    public void SetIcon(int index, string icon)
    {
        switch (index)
        {
            case 0 : IconTopLeft = icon;
                break;
            case 1 : IconTopMiddle = icon;
                break;
            case 2 : IconTopRight = icon;
                break;
            case 3 : IconCenterLeft = icon;
                break;
            case 4 : IconCenterMiddle = icon;
                break;
            case 5 : IconCenterRight = icon;
                break;
            case 6 : IconBottomLeft = icon;
                break;
            case 7 : IconBottomMiddle = icon;
                break;
            case 8 : IconBottomRight = icon;
                break;
        }
    }
    public Color MaterialColor
    {
        get => _materialColor;
        set => SetProperty(ref _materialColor, value);
    }
    
    /// <summary>
    /// Defaults to an app palette color, unlike MaterialColor, so the icon color has a value before
    /// any assignment.
    /// </summary>
    private Color _materialIconColor = AppColors.EmbroideryMenuButtonActiveIconColor;
    public Color MaterialIconColor
    {
        get => _materialIconColor;
        set => SetProperty(ref _materialIconColor, value);
    }

    private string _iconTopLeft;
    public string IconTopLeft
    {
        get => _iconTopLeft;
        set => SetProperty(ref _iconTopLeft, value);
    }

    private string _iconTopMiddle;
    public string IconTopMiddle
    {
        get => _iconTopMiddle;
        set => SetProperty(ref _iconTopMiddle, value);
    }
    
    private string _iconTopRight;
    public string IconTopRight
    {
        get => _iconTopRight;
        set => SetProperty(ref _iconTopRight, value);
    }

    private string _iconCenterLeft;
    public string IconCenterLeft
    {
        get => _iconCenterLeft;
        set => SetProperty(ref _iconCenterLeft, value);
    }
    
    private string _iconCenterMiddle;
    public string IconCenterMiddle
    {
        get => _iconCenterMiddle;
        set => SetProperty(ref _iconCenterMiddle, value);
    }

    private string _iconCenterRight;
    public string IconCenterRight
    {
        get => _iconCenterRight;
        set => SetProperty(ref _iconCenterRight, value);
    }

    private string _iconBottomLeft;
    public string IconBottomLeft
    {
        get => _iconBottomLeft;
        set => SetProperty(ref _iconBottomLeft, value);
    }
    
    private string _iconBottomMiddle;
    public string IconBottomMiddle
    {
        get => _iconBottomMiddle;
        set => SetProperty(ref _iconBottomMiddle, value);
    }

    private string _iconBottomRight;
    public string IconBottomRight
    {
        get => _iconBottomRight;
        set => SetProperty(ref _iconBottomRight, value);
    }
    
    private int _subNumber = -1;

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    private bool _isAllPathElementForCutting;
    public bool IsAllPathElementForCutting
    {
        get => _isAllPathElementForCutting;
        set => SetProperty(ref _isAllPathElementForCutting, value);
    }

    /// <summary>
    /// This is an auto-property that raises no change notification, so bindings do not pick up
    /// later changes. Only code in the same assembly can set it.
    /// </summary>
    public bool ContainsPathsToPrint { get; internal set; }
    
    public bool ContainsPathsToSendToCutter { get; internal set; }
    
    private List<CraftingDocumentNS.ICraftingDocumentElement> elementsToRemove = new();
    /// <summary>
    /// The default settings object is built from this size string and is replaced whole when the
    /// property is assigned.
    /// </summary>
    private CraftingMaterialColorSettings craftingMaterialColorSettings = new("12-inch-by-12-inch");
    private CraftingDocumentNS.ICraftingDocument currentDocument;
    private CraftingProjectViewModel.EDocumentType eDocumentType;
    private CraftingMaterialItem _selectedCraftingMaterial;
}

/// <summary>
/// Adds no members and exists only as a separate type.
/// </summary>
public class CraftingProjectMaterialElement : CraftingProjectMaterialItem
{
    
}

/// <summary>
/// The selector ignores both the item and its container.
/// </summary>
class CraftingProjectMaterialTemplateSelector : DataTemplateSelector
{
    public DataTemplate ElementTemplate { get; set; }

    /// <summary>
    /// Every item gets ElementTemplate, which is null if it was never set.
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        return ElementTemplate;
    }
}
