using CommunityToolkit.Mvvm.ComponentModel;
using CraftingDocumentNS;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views
{
    /// <summary>
    /// One cell of the canvas film strip, holding the document element it shows. The colours follow IsSelected.
    /// </summary>
    public partial class FilmStripCraftingItem : ObservableObject
    {
        public ICraftingDocumentElement CraftingElement { get; set; }

        [ObservableProperty] bool isDragOver;
        [ObservableProperty] bool isVisible = true;
        [ObservableProperty] bool isIconsVisible;
        [ObservableProperty] bool isProtected;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(AreaBackgroundColor), nameof(IconColor))]
        bool isSelected;

        public Color AreaBackgroundColor => IsSelected ? AppColors.EmbroideryMenuButtonIconColor : AppColors.EmbroideryPanelColor;
        public Color IconColor => IsSelected ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;
    }

    /// <summary>The empty cell before the first element (holds the root element).</summary>
    public class FilmStripCraftingStartItem : FilmStripCraftingItem { }

    /// <summary>The empty cell after the last element (holds the root element).</summary>
    public class FilmStripCraftingEndItem : FilmStripCraftingItem { }

    /// <summary>The header cell placed before a group's elements.</summary>
    public class FilmStripCraftingHeader : FilmStripCraftingItem
    {
        public string CellFirstIcon => FontIcons.Group;
    }

    /// <summary>The strip's leading icon; dragging over it targets the empty start item.</summary>
    public class FilmStripCraftingIcon : FilmStripCraftingItem
    {
        public FilmStripCraftingStartItem EmptyStartItem { get; set; }
    }
}

namespace Cyvarix.Crafting.Views.Controls
{
    /// <summary>
    /// A film-strip cell of one element: Index counts every element from 1, SequenceNumber counts the cut order.
    /// </summary>
    public partial class FilmStripCraftingElement : FilmStripCraftingItem
    {
        public int Index { get; set; }
        public int SequenceNumber { get; set; }
        public int GroupLastSequence { get; set; }
        public CraftingElementType ElementType { get; set; }
        [ObservableProperty] bool isDragging;
    }
}
