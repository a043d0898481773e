/*
 * Immutable segment from Start to End with a radius; Direction is End minus Start and is not
 * normalized.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities
{
	public struct Line
	{
		public readonly Vector3 Start;
		public readonly Vector3 End;
		public readonly float   Radius;

		public Vector3 Direction
		{
			get { return End - Start; }
		}

		public Line(Vector3 start, Vector3 end, float radius)
		{
			Start  = start;
			End    = end;
			Radius = radius;
		}
	}
}
