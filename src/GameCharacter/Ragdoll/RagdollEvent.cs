/*
 * Announces that a character has been replaced by its ragdoll, carrying the killing strike and the
 * ragdoll object. Both are set only in the constructor.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Ragdoll
{
    public class RagdollEvent: GameEvent
    {
        public StrikeInfo Strike { get; }
        public GameObject NewBody { get; }

        public RagdollEvent(StrikeInfo strike, GameObject newBody)
        {
            Strike = strike;
            NewBody = newBody;
        }
    }
}
