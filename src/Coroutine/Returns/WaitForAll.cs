/*
 * Finishes when every item in the source satisfies the predicate, rechecked on each read. An empty
 * source finishes at once, and writing finished does not change what is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Coroutine.Returns
{
	public class WaitForAll<T> : CoroutineReturn {
		private readonly IEnumerable<T> enumerable;
		private readonly Func<T, bool> expression;

		public WaitForAll(IEnumerable<T> enumerable, Func<T, bool> expression) {
			this.enumerable = enumerable;
			this.expression = expression;
		}

		public override bool finished {
			get => enumerable.All(expression);
			set => base.finished = value;
		}
	}
}
