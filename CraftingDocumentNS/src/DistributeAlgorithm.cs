/*
 * Computes offsets that space items evenly along one axis, given each item's min and max edges.
 * Distribute fixes the item with the smallest min and the one with the largest max as ends and
 * orders the rest by center. For each of the rest it yields the index and the shift to add to its
 * position so that all gaps are equal. When one item holds both ends, DistributeCase1 spreads the
 * others inside that item's span instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CraftingDocumentNS
{
	public static class DistributeAlgorithm
	{
		public static IEnumerable<(int index, double distributedLoc)> Distribute<T>(IEnumerable<T> items, Func<T, double> itemMin, Func<T, double> itemMax) {

			var itemsIndexed = items.Select((item, index) => (item, index));
			// Because the method is an iterator, an empty sequence makes First throw only when the
			// result is enumerated.
			var first = itemsIndexed.OrderBy(ii => itemMin(ii.item)).First();
			var last = itemsIndexed.OrderBy(ii => itemMax(ii.item)).Last();

			if (first.index == last.index)
			{
				foreach (var ret in DistributeCase1(items, itemMin, itemMax, firstAndLast: first))
				{
					yield return ret;
				}
				yield break;
			}

			var mids = itemsIndexed.Where(ii => ii.index != first.index && ii.index != last.index).OrderBy(ii => GetLeftValue(ii)).ToList();

			double totalInverseSpace = itemMin(last.item) - itemMax(first.item);
			{
				// Calculate total inverse space
				double totalSize = 0;
				foreach (var midItem in mids)
				{
					totalSize += itemMax(midItem.item) - itemMin(midItem.item);
				}
				totalInverseSpace -= totalSize;
			}

			double space = totalInverseSpace / (mids.Count + 1);

			double currentX = itemMax(first.item);

			double GetLeftValue((T item, int) ii)
			{
				return itemMin(ii.item) * 0.5 + itemMax(ii.item) * 0.5;
			}

			foreach (var currentMid in mids)
			{
				currentX += space;
				// The yielded value is a shift, not a position, and currentX then moves to the
				// item's shifted max. For example, with first [0,10], last [80,90] and mids
				// [30,50] and [55,75], space is (70-40)/3 = 10. The shifts are -10 and -5, which
				// leaves gaps of 10.
				double distributedLoc = currentX - itemMin(currentMid.item);
				yield return (currentMid.index, distributedLoc);
				currentX = itemMax(currentMid.item) + distributedLoc;

			}
			yield break;

			static IEnumerable<(int index, double distributedLoc)> DistributeCase1(IEnumerable<T> items, Func<T, double> itemMin, Func<T, double> itemMax, (T item, int index) firstAndLast)
			{
				double GetLeftValue((T item, int) ii)
				{
					return itemMin(ii.item) * 0.5 + itemMax(ii.item) * 0.5;
				}

				var middles =
					items
					.Select((item, index) => (item, index))
					.OrderBy(ii => GetLeftValue(ii))
					.Where(ii => ii.index != firstAndLast.index)
					.ToList();

				double totalInverseSpace = itemMax(firstAndLast.item) - itemMin(firstAndLast.item);
				foreach (var midItem in middles)
				{
					totalInverseSpace -= itemMax(midItem.item) - itemMin(midItem.item);
				}
				totalInverseSpace /= middles.Count + 1;
				double currentX = itemMin(firstAndLast.item);

				foreach (var middle in middles)
				{
					currentX += totalInverseSpace;
					double distributedLoc = currentX - itemMin(middle.item);
					yield return (middle.index, distributedLoc);
					currentX = itemMax(middle.item) + distributedLoc;
				}
			}
		}
	}
}
