/*
 * Describes a change-notifying list of tree nodes. Its own Add returns the node, unlike the void
 * Add of IList.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Cyvarix.Crafting.Models.TreeView;

public interface ITreeNodeList<T> :
    IList<ITreeNode<T>>, INotifyPropertyChanged
{
    ITreeNode<T> Add(ITreeNode<T> node);
}
