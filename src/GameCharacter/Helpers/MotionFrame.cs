/*
 * Immutable snapshot of average movement per second, both in 3D and as a flat 2D value, plus an
 * average rotation axis and rotation speed; the constructor sets every field once.
 */
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Helpers {
	public struct MotionFrame {
		public readonly Vector3 AverageMovePerSecond;
		public readonly Vector2 AverageFlatMovePerSecond;
		public readonly Vector3 AverageRotateAxis;
		public readonly float AverageRotatePerSecond;

		public MotionFrame(Vector3 averageMovePerSecond, Vector2 averageFlatMovePerSecond, Vector3 averageRotateAxis,
			float averageRotatePerSecond) {
			AverageMovePerSecond = averageMovePerSecond;
			AverageFlatMovePerSecond = averageFlatMovePerSecond;
			AverageRotateAxis = averageRotateAxis;
			AverageRotatePerSecond = averageRotatePerSecond;
		}
	}
}
