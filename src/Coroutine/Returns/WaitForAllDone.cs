using Assets.Scripts.Utilities.Extensions;

namespace Assets.Scripts.Coroutine.Returns
{
	public class WaitForAllDone : CoroutineReturn {
		private int remaining;

		/// <summary>
		/// With no routines it finishes at once. A routine that already finished before this is
		/// built counts as done.
		/// </summary>
		public WaitForAllDone(params RadicalRoutine[] routines) {
			remaining = routines.Length;
			routines.ForEach(r => { if (r.IsFinished) remaining--; else r.Finished += TargetFinished; });
		}

		private void TargetFinished() {
			remaining--;
		}

		public override bool finished {
			get => remaining == 0;
			set => base.finished = value;
		}
	}
}
