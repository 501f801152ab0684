namespace Zalretec.Framework
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Extension methods for enumerables.
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Performs <paramref name="action"/> on each element of <paramref name="source"/>.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			// The source is enumerated once, eagerly. An exception thrown by action ends the loop.
			foreach (var item in source)
			{
				action(item);
			}
		}
	}
}
