/*
 * HUD slot for one element: Set hides the slot when there is no element or a null element, and
 * otherwise shows it with the element's icon and raises onSet.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Spells;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UGUI.PlayerHUD
{
    public class SpellElementEntry : HorseBehaviour
    {
        public Image icon, backing;

        [SerializeField]
        private UnityEvent onSet;

        public void Set(Element element)
        {
            if (element == null || element.IsNullElement)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            icon.sprite = element.icon;
            onSet.Invoke();
        }
    }
}
