/*
 * Copy-based helpers for int arrays: each Append and Prepend returns a new array and leaves the
 * input untouched. StartsWith tests whether one array is a prefix of another.
 */
namespace EmberPlusView
{
	using System.Collections.Generic;
	using System.Linq;


	internal static class Int32ArrayExtensions
	{
		public static int[] Append(this int[] array, IEnumerable<int> items)
		{
			return array.Concat(items).ToArray();
		}


		public static int[] Append(this int[] array, params int[] items)
		{
			var result = new int[array.Length + items.Length];
			array.CopyTo(result, 0);
			System.Array.Copy(items, 0, result, array.Length, items.Length);
			return result;
		}


		public static int[] Prepend(this int[] array, IEnumerable<int> items)
		{
			return items.Concat(array).ToArray();
		}


		public static int[] Prepend(this int[] array, int item)
		{
			var result = new int[array.Length + 1];
			array.CopyTo(result, 1);
			result[0] = item;
			return result;
		}


		/// <summary>
		/// An empty items array is a prefix of anything. For example, [1,2,3] starts with [1,2] but
		/// not with [2].
		/// </summary>
		public static bool StartsWith(this int[] array, int[] items)
		{
			if (items.Length > array.Length) return false;

			for (int i = 0; i < items.Length; i++)
				if (array[i] != items[i])
					return false;

			return true;
		}
	}
}
