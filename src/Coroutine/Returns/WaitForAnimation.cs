/*
 * Waits for a named animator state to start and then stop on one of the given layers, defaulting
 * to layer 0. Each read of finished advances a two-phase check: first it looks for the state on
 * any listed layer and remembers which one, then it finishes once that layer's current state
 * differs.
 */
using UnityEngine;

namespace Assets.Scripts.Coroutine.Returns
{
	public class WaitForAnimation : CoroutineReturn {
		private Animator animator;
		private int nameHash;
		private int[] potentialLayers;
		private bool animationUnderway;
		private int currentLayer;

		public WaitForAnimation(Animator animator, string animationName, int[] layers = null) {
			if (layers == null) {
				layers = new int[1];
			}
			this.potentialLayers = layers;
			this.animator = animator;
			nameHash = Animator.StringToHash(animationName);
		}

		public override bool finished {
			get {
				if (!animationUnderway) {
					animationUnderway = HasAnimationBegun();
				} else {
					return HasAnimationEnded();
				}
				return false;
			}
			set => base.finished = value;
		}

		private bool HasAnimationBegun() {
			foreach (int layer in potentialLayers) {
				// Short name hashes are compared, so animationName must be the state's own name,
				// not its full path.
				int animHash = animator.GetCurrentAnimatorStateInfo(layer).shortNameHash;
				if (nameHash == animHash) {
					currentLayer = layer;
					return true;
				}
			}
			return false;
		}
		
		private bool HasAnimationEnded() {
			int animHash = animator.GetCurrentAnimatorStateInfo(currentLayer).shortNameHash;
			return !(nameHash == animHash);
		}
	}
}
