/*
 * Two waits that count predicate matches in the source on every read. WaitForMoreThan finishes
 * when the count strictly exceeds its threshold, and WaitForLessThan when it falls strictly below
 * it. The ratio constructors turn a fraction of the source's size, taken once at construction,
 * into that threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Coroutine.Returns
{
	public class WaitForMoreThan<T> : CoroutineReturn {
		private readonly IEnumerable<T> enumerable;
		private readonly Func<T, bool> expression;
		private int minimumCount;

		public WaitForMoreThan(IEnumerable<T> enumerable, Func<T, bool> expression, int minimumCount) {
			this.enumerable = enumerable;
			this.expression = expression;
			this.minimumCount = minimumCount;
		}

		public WaitForMoreThan(IEnumerable<T> enumerable, Func<T, bool> expression, float minimumRatio) {
			this.enumerable = enumerable;
			this.expression = expression;
			// Mathf.RoundToInt sends halves to the even integer: 5 items at 0.5 gives 2.5, rounded
			// to 2, so three matches are needed.
			this.minimumCount = Mathf.RoundToInt(enumerable.Count() * minimumRatio);
		}

		public override bool finished {
			get => enumerable.Count(expression) > minimumCount;
			set => base.finished = value;
		}
	}

	public class WaitForLessThan<T> : CoroutineReturn {
		private readonly IEnumerable<T> enumerable;
		private readonly Func<T, bool> expression;
		private int maximumCount;

		public WaitForLessThan(IEnumerable<T> enumerable, Func<T, bool> expression, int maximumCount) {
			this.enumerable = enumerable;
			this.expression = expression;
			this.maximumCount = maximumCount;
		}

		public WaitForLessThan(IEnumerable<T> enumerable, Func<T, bool> expression, float maximumRatio) {
			this.enumerable = enumerable;
			this.expression = expression;
			this.maximumCount = Mathf.RoundToInt(enumerable.Count() * maximumRatio);
		}

		public override bool finished {
			// With 10 items and ratio 0.3 the threshold is 3, so this finishes at two or fewer
			// matches.
			get => enumerable.Count(expression) < maximumCount;
			set => base.finished = value;
		}
	}
}
