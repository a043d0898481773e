/*
 * Pushes the character along a strike's direction over time, queuing per-frame moves on its
 * CharacterMover that follow the distanceOverTime curve.
 */
using System.Collections;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Transformation
{
    [RequireComponent(typeof(CharacterMover))]
    public class Knockback : Assets.Scripts.HorseLibs.HorseBehaviour
    {
        public AnimationCurve distanceOverTime;
        public Vector2 scale;

        CharacterMover mover;

        void Start()
        {
            mover = GetComponent<CharacterMover>();
        }

        public void Knock(StrikeInfo strike)
        {
            // Removes the component along the character's own up axis so the push stays in its
            // ground plane. A direction parallel to up normalizes to zero and gives no push.
            Vector3 direction = Vector3.ProjectOnPlane(strike.Direction, transform.up);

            StartCoroutine(KnockSequence(direction, strike.Knockback));
        }

        IEnumerator KnockSequence(Vector3 direction, float force)
        {
            var maxTime = distanceOverTime.MaxTime();
            var time = 0f;
            // The loop length comes from the curve's unscaled MaxTime; scale.x only speeds up
            // sampling, and scale.y scales the curve's height. Time advances before sampling, so
            // the first frame samples one frame in. Each knock is its own coroutine, so
            // overlapping knocks add together.
            while (time < maxTime)
            {
                time += Time.deltaTime;
                var amount = distanceOverTime.Evaluate(time * scale.x) * scale.y * Time.deltaTime * force;
                mover.AddMove(direction.normalized * amount);
                yield return 0;
            }
        }
    }
}
