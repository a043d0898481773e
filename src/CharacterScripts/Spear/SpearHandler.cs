/*
 * Draw stores the target and fires onDraw; Retract clears Target to null before firing onRetract,
 * so listeners always see the updated value.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.CharacterScripts.Spear
{
	public class SpearHandler : HorseBehaviour {
		public GameObject Target { get; private set; }
		[Header("Events")]
		[SerializeField] private UnityEvent onDraw;
		[SerializeField] private UnityEvent onRetract;

		public void Draw(GameObject target) {
			Target = target;
			onDraw.Invoke();
		}

		public void Retract() {
			Target = null;
			onRetract.Invoke();
		}
	}
}
