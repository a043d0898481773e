/*
 * Extension shortcuts that build the collection-based CoroutineReturn waits from a source and a
 * predicate. Each wait re-runs the predicate over the source every time finished is read.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Coroutine.Returns
{
	public static class CoroutineEnumerableExtensions {
		public static WaitForAll<T> WaitForAll<T>(this IEnumerable<T> source, Func<T, bool> expression) {
			return new WaitForAll<T>(source, expression);
		}

		public static WaitForAny<T> WaitForAny<T>(this IEnumerable<T> source, Func<T, bool> expression) {
			return new WaitForAny<T>(source, expression);
		}

		/// <summary>
		/// An int literal picks this count overload, so passing 1 means more than one match, not a
		/// ratio; pass 1f for the ratio form.
		/// </summary>
		public static WaitForMoreThan<T> WaitForMoreThan<T>(this IEnumerable<T> source, Func<T, bool> expression, int minimumCount) {
			return new WaitForMoreThan<T>(source, expression, minimumCount);
		}

		public static WaitForMoreThan<T> WaitForMoreThan<T>(this IEnumerable<T> source, Func<T, bool> expression, float minimumRatio) {
			return new WaitForMoreThan<T>(source, expression, minimumRatio);
		}

		public static WaitForLessThan<T> WaitForLessThan<T>(this IEnumerable<T> source, Func<T, bool> expression, int maximumCount) {
			return new WaitForLessThan<T>(source, expression, maximumCount);
		}
		
		public static WaitForLessThan<T> WaitForLessThan<T>(this IEnumerable<T> source, Func<T, bool> expression, float maximumRatio) {
			return new WaitForLessThan<T>(source, expression, maximumRatio);
		}
	}
}
