using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace CraftingDocumentNS
{
    /// <summary>
    /// The document root as callers see it: the element that holds every top-level element.
    /// </summary>
    public interface IRootElement : ICraftingDocumentElement
    {
    }

    /// <summary>
    /// The tree root of a CraftingDocument. It is never selected, hidden, locked or outside the
    /// canvas; its children are written straight into the ccm element.
    /// </summary>
    internal class RootElement : IRootElement, ICloneable, ICraftingDocumentElementWithChildren
    {
        bool ICraftingDocumentElementWithChildren.IsRootElement => true;

        private List<ICraftingDocumentElement> _children = new List<ICraftingDocumentElement>();

        public bool IsTransformed { get; set; } = false;
        public bool IsCuttingCompleted { get; set; } = false;
        public bool IsShiftIgnored { get; set; } = false;
        public bool IsDisableResize { get; set; } = false;
        public bool ForMultiply { get; set; } = false;

        /// <summary>
        /// Deep copy: each child is cloned and re-parented to the new root.
        /// </summary>
        public object Clone()
        {
            var clone = new RootElement()
            {
                Transform = (CraftingMatrix)Transform?.Clone(),
                Name = Name,
                IsAttached = IsAttached,
                IsExpanded = IsExpanded,
                IsDisableResize = IsDisableResize,
                ForMultiply = ForMultiply,
            };
            clone.ReplaceChildren(_children.Select(src => (ICraftingDocumentElement)src.Clone()).ToList());
            return clone;
        }

        public IEnumerable<ICraftingDocumentElement> Children => _children;
        public CraftingMatrix Transform { get; set; }
        public string Name { get; set; }
        public int Identifier { get; set; }
        public bool IsAttached { get; set; }
        public bool IsExpanded { get; set; }
        public ICraftingDocumentElement Parent { get => null; set { } }
        public bool IsSelected { get => false; set { } }
        public bool IsOutsideCanvas { get => false; set { } }
        public bool IsHidden { get => false; set { } }
        public bool IsLocked { get => false; set { } }

        public List<ICraftingDocumentElement> GetChildList() { return _children; }

        /// <summary>
        /// Takes the list as the new children and makes this root their parent.
        /// </summary>
        public void ReplaceChildren(List<ICraftingDocumentElement> children)
        {
            _children = children;
            foreach (var c in _children)
                c.Parent = this;
        }

        /// <summary>
        /// Writes the children into the element the caller has opened (ccm); the root has no tag of
        /// its own.
        /// </summary>
        public void Write(XmlWriter xtw, bool includeChildElements)
        {
            if (!includeChildElements)
                return;
            foreach (var c in _children)
                ((ICraftingElementXml)c).Write(xtw, true);
        }
    }
}
