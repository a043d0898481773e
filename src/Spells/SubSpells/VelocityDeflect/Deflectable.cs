using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect
{
	/// <summary>
	/// A component that reacts to a velocity-deflect push.
	/// </summary>
	public interface Deflectable
	{
		void Deflect(Vector3 force);
	}
}
