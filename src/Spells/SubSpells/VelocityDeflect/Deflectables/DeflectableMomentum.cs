/*
 * Turns a deflect into character movement: it sets the mover's velocity from the force and ends
 * every Motion on the object early.
 */
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Transformation.MotionCurves;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using Motion = Assets.Scripts.GameCharacter.Transformation.MotionCurves.Motion;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables
{
	public class DeflectableMomentum : HorseBehaviour, Deflectable
	{
		[SerializeField]
		private float multiplier = 1;
		[SerializeField]
		private float flyingEffect = 0.1f;

		[CompRef]
		private CharacterMover mover;
		private Motion[] motions;

		private void Start()
		{
			motions = GetComponents<Motion>();
		}

		public void Deflect(Vector3 force)
		{
			// Removes the force's part along the character's up axis but keeps its full magnitude.
			// For example, (3,4,0) with up (0,1,0) becomes (5,0,0).
			force = Vector3.ProjectOnPlane(force, transform.up).normalized * force.magnitude; //Project on the character's plane
			force += transform.up * flyingEffect; //Add upward motion
			// This replaces the velocity outright; it is not added to the current velocity.
			mover.Velocity = force * multiplier;

			foreach (var motion in motions)
			{
				motion.EndMotionEarly();
			}
		}
	}
}
