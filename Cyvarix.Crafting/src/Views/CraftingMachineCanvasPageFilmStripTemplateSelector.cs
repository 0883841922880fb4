using CraftingDocumentNS;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Picks the film strip cell of an item: the empty start and end cells, a group's header, a group, an element at
/// the top level, in a group, or in a group inside a group (the last child of a group gets the closing cell).
/// </summary>
public class CraftingMachineCanvasPageFilmStripTemplateSelector : DataTemplateSelector
{
    public DataTemplate ElementTemplate { get; set; }
    public DataTemplate ElementInGroupTemplate { get; set; }
    public DataTemplate ElementInGroupLastTemplate { get; set; }
    public DataTemplate SubGroupElementTemplate { get; set; }
    public DataTemplate SubGroupElementLastTemplate { get; set; }
    public DataTemplate GroupElementTemplate { get; set; }
    public DataTemplate GroupHeaderTemplate { get; set; }
    public DataTemplate EmptyStartItemTemplate { get; set; }
    public DataTemplate EmptyEndItemTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        switch (item)
        {
            case FilmStripCraftingStartItem: return EmptyStartItemTemplate;
            case FilmStripCraftingEndItem: return EmptyEndItemTemplate;
            case FilmStripCraftingHeader: return GroupHeaderTemplate;
        }
        var element = ((FilmStripCraftingItem)item).CraftingElement;
        if (element.IsGroupType()) return GroupElementTemplate;
        var parent = element.Parent;
        if (parent == null || parent.ElementType() == CraftingElementType.root) return ElementTemplate;
        var last = parent.Children.LastOrDefault() == element;
        if (parent.Parent == null || parent.Parent.ElementType() == CraftingElementType.root)
            return last ? ElementInGroupLastTemplate : ElementInGroupTemplate;
        return last ? SubGroupElementLastTemplate : SubGroupElementTemplate;
    }
}
