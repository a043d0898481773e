/*
 * Finishes once any item in the source satisfies the predicate, rechecked on each read. An empty
 * source stays unfinished, and writing finished does not affect what is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Coroutine.Returns
{
	public class WaitForAny<T> : CoroutineReturn {
		private readonly IEnumerable<T> enumerable;
		private readonly Func<T, bool> expression;

		public WaitForAny(IEnumerable<T> enumerable, Func<T, bool> expression) {
			this.enumerable = enumerable;
			this.expression = expression;
		}

		public override bool finished {
			get => enumerable.Any(expression);
			set => base.finished = value;
		}
	}
}
