using System.Collections.Generic;

namespace EmberPlusView
{
	internal static class ObjectExtensions
	{
		/// <summary>
		/// A sequence that holds just the item, for example to start a list with it.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(this T item)
		{
			yield return item;
		}
	}
}
