using UnityEngine;

namespace Assets.Scripts.Application.Event
{
    /// <summary>
    /// Games events are the basic abstraction for what occurs when a game state changes.
    /// For example, one of these could be generated on collision or on character death.
    /// 
    /// GameEvents should be structs, but these are weird in Unity so we'll have this
    /// abstract class until that feature is added.
    /// </summary>
    public abstract class GameEvent
	{
		/// <summary>
		/// Null when the parameterless constructor is used. The setter is private, so the cause is
		/// fixed at construction.
		/// </summary>
		public GameObject Cause { get; private set; }

        public GameEvent(GameObject cause)
		{
            Cause = cause;
		}

        public GameEvent()
        {
        }
	}
}
