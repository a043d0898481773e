/*
 * Wraps an enumerator so it can yield CoroutineReturn objects. Execute polls each one's finished
 * flag once per step, passes any other yielded value through unchanged, and stops early on
 * cancellation. On the step that ends it, Cancelled and Finished fire and then IsFinished is set.
 */
using System;
using System.Collections;

namespace Assets.Scripts.Coroutine
{
	public class RadicalRoutine {
		private bool cancel;
		public IEnumerator enumerator;

		public event Action Cancelled;
		public event Action Finished;

		public bool IsFinished { get; private set; }

		/// <summary>
		/// The flag is read only at the outer loop's check, so a routine already waiting on a
		/// CoroutineReturn keeps waiting until that return finishes or sets its own cancel.
		/// </summary>
		public void Cancel() {
			cancel = true;
		}

		public static IEnumerator Run(IEnumerator extendedCoRoutine) {
			// Each Run gets its own instance, so cancelling one routine cannot end the others.
			return Create(extendedCoRoutine).enumerator;
		}

		public static RadicalRoutine Create(IEnumerator extendedCoRoutine) {
			RadicalRoutine routine = new RadicalRoutine();
			routine.enumerator = routine.Execute(extendedCoRoutine);
			return routine;
		}

		private IEnumerator Execute(IEnumerator extendedCoRoutine) {
			while (!cancel && extendedCoRoutine != null && extendedCoRoutine.MoveNext()) {
				object current = extendedCoRoutine.Current;
				if (current is CoroutineReturn cr) {
					if (cr.cancel) {
						cancel = true;
						break;
					}
					// A return that is already finished at its first check costs no frame.
					while (!cr.finished) {
						if (cr.cancel) {
							cancel = true;
							break;
						}

						yield return 0;
					}
				} else {
					yield return current;
				}
			}

			if (cancel) {
				Cancelled?.Invoke();
			}

			Finished?.Invoke();

			IsFinished = true;
		}
	}
}
