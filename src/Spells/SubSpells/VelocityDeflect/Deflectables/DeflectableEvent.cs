/*
 * Exposes a deflect as a UnityEvent carrying the force, so listeners can be wired in the inspector
 * or through OnDeflect.
 */
using Assets.Scripts.HorseLibs;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables
{
	public class DeflectableEvent : HorseBehaviour, Deflectable
	{
		[SerializeField]
		private DeflectEvent onDeflect;

		public event UnityAction<Vector3> OnDeflect
		{
			add { onDeflect.AddListener(value); }
			remove { onDeflect.RemoveListener(value); }
		}

		public virtual void Deflect(Vector3 force)
		{
			onDeflect.Invoke(force);
		}

		public GameObject GameObject { get => gameObject; }
	}

	/// <summary>
	/// A concrete non-generic subclass, so Unity can serialize the event field and show it in the
	/// inspector.
	/// </summary>
	[Serializable]
	public class DeflectEvent : UnityEvent<Vector3>
	{

	}
}
