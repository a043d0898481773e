/*
 * In developer mode, lockKey locks onto the nearest active object carrying targetTag and announces
 * it with a DeveloperLockTargetEvent; unlockKey clears the lock and announces null. If the locked
 * object is deactivated, Update searches again once, and previouslyActive keeps a failed search
 * from repeating every frame.
 */
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.Developer {
	/// <summary>
	/// Locks any character targetting to the closest targetable gameobject
	/// </summary>
	[MonoDoc("Locks any character targetting to the closest targetable gameobject")]
	public class DeveloperLockTarget : HorseBehaviour {
		public HorseTag targetTag;
		public KeyCode lockKey = KeyCode.Keypad2;
		public KeyCode unlockKey = KeyCode.Keypad3;

		private Transform lockTarget;
		private bool previouslyActive;

		private void Start() {
			enabled = Config.GetBool("application/developer_mode");
		}

		private void Update() {
			if (Input.GetKeyDown(lockKey)) {
				FindTarget();
			}
			if (Input.GetKeyDown(unlockKey)) {
				// Clearing previouslyActive stops the lost-target check from searching again.
				lockTarget = null;
				previouslyActive = false;
				EventManager.Trigger(new DeveloperLockTargetEvent(null), gameObject);
			}

			if (previouslyActive && lockTarget != null && !lockTarget.gameObject.activeInHierarchy) {
				previouslyActive = false;
				FindTarget();
			}
		}

		private void FindTarget() {
			var all = HorseTagManager.Instance.Find(targetTag).Select(g => g.transform)
									 .Where(t => t.gameObject.activeInHierarchy).ToArray();
			if (all.Any()) {
				// Distance is measured from this object's position, so the nearest of several
				// tagged objects wins.
				lockTarget = all.MinBy(target => Vector3.Distance(transform.position, target.position));
				EventManager.Trigger(new DeveloperLockTargetEvent(lockTarget), gameObject);
				previouslyActive = true;
			} else {
				Logger.Warning($"No lockable targets found. Are you sure there is anything with the {HorseTagEnum.DEVELOPER_TARGET_LOCK} tag?");
				previouslyActive = false;
			}
		}

		private void OnDrawGizmos() {
			// Unity's object test is false for a destroyed target as well as a null one.
			if (lockTarget) {
				Gizmos.color = Color.red;
				Gizmos.DrawCube(lockTarget.position, Vector3.one * 2);
			}
		}
	}
}
