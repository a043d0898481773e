/*
 * Serializable pairing of a joint transform with an effect weight, editable inline in the
 * inspector.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.HeadLookControllers
{
    [Serializable]
    public class NonAffectedJoints
    {
        public Transform joint;
        public float effect;
    }
}
