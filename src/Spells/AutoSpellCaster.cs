/*
 * Asset that drives one sub-spell through begin, optional continue and end calls from a coroutine
 * on the given mount. The mode chooses between ending at once, ending one frame later, or calling
 * CastContinue every frame until continuousTime has run out.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Spells
{
    [CreateAssetMenu(menuName = "Data/Magic/Auto Spell Cast")]
    [MonoDoc("Controls how a spell will be cast over time")]
    public class AutoSpellCaster : ScriptableObject
    {
        public CastContinueMode mode;
        
        [Tooltip("How long the spell will be 'held' for")]
        public float continuousTime;

        public void Cast(HorseBehaviour mount, SubSpell spell, Vector3 position, Vector3 direction)
        {
            // When the mount is disabled or inactive nothing of the cast happens, not even
            // CastBegin.
            if (mount.enabled && mount.gameObject.activeInHierarchy)
                mount.StartCoroutine(CastRoutine(spell, position, direction));
        }

        IEnumerator CastRoutine(SubSpell spell, Vector3 position, Vector3 direction)
        {
            spell.CastBegin(() => position, () => direction);
            if (mode == CastContinueMode.NOTHING)
            {
                spell.CastEnd();
                yield break;
            }
            if (mode == CastContinueMode.FRAME_DELAY)
            {
                yield return 0;
                spell.CastEnd();
                yield break;
            }
            // Any other mode lands here; with continuousTime 0.5 at a 0.02 s frame, CastContinue
            // runs 25 times, and a value of 0 or less ends the cast in the same frame.
            var timeRemaining = continuousTime;
            while (timeRemaining > 0)
            {
                timeRemaining -= Time.deltaTime;
                spell.CastContinue();
                yield return 0;
            }
            spell.CastEnd();
        }
    }
}
