/*
 * HUD entry for one spell binding. It shows the bound button's glyph for whichever control scheme
 * last produced a Move input, the icons of the spell's elements, and fades those images between
 * darkColor and lightColor depending on whether Magic reports the spell ready. Magic arrives
 * through the PlayerLoaded event and the spell through SetSpell.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Player;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.Spells;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Scripts.UGUI.PlayerHUD
{
    public class SpellBindingEntry : HorseBehaviour, EventListener<PlayerLoaded>
    {
        public SpellBinding Binding => binding;

        public bool CurrentlyBuilding { get; set; }

        [SerializeField]
        private SpellElementEntry primarySlot, secondarySlot;

        [SerializeField]
        private SpellBinding binding;

        [SerializeField]
        private Image buttonIcon;

        [SerializeField]
        private Text buttonText;

        [SerializeField]
        private float spellReadyLerpSpeed;

        [SerializeField]
        private Color lightColor = Color.white, darkColor = Color.black;

        [SerializeField]
        private UnityEvent onSelect, onFire;

        private Image[] cooldownImages;
        private float cooldownDuration;
        private float cooldownStartTime;
        private bool coolingDown;
        private Magic magic;
        private SpellTuple currentSpell;

        private float lightness;
        /// <summary>
        /// Setting it recolours all five images at once, so cooldownImages must be filled before
        /// the first assignment.
        /// </summary>
        private float Lightness
        {
            get => lightness;
            set
            {
                lightness = value;
                var color = Color.Lerp(darkColor, lightColor, lightness);
                foreach (var image in cooldownImages) image.color = color;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Slot icons and backings come from the two element entries, so both must be assigned
            // before Awake.
            cooldownImages = new[] { buttonIcon, primarySlot.icon, primarySlot.backing, secondarySlot.icon, secondarySlot.backing };
            EventManager.RegisterListener(this);
            UpdateButtonDisplay("KeyboardAndMouse");
            MainControlsHolder.Controls.gameplay.Move.performed += MovePerformed;
        }

        private void MovePerformed(InputAction.CallbackContext evt)
        {
            // FirstOrDefault on the InputBinding struct gives a default binding with null groups
            // when nothing matches, which the empty check below catches.
            var group = evt.action.bindings.FirstOrDefault(b => InputControlPath.Matches(b.path, evt.control)).groups;
            if (!string.IsNullOrEmpty(group))
            {
                if (group != currentlyDisplayingControlGroup)
                    UpdateButtonDisplay(group);
            }
        }

        private string currentlyDisplayingControlGroup;
        public void UpdateButtonDisplay(string group)
        {
            currentlyDisplayingControlGroup = group;
            var inputBinding = Binding.GetAction().bindings.FirstOrDefault(b => b.groups.Contains(group));
            // A default struct with a null path means no binding lists this group.
            if (inputBinding.path == null)
            {
                Debug.LogError("Unable to find map for binding " + Binding.name);
                return;
            }
            // effectivePath includes any rebinding override, so the glyph follows remapped
            // controls.
            var control = Binding.GetAction().controls.FirstOrDefault(c => InputControlPath.Matches(inputBinding.effectivePath, c));
            if (control == null)
            {
                Debug.LogError("Unable to find control for binding path " + inputBinding.effectivePath);
                return;
            }
            var (text, sprite) = MainControlsHolder.Displays.GetDisplay(control);
            buttonIcon.sprite = sprite;
            buttonText.text = text;
        }

        public void SetSpell(SpellTuple spell)
        {
            // A null spell hides both slots but leaves currentSpell and the lightness as they
            // were.
            if (spell == null)
            {
                primarySlot.Set(null);
                secondarySlot.Set(null);
                return;
            }
            // A spell with a real primary starts fully lit, and Update then fades it if it is not
            // ready.
            if (!spell.PrimaryElement.IsNullElement)
                Lightness = 1;
            currentSpell = spell;
            primarySlot.Set(spell.PrimaryElement);
            secondarySlot.Set(spell.SecondaryElement);
        }

        public void Cooldown(float time)
        {
        }

        private void Update()
        {
            // magic is read only once a spell with a non-empty primary is set, so PlayerLoaded
            // must have arrived before such a spell is shown.
            var ready = currentSpell != null && !currentSpell.PrimaryElement.IsNullElement && magic.SpellIsReadyToCast(Binding, false);
            // While the spell is being built the entry is treated as ready and stays lit.
            ready = ready || CurrentlyBuilding;
            // Eases toward 1 or 0 each frame, e.g. speed 5 at a 0.02 s frame closes a tenth of the
            // gap, moving 0 to 0.1.
            Lightness = Mathf.Lerp(Lightness, ready ? 1 : 0, Time.deltaTime * spellReadyLerpSpeed);
        }

        public void SetSelect()
        {
            onSelect.Invoke();
        }

        public void Fire()
        {
            onFire.Invoke();
        }

        public void HandleEvent(PlayerLoaded evt)
        {
            magic = evt.Player.GetComponent<Magic>();
        }
    }
}
