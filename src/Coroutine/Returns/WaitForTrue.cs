/*
 * Finishes whenever the delegate returns true; it is invoked on every read, so a condition that is
 * already true costs no wait.
 */
using System;

namespace Assets.Scripts.Coroutine.Returns
{
	public class WaitForTrue : CoroutineReturn
	{
		private readonly Func<bool> expression;

		public WaitForTrue(Func<bool> expression) {
			this.expression = expression;
		}
		
		public override bool finished {
			get => expression.Invoke();
			set => base.finished = value;
		}
	}
}
