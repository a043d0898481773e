/*
 * Shows the weapon's renderers when it is used and hides them again after a period of disuse.
 * UseSword turns the renderers on and resets the idle timer. While shown, Update counts the timer
 * up; once it passes secondsTillHide, it fires the hide trigger, then disables every child
 * renderer after that animation. All paths share the hidden flag, which is set before the hide
 * animation finishes. So a UseSword call during that animation shows the weapon and makes
 * DisableWeapon return without hiding it.
 */
using System.Collections;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee
{
    [MonoDoc("Summons a melee weapon when used and hides it again after a few seconds")]
    [RequireComponent(typeof(Animator))]
    public class MeleeSummoner : HorseLibs.HorseBehaviour
    {
        [Tooltip("How long the weapon stays out after use")]
        public float secondsTillHide = 5f;
        public bool startHidden = true;
        public string mecanimHide = "Hide";
        private Animator animator;
        private float timer = 0f;
        private bool hidden = false;
        private Renderer[] children;

        private void Start()
        {
            animator = GetComponent<Animator>();
            children = GetComponentsInChildren<Renderer>();
            // Waits until the end of the first frame and then disables the renderers directly,
            // without playing the hide animation.
            if (startHidden) this.StartCustomCoroutine(StartHidden());
        }

        private void Update()
        {
            if (hidden) return;
            timer += Time.deltaTime;
            if (timer > secondsTillHide)
            {
                this.StartCustomCoroutine(HideWeapon());   
            }
        }

        private IEnumerator HideWeapon()
        {
            animator.SetTrigger(mecanimHide);
            hidden = true;
            yield return new WaitForAnimation(animator, mecanimHide);
            DisableWeapon();
        }

        private void ShowWeapon()
        {
            hidden = false;
            children.ForEach(c => c.enabled = true);
        }

        private void DisableWeapon()
        {
            if (!hidden) return;
            children.ForEach(c => c.enabled = false);
        }

        public void UseSword()
        {
            if (hidden)
            {
                ShowWeapon();
            }
            timer = 0;
        }

        private IEnumerator StartHidden()
        {
            yield return new WaitForEndOfFrame();
            hidden = true;
            DisableWeapon();
        }
    }
}
