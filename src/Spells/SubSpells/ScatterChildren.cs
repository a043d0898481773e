using System.Collections;
using UnityEngine;

using Assets.Scripts.Utilities;

namespace Assets.Scripts.Spells.SubSpells
{
    /// <summary>
    /// Casts child spells one after another across a spread of angles.
    /// </summary>
    public class ScatterChildren : SubSpell
    {
        public float interval; //Time in seconds between each spawn
        public bool onlyFlashOnce; //Resets flash on each child. True if reset once
        public Vector2 childSpread;
        private bool inUse;


        /// <summary>
        /// inUse lets Cleanup stop a scatter partway through.
        /// </summary>
        protected override bool CastBegin()
        {
            base.CastBegin();
            inUse = true;
            CoroutineCreator.CreateCoroutine(Cast());
            return true;
        }


        public override void Cleanup()
        {
            base.Cleanup();
            inUse = false;
        }


        private IEnumerator Cast()
        {
            // Splits the spread evenly; with a spread of 60 and 3 children the step is 20.
            Vector2 anglePerChild = new Vector2(childSpread.x / properties.childCastCount, childSpread.y / properties.childCastCount);
            // Starts half a step below minus half the spread, as the step is added before each cast;
            // the offsets are -20, 0 and 20 for that example.
            Vector2 angleOffset = -(childSpread + anglePerChild) / 2;

            if (onlyFlashOnce)
            {
                Dependencies.Events.Flash();
            }

            for (int i = 0; i < properties.childCastCount && inUse; i++)
            {
                if (!onlyFlashOnce)
                {
                    Dependencies.Events.Flash();
                }
                angleOffset += anglePerChild;
                var offsetAngle = QuaternionUtilities.Offset(angleOffset);
                
                // Picks new inaccuracy and auto-aim for each child instead of reusing the first
                // child's.
                ResetAiming();
                CastChildSpell(Position, offsetAngle * Direction);
                yield return new WaitForSeconds(interval);
            }
        }


        #region Editor

        protected override object GetEditorPropertyFilter()
        {
            return new
            {
                properties.childCastCount
            };
        }

        #endregion
    }
}
