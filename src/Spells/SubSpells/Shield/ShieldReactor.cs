/*
 * Keeps a fixed pool of reaction effects under the reactor and fires one for each strike it is
 * given. Awake builds all poolSize instances up front, React hands the pool the reactor position
 * and the offset to the strike point, and OnDestroy tears the pool down.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Shield
{
    public class ShieldReactor : HorseBehaviour
    {
        public int poolSize;
        public float poolUpdateTime;

        public GameObject reactionPrefab;

        private Pool<ShieldReaction> reactions;

        protected override void Awake()
        {
            reactions = new Pool<ShieldReaction>(poolUpdateTime);
            for (var i = 0; i < poolSize; i++)
            {
                ShieldReaction reaction = reactionPrefab.CreateInstance<ShieldReaction>(true);
                reaction.transform.parent = transform;
                reaction.transform.localScale = Vector3.one;
                reactions.AddObject(reaction);
            }
        }

        public void React(StrikeInfo strike)
        {
            // Left unnormalized, so its length still carries the distance to the strike.
            Vector3 delta = strike.Point - transform.position;
            reactions.LoadActiveObject(transform.position, delta);
        }

        private void OnDestroy()
        {
            reactions.Destroy();
        }
    }
}
