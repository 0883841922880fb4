using System.Collections;

namespace Cyvarix.Crafting.Views.Controls.TreeView;

/// <summary>
/// Shows a tree of nodes (ITreeNode&lt;T&gt;): each node gets a view from NodeCreationFactory holding a
/// header from HeaderCreationFactory, bound to the node, above its children, which show while the node
/// is expanded.
/// </summary>
public class TreeView : ContentView
{
    public static readonly BindableProperty RootNodesProperty = BindableProperty.Create(nameof(RootNodes), typeof(IEnumerable),
        typeof(TreeView), null, propertyChanged: (b, _, _) => ((TreeView)b).Rebuild());

    public IEnumerable RootNodes
    {
        get => (IEnumerable)GetValue(RootNodesProperty);
        set => SetValue(RootNodesProperty, value);
    }

    public Func<TreeNodeView> NodeCreationFactory { get; set; } = () => new TreeNodeView();
    public Func<View> HeaderCreationFactory { get; set; } = () => new Label();

    readonly VerticalStackLayout _rootLayout = new();

    public TreeView() => Content = _rootLayout;

    void Rebuild()
    {
        _rootLayout.Clear();
        foreach (var node in RootNodes ?? Array.Empty<object>())
            _rootLayout.Add(CreateNodeView(node));
    }

    TreeNodeView CreateNodeView(object node)
    {
        var view = NodeCreationFactory();
        view.BindingContext = node;
        view.Header = HeaderCreationFactory();
        if (node.GetType().GetProperty("Children")?.GetValue(node) is IEnumerable children)
            foreach (var child in children)
                view.ChildrenLayout.Add(CreateNodeView(child));
        return view;
    }
}

/// <summary>
/// One node of a TreeView: its header, then its children while the node's IsExpanded is true.
/// </summary>
public class TreeNodeView : ContentView
{
    readonly VerticalStackLayout _layout = new();
    View _header;

    public VerticalStackLayout ChildrenLayout { get; } = new();

    public TreeNodeView()
    {
        ChildrenLayout.SetBinding(IsVisibleProperty, "IsExpanded");
        _layout.Add(ChildrenLayout);
        Content = _layout;
    }

    public View Header
    {
        get => _header;
        set
        {
            if (_header != null)
                _layout.Remove(_header);
            _header = value;
            if (value != null)
                _layout.Insert(0, value);
        }
    }
}
