/*
 * Extensions on ICraftingDocument. Some route text through UTF-8 memory streams into the
 * stream-based CCM and SVG calls; one builds and inserts a one-segment SVG line; another selects
 * by rectangle. SelectByRectangle builds a SelectByRectangleAlgorithm whose PrepareData must run
 * before ApplyAlgorithm, because it fills the arrays that ApplyAlgorithm reads. A leaf is picked
 * only when its bounds lie wholly inside the rectangle. If its parent is a non-root group, every
 * sibling leaf and every leaf under a sibling group must also be among the leaves found inside.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace CraftingDocumentNS
{
	public static class ICraftingDocumentExtensions
	{
		/// <summary>
		/// Selects leaf nodes within the given rectangle.
		/// </summary>
		public static bool			SelectByRectangle(this ICraftingDocument document, (float left, float top, float right, float bottom) rectangle, bool isMultipleSelection)
		{
			var	algorithm = new SelectByRectangleAlgorithm()
			            {
				            Document = document,
				            Rect = rectangle,
				            IsMultipleSelection = isMultipleSelection
			    }; 

			algorithm.PrepareData();
			return algorithm.ApplyAlgorithm();
		}

		/// <summary>
		/// Inserts a straight horizontal or vertical line of lengthInMm as an SVG path named pathName, drawn in
		/// pathColor; false (nothing inserted) when there is no length.
		/// </summary>
		public static bool			InsertLine(this ICraftingDocument doc, string groupName, bool isHorizontalNotVertical, string pathName, string imageName, CraftingPathType pathType,
			string foregroundColour, string backgroundColour, string lineStyle, string projectId, float lengthInMm, string pathColor)
		{
			// The negated comparison also rejects NaN, along with zero and negative lengths.
			if (!(lengthInMm > 0))
				return false;
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			// For example, horizontal 40 mm gives the path M0 0 L40 0 in a 40 by 1 mm SVG. Each
			// viewBox dimension is raised to at least 1, so neither is zero.
			var (x2, y2) = isHorizontalNotVertical ? (lengthInMm, 0f) : (0f, lengthInMm);
			// Invariant culture keeps dots as decimal separators in the SVG, whatever the current
			// locale.
			var svg = string.Format(inv, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}mm\" height=\"{1}mm\" viewBox=\"0 0 {0} {1}\"><path d=\"M0 0 L{2} {3}\" stroke=\"{4}\" fill=\"none\"/></svg>",
				System.Math.Max(x2, 1f), System.Math.Max(y2, 1f), x2, y2, string.IsNullOrEmpty(pathColor) ? "#000000" : pathColor);
			using var stream = new MemoryStream(Encoding.UTF8.GetBytes(svg));
			doc.InsertSVG(stream, string.IsNullOrEmpty(pathName) ? "Line" : pathName, null);
			return true;
		}

		public static void			OpenCCM(this ICraftingDocument doc, string text)
		{
			using ( var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)) )
			{
				doc.OpenCCM(stream);
			}
		}

		public static string		SaveCCM(this ICraftingDocument doc, bool useSingleQuote = false)
		{
			using ( var stream = new MemoryStream() )
			{
				doc.SaveCCM(stream, useSingleQuote);
				stream.Flush();
				// ToArray copies the whole buffer regardless of the stream position, so no rewind
				// is needed after writing.
				var	bytes	=	stream.ToArray();
				return Encoding.UTF8.GetString(bytes);
			}
		}

		public static void			InsertSVG(this ICraftingDocument doc, string text, string objectName, int? DPI)
		{
			using ( var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)) )
			{
				doc.InsertSVG(stream, objectName, DPI);
			}
		}
	
	
		class SelectByRectangleAlgorithm
		{
			public (float left, float top, float right, float bottom) Rect {get; set;}
			public ICraftingDocument Document {get; set;} = default!;
			public bool IsMultipleSelection {get; set;}

			/// <summary>
			/// Leaves that were selected before the call, kept so that single selection can clear
			/// them and compare the before and after state.
			/// </summary>
			private (ICraftingElementLeaf, ICraftingDocumentElement)[] _leafsWereSelected = default!;
			/// <summary>
			/// Leaves whose bounds lie fully inside Rect, before the sibling filter is applied.
			/// </summary>
			private (ICraftingElementLeaf, ICraftingDocumentElement)[] _leafsSelectableSimple = default!;

			private bool	LeafIsInRectangle(ICraftingElementLeaf leaf, ICraftingDocumentElement elem)
			{
				var	(rcLeft, rcTop, rcRight, rcBottom)	=	Rect;

				// A leaf whose bounds call yields no SKRect is never inside. Edges that touch the
				// rectangle count as inside.
				if ( leaf.BoundingRectWithStrokesEtc(elem.GetTotalMatrix()) is SKRect rc )
				{
					if (	rcLeft <= rc.Left
						&&	rc.Right <= rcRight
						&&	rcTop <= rc.Top
						&&	rc.Bottom <= rcBottom )
					{
						return true;
					}
				}

				return false;
			}

			private (ICraftingElementLeaf?, ICraftingDocumentElementWithChildren?) 	FilterToLeafOrGroup(ICraftingDocumentElement elem)
			{
				if ( elem is ICraftingDocumentElementWithChildren group )
				{
					return (null, group);
				}
				else if ( elem is ICraftingElementLeaf leaf )
				{
					return (leaf, null);
				}
				else
				{
					throw new System.Exception("Unexpected case");
				}
			}

			private bool	IsNotSelectable(ICraftingElementLeaf? leafOnly, ICraftingDocumentElementWithChildren? groupOnly)
			{
				// Exactly one of the two must be set; both set or neither set counts as not
				// selectable.
				if ( new object?[]{leafOnly, groupOnly}.Count(x => x != null) == 1 )
				{
					if ( leafOnly != null )
					{
						// A leaf is not selectable unless it was found inside the rectangle.
						return !_leafsSelectableSimple.Any(le => le.Item1 == leafOnly && le.Item2 == leafOnly as ICraftingDocumentElement);
					}
					else
					{
						// A group is not selectable if any child, checked recursively, fails. An
						// empty group is selectable because Any over nothing is false.
						return groupOnly!.GetChildList().Select(x => FilterToLeafOrGroup(x)).Any(x => IsNotSelectable(x.Item1, x.Item2)) ? true : false;
					}
				}
				
				return true;
			}

			public void	PrepareData()
			{
				// Each leaf is paired with itself viewed as an element. The query is deferred, so
				// each ToArray below enumerates Document.Elements again.
				var	leafsAndLeafElem		=	Document.Elements.Where(x => x is ICraftingElementLeaf).Select(x => (x as ICraftingElementLeaf, x));
				_leafsWereSelected			=	leafsAndLeafElem.Where(x => x.Item2.IsSelected).ToArray();
				_leafsSelectableSimple		=	leafsAndLeafElem.Where(x => LeafIsInRectangle(x.Item1!, x.Item2)).ToArray()!;
			}

			public bool					ApplyAlgorithm()
			{
				var	leafsSelectable	=	_leafsSelectableSimple.Where(x => SelectableFilteredForSiblings(x.Item1, x.Item2)).ToArray();

				bool	anyEffect;
				if ( IsMultipleSelection )
				{
					bool	anyAdded	=	false;
					foreach ( var d in leafsSelectable )
					{
						if ( !d.Item2.IsSelected )
						{
							d.Item2.IsSelected	=	true;
							anyAdded			=	true;
						}
					}
					// In multiple mode the selection only grows, and the result is true when at
					// least one leaf newly became selected.
					anyEffect	=	anyAdded;
				}
				else
				{
					foreach ( var d in _leafsWereSelected )
					{
						d.Item2.IsSelected	=	false;
					}
					foreach ( var d in leafsSelectable )
					{
						d.Item2.IsSelected	=	true;
					}
					var	leafsSelectedAfter	=	Document.Elements.Where(x => x is ICraftingElementLeaf).Select(x => (x as ICraftingElementLeaf, x))
										.Where(x => x.Item2.IsSelected).ToArray();
					
					// Positions in Document.Elements of the leaves selected before and after are
					// compared in order. For example, before {2, 5} and after {2, 5} gives false,
					// even though both leaves were cleared and reselected.
					var	lookup		=	Document.Elements.Select((item, ix) => (item, ix)).ToArray();
					
					var ints1		=	_leafsWereSelected.Select(x => lookup.Where(x2 => x2.item == x.Item1 as ICraftingDocumentElement).First().ix).ToArray();
					var ints2		=	leafsSelectedAfter.Select(x => lookup.Where(x2 => x2.item == x.Item1 as ICraftingDocumentElement).First().ix).ToArray();

					anyEffect	=	!ints1.SequenceEqual(ints2);
				}
				
				return anyEffect;
			}

			private static IEnumerable<(ICraftingElementLeaf?, ICraftingDocumentElementWithChildren?)>	SiblingsOfLeaf(ICraftingElementLeaf leaf, ICraftingDocumentElement leafAsElem)
			{
				// focusing on leaf elements for now. tend to want to select those, and not their parent.
				if ( leafAsElem.Parent is ICraftingDocumentElement parent )
				{
					if ( parent is ICraftingDocumentElementWithChildren group )
					{
						// Leaves directly under the root get no siblings, so only the rectangle
						// test filters them.
						if ( group.IsRootElement == false )
						{
							var children	=	group.GetChildList();
							using var		en	=	children.GetEnumerator();
							while ( en.MoveNext() )
							{
								var	otherElem	=	en.Current;
								// The leaf itself is skipped by reference, so it is not counted as
								// its own sibling.
								if(  ReferenceEquals(otherElem, leafAsElem) )
								{
									continue;
								}

								if ( otherElem is ICraftingElementLeaf ice )
								{
									yield return (ice, null);
								}
								else if ( otherElem is ICraftingDocumentElementWithChildren ice2 )
								{
									yield return (null, ice2);
								}
							}
						}
					}
				}
			}

			private bool	SelectableFilteredForSiblings(ICraftingElementLeaf leaf, ICraftingDocumentElement leafAsElem)
			{
				// The leaf is rejected when any sibling leaf or group is not selectable.
				if ( SiblingsOfLeaf(leaf, leafAsElem).Any(leaf_group => IsNotSelectable(leaf_group.Item1, leaf_group.Item2)) )
				{
					return false;
				}
				return true;
			}
		}
	}
}
