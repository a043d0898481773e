/*
 * Carries a melee hit through the game event system, pairing the struck hit box with the strike
 * details. Both are fixed when the event is constructed.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee
{
    public class MeleeStrikeEvent : GameEvent
    {
        public CharacterHitBox Target { get; private set; }
        public StrikeInfo StrikeInfo { get; private set; }

        public MeleeStrikeEvent(CharacterHitBox target, StrikeInfo strikeInfo)
        {
            Target = target;
            StrikeInfo = strikeInfo;
        }
    }
}
