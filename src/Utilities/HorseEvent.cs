/*
 * Declares serializable, non-generic UnityEvent subclasses for float, int, GameObject and
 * StrikeInfo arguments, so these events can be serialized and wired up in the Unity inspector.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Utilities
{
	[System.Serializable]
	public class UnityEvent_Float : UnityEvent<float>
	{
	}

	[System.Serializable]
	public class UnityEvent_Int : UnityEvent<int>
	{
	}

	[System.Serializable]
	public class UnityEvent_GameObject : UnityEvent<GameObject>
	{
	}

	[System.Serializable]
	public class UnityEvent_StrikeInfo : UnityEvent<StrikeInfo>
	{
	}
}
