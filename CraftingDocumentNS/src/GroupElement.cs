/*
 * Holds a group element that owns an ordered list of child elements and applies one transform and
 * name to them as a unit. Read builds the children from XML child nodes through ElementFactory and
 * sets each child's Parent to the group, and Clone deep-copies them and reparents the copies.
 * Hidden, locked and resize flags are derived from the children rather than stored, and their
 * setters do nothing. A small extension writes floats in invariant culture for the element
 * writers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace CraftingDocumentNS
{
    /// <summary>
    /// Formats with the invariant culture so saved numbers always use a dot decimal separator,
    /// whatever the machine's culture.
    /// </summary>
    internal static class FloatToInvariant
    {
        internal static string ToStringInvariant(this float f)
        {
            return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    internal class GroupElement : ICraftingDocumentElement, ICloneable, ICraftingElementXml, ICraftingDocumentElementWithChildren
    {
        bool ICraftingDocumentElementWithChildren.IsRootElement => false;

        private List<ICraftingDocumentElement> _children = new List<ICraftingDocumentElement>();
        
        public bool IsTransformed { get; set; } = false;
        public bool IsCuttingCompleted { get; set; } = false;
        public bool IsShiftIgnored { get; set; } = false;

        /// <summary>
        /// Each child is cloned through its own Clone, and the copy's Parent is pointed at the new
        /// group. The copies therefore never refer back to the source group.
        /// </summary>
        public object Clone()
        {
            var clone = new GroupElement()
            {
                Transform = (CraftingMatrix)Transform?.Clone(),
                Name = Name,
                IsAttached = IsAttached,
                IsExpanded = IsExpanded
            };
            clone._children = Children
                        .Select(src =>
                        {
                            var dst = (ICraftingDocumentElement)src.Clone();
                            dst.Parent = clone;
                            return dst;
                        })
                        .ToList();
            return clone;
        }
        public IEnumerable<ICraftingDocumentElement> Children => _children;
        public CraftingMatrix Transform { get; set; }
        public string Name { get; set; }
        public int Identifier { get; set; }
        public bool IsAttached { get; set; }
        public bool IsExpanded { get; set; } = false;
        public ICraftingDocumentElement Parent { get; set; }

        /// <summary>
        /// Groups never report selection, and assignments are ignored.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return false;   // Gruppen/Layers werden nie ausgewählt
            }
            set
            {
                //NOP
            }
        }
        public bool ForMultiply { get { return false; } set { } }

        public bool IsOutsideCanvas
        {
            get
            {
                return false;   // kann wahrscheinlich nicht outside sein
            }
            set
            {
                // NOP // kann wahrscheinlich nicht outside sein
            }
        }

        public bool IsHidden
        {
            get
            {
                // All returns true for an empty sequence, so a group with no children reports
                // itself as hidden. IsLocked below behaves the same way.
                return Children.All(x => x.IsHidden);
            }
            set
            {
                // NOP // kann wahrscheinlich nicht hidden sein
            }
        }
        public bool IsLocked
        {
            get
            {
                return Children.All(x => x.IsLocked);
            }
            set
            {
            }
        }

        public bool IsDisableResize
        {
            // Any returns false for an empty sequence, so a childless group is resizable. One
            // child with resizing disabled blocks resizing of the whole group.
            get => Children.Any(x => x.IsDisableResize);
            set {}
        }

        /// <summary>
        /// Returns the live list, so changes to it change the group directly, and elements added
        /// this way do not get their Parent set.
        /// </summary>
        public List<ICraftingDocumentElement> GetChildList() { return _children; }

        public void Write(XmlWriter xtw, bool includeChildElements)
        {
            xtw.WriteStartElement("g");
            xtw.WriteAttributeString("crafting-disableresize", IsDisableResize.ToString().ToLower());
            xtw.WriteAttributeString("attached", IsAttached ? "true" : "false");
            ElementFactory.WriteTransformAndName(xtw, Transform, Name);
            // Each child must implement ICraftingElementXml, because the cast fails otherwise.
            // Children are written recursively with their own children included.
            if (includeChildElements)
            {
                foreach (var c in _children)
                {
                    ((ICraftingElementXml)c).Write(xtw, true);
                }
            }
            xtw.WriteEndElement();
        }

        public void Read(XmlNode node)
        {
            var name = node.Attributes.GetNamedItem("name");
            if (name != null)
                Name = name.Value;

            var attached = node.Attributes.GetNamedItem("attached");
            // Only the exact text "true" sets the flag, and anything else leaves it unchanged.
            if (attached != null && attached.Value == "true")
                IsAttached = true;

            var transform = node.Attributes.GetNamedItem("transform");
            if (transform != null && ElementFactory.TryParse(transform.Value, out CraftingMatrix matrix))
                Transform = matrix;

            var disableResize = node.Attributes.GetNamedItem("crafting-disableresize");
            if (disableResize != null)
            {
                IsDisableResize = disableResize.Value == "true" ? true : false;
            }

            // Children are added in document order and each child's Parent is set right after it
            // is added, so the saved order is kept.
            foreach (var node2 in node.ChildNodes)
            {
                var child = ElementFactory.Create((XmlNode)node2);
                _children.Add(child);
                child.Parent = this;
            }
        }
    }
}
