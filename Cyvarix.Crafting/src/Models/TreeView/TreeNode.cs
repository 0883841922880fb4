using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.Models.TreeView;

/// <summary>
/// What every node offers whatever its value type: how deep it sits.
/// </summary>
public interface ITreeNode
{
    int Depth { get; }
}

/// <summary>
/// The children of one node; a node added here gets that node as its parent.
/// </summary>
public class TreeNodeList<T> : ObservableCollection<ITreeNode<T>>, ITreeNodeList<T>
{
    public ITreeNode<T> Parent { get; }

    public TreeNodeList(ITreeNode<T> parent) => Parent = parent;

    public new ITreeNode<T> Add(ITreeNode<T> node)
    {
        base.Add(node);
        return node;
    }

    protected override void InsertItem(int index, ITreeNode<T> item)
    {
        item.SetParent(Parent, false);
        base.InsertItem(index, item);
    }
}

/// <summary>
/// A node that is its own value (class AppTreeNode : TreeNode&lt;AppTreeNode&gt;).
/// </summary>
public class TreeNode<T> : ObservableObject, ITreeNode<T>
{
    ITreeNode<T> _parent;

    public TreeNode() => Children = new TreeNodeList<T>(this);

    public ITreeNode<T> Root => _parent == null ? null : (_parent.Root ?? _parent);

    public ITreeNode<T> Parent { get => _parent; set => SetParent(value); }

    public void SetParent(ITreeNode<T> node, bool updateChildNodes = true)
    {
        if (_parent == node) return;
        if (updateChildNodes) _parent?.Children.Remove(this);
        _parent = node;
        if (updateChildNodes && node != null && !node.Children.Contains(this)) node.Children.Add(this);
        OnPropertyChanged(nameof(Parent));
        OnPropertyChanged(nameof(Depth));
    }

    public T Value { get; set; }

    public TreeNodeList<T> Children { get; }

    public int Depth => _parent == null ? 0 : _parent.Depth + 1;
}
