using System.ComponentModel;
using Cyvarix.Crafting.Models.TreeView;

namespace Cyvarix.Crafting.Models.TreeView;

/// <summary>
/// Main TreeView interface. For <seealso cref="TreeNodeList{T}"/>.
/// </summary>
public interface ITreeNode<T> : ITreeNode, INotifyPropertyChanged
{
    #region Properties
    /// <summary>
    /// The base node
    /// </summary>
    ITreeNode<T> Root { get; }//null if this is a root

    /// <summary>
    /// The previous node
    /// </summary>
    ITreeNode<T> Parent { get; set; } //null for root note
    /// <summary>
    /// This sets the same link as the Parent setter, plus a flag that is true when omitted.
    /// </summary>
    void SetParent(ITreeNode<T> Node, bool UpdateChildNodes = true);
    /// <summary>
    /// The value of this node
    /// </summary>
    T Value { get; set; }
    /// <summary>
    /// The branches that are below this node
    /// </summary>
    TreeNodeList<T> Children { get; }
    #endregion
}//ITreeNode<T>

/// <summary>
/// Says whether a node joined or left a list.
/// </summary>
public enum NodeChangeType
{
    NodeAdded,
    NodeRemoved
}//ENM:NodeChangeType

#region UpDown
/// <summary>
/// Direction for walking a tree: from the root down, or from the leaves up.
/// </summary>
public enum UpDownTraversalType
{
    TopDown,
    BottomUp
}
#endregion
