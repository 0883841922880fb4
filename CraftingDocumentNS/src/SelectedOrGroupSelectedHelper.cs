using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CraftingDocumentNS
{
	public class SelectedOrGroupSelectedHelper
	{
		/// <summary>
		/// Caches the result per group for the lifetime of this helper; selection changes after a
		/// lookup are not seen, so use a new instance for each selection state.
		/// </summary>
		Dictionary<ICraftingDocumentElement, bool> isGroupSelected = new Dictionary<ICraftingDocumentElement, bool>();

		// checks if the group is selected, which is true iff all of the group's members are selected
		bool IsGroupSelected(ICraftingDocumentElement ge)
		{
			if (isGroupSelected.ContainsKey(ge))
			{
				return isGroupSelected[ge];
			}
			// Nested groups count as selected only when all their members are; a group with no
			// children counts as selected.
			foreach (var item in (ge as ICraftingDocumentElementWithChildren).GetChildList())
			{
				if (item.IsGroupType() && item != null)
				{
					var group = item;
					if (IsGroupSelected(group))
					{
						continue;
					}
					else
					{
						isGroupSelected[ge] = false;
						return false;
					}
				}
				else if (!item.IsSelected)
				{
					isGroupSelected[ge] = false;
					return false;
				}

			}
			isGroupSelected[ge] = true;
			return true;
		}

		// checks if the item is selected, or is a group that's selected
		public bool IsSelectedOrGroupSelected(ICraftingDocumentElement elem)
		{
			// Groups are judged by their members instead of their own selection flag.
			if (elem.IsGroupType() && elem != null)
			{
				var group = elem;
				return IsGroupSelected(group);
			}
			else
			{
				return elem.IsSelected;
			}
		}
	}
}
