/*
 * A pooled mine that, once activated, checks every CastInterval seconds for colliders within range
 * on the configured layers and casts a child spell toward the first one CanStrike accepts. Each
 * hit uses up one use; running out of uses or reaching MaxLifetime calls Die, which plays the
 * explode animation and then deactivates the object. The disabling flag stops scanning during that
 * animation.
 */
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.ProximityMine {
    public class ProximityMineController : HorseBehaviour, Poolable {

        public string mecanimSpawn = "Spawn";
        public string mecanimExplode = "Explode";

        public float MaxLifetime { private get; set; }
        public int MaxUses { private get; set; }
        public float CastInterval { private get; set; }
        public GenericSpellProperties Properties { private get; set; }
        public SubSpell.CanStrikeAction CanStrike { private get; set; }
        public SubSpell.CastChildAction CastChild { private get; set; }

        private Animator animator = default;
        private bool disabling = false;
        private int remainingUses = default;

        protected override void Awake() {
            animator = GetComponentInChildren<Animator>();
        }

        private IEnumerator Scan() {
            yield return new WaitForSeconds(CastInterval);
            while (isActiveAndEnabled) {
                if (disabling) yield break;
                // Only one target is struck per interval: the first overlap result that passes
                // CanStrike.
                Collider hit = Physics.OverlapSphere(transform.position, Properties.range, Properties.layerMask).
                    FirstOrDefault(h => CanStrike(h));
                if (hit != null) {
                    Hit(hit);
                }
                yield return new WaitForSeconds(CastInterval);
            }
        }

        private void Hit(Collider hit) {
            Vector3 dir = (hit.transform.position - transform.position).normalized;
            CastChild(transform.position, dir);
            remainingUses--;
            // With MaxUses 3, the third hit brings the count from 1 to 0 and triggers Die.
            if (remainingUses == 0) {
                Die();
            }
        }

        private IEnumerator FizzleTimer() {
            yield return new WaitForSeconds(MaxLifetime);
            Die();
        }

        private void Die() {
            animator.SetTrigger(mecanimExplode);
            this.StartCustomCoroutine(DisableAfterAnimation(mecanimExplode));
        }

        private IEnumerator DisableAfterAnimation(string clip) {
            // Set before waiting so Scan quits at its next check. It is cleared after Deactivate
            // so a reused instance can scan again.
            disabling = true;
            yield return new WaitForAnimation(animator, clip);
            Deactivate();
            disabling = false;
        }

        public void Deactivate() {
            gameObject.SetActive(false);
        }

        public void Activate() {
            gameObject.SetActive(true);
            animator.SetTrigger(mecanimSpawn);
            // These run after SetActive(true) because Unity cannot start coroutines on an inactive
            // object. Deactivating stops them. remainingUses is set afterwards, which is still
            // before any hit because Scan waits one interval first.
            StartCoroutine(FizzleTimer());
            StartCoroutine(Scan());
            remainingUses = MaxUses;
        }

        public bool IsActive() => gameObject.activeInHierarchy;
        public Transform GetTransform() => transform;
    }

}
