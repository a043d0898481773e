/*
 * Inspector-assignable events that hand a StrikeInfo to listeners, one for damage and one for
 * death.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Vitals
{
    [System.Serializable]
    public class EntityEvents
    {
        public EntityEvent damagedEvents;
        public EntityEvent killedEvents;
    }

    /// <summary>
    /// Unity serializes concrete UnityEvent subclasses, so this empty subclass makes the StrikeInfo
    /// event editable in the inspector.
    /// </summary>
    [System.Serializable]
    public class EntityEvent : UnityEngine.Events.UnityEvent<StrikeInfo> {}
}
