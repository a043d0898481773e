/*
 * Ends the projectile on this object through EndEarly time seconds after each enable. The timer
 * restarts on every OnEnable, so each pooled reuse gets a fresh countdown, and deactivating the
 * object stops the pending one.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Projectile
{
    public class ProjectileTimer : HorseBehaviour
    {
        [CompRef] private ProjectileController projectile;

        [SerializeField] private float time;

        private void OnEnable()
        {
             StartCoroutine(Timer());
        }

        private IEnumerator Timer()
        {
            yield return new WaitForSeconds(time);
            projectile.EndEarly();
        }
    }
}
