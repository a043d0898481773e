/*
 * Base for eye controllers; target is a world-space point the eye looks toward.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.EyeLookControllers
{
    public abstract class EyeController : HorseBehaviour
    {
        public Vector3 target;
    }
}
