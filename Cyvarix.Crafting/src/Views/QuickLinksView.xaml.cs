/*
 * Passes selection changes from the collection on to ItemSelected and turns a tapped
 * QuickLinkModel into the collection's selection.
 */
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views;

public partial class QuickLinksView : ContentView
{
    public event EventHandler<SelectionChangedEventArgs>? ItemSelected;

    public QuickLinksView()
    {
        InitializeComponent();
    }

    void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a QuickLinkModel as the first current item is passed on, so a cleared, empty
        // selection raises nothing.
        if (e.CurrentSelection.FirstOrDefault() is QuickLinkModel model)
        {
            ItemSelected?.Invoke(this, e);
        }
    }

    public void UnsubscribeEvents()
    {
        // 確保取消訂閱 CollectionView 的 SelectionChanged 事件
        this.collection.SelectionChanged -= OnSelectionChanged;
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is QuickLinkModel model)
        {
            // A tap whose parameter is not a QuickLinkModel leaves the selection unchanged.
            collection.SelectedItem = model;
        }
    }
}
