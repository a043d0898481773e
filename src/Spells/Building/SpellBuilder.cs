using System.Collections.Generic;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells.Building.Displays;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.UGUI.PlayerHUD;
using Assets.Scripts.UGUI.Radial;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.Spells.Building
{
    /// <summary>
    /// Handles menus for building spells
    /// </summary>
    public class SpellBuilder : HorseBehaviour, EventListener<ReloadElements>
    {
        /// <summary>
        /// Prefab for showing a single element
        /// </summary>
        [SerializeField]
        private GameObject elementSlotPrefab;

        /// <summary>
        /// Slots showing the player's spell bindings
        /// </summary>
        [SerializeField]
        private SpellBindingEntry[] spellSlots;

        /// <summary>
        /// Radial menu for elemental orbitals
        /// </summary>
        [SerializeField]
        private RadialMenu elementMenu;

        /// <summary>
        /// Singleton instance of the spell builder system
        /// </summary>
        public static SpellBuilder Instance { get; private set; }

        /// <summary>
        /// Profile currently storing the spells
        /// </summary>
        private PlayerProfile profile;

        /// <summary>
        /// Primary element to build with
        /// </summary>
        private Element buildPrimary;

        /// <summary>
        /// Secondary element to build with
        /// </summary>
        private Element buildSecondary;

        /// <summary>
        /// Binding currently building to
        /// </summary>
        private SpellBindingEntry currentBinding;

        /// <summary>
        /// Items to choose elements in
        /// </summary>
        private List<RadialItem> items;

        /// <summary>
        /// Runs in Start so the profile manager has a current profile to read before slots are
        /// filled.
        /// </summary>
        private void Start()
        {
            // Create singleton instance
            Instance = this;

            // Listen to player profiles reloading
            EventManager.RegisterListener<ReloadElements>(this);

            // Read the player profile
            profile = PlayerProfileManager.Instance.CurrentProfile;

            // Creates slots first; ShowElements and ShowSpells index into the items built here.
            InitializeElements();
            ShowElements();
            ShowSpells();

            // The builder stays hidden until enabled; enabling pauses the game and disabling
            // resumes it.
            enabled = false;

            for(int i = 0; i < spellSlots.Length; i++)
            {
                // Copied per iteration so each lambda keeps its own slot index instead of sharing
                // the loop variable.
                int index = i;

                // Handlers are added once and never removed; PressBinding ignores presses while
                // the builder is disabled.
                spellSlots[i].Binding.GetAction()
                             .performed += c => PressBinding(index);
            }
        }

        /// <summary>
        /// Show cooldown for a given spell
        /// </summary>
        public void ShowCooldown(SpellBinding binding, float cooldown)
        {
            // Only the slot of the given binding shows the cooldown.
            foreach(SpellBindingEntry entry in spellSlots)
            {
                if (entry.Binding == binding)
                    entry.Cooldown(cooldown);
            }
        }

        /// <summary>
        /// Initialize all elements into slots inside an element menu
        /// </summary>
        private void InitializeElements()
        {
            items = new List<RadialItem>();

            // One list entry per definition, null for the null element, so list indices match
            // definition indices.
            for(int i = 0; i < SpellDefinitions.GetAllDefinitions().Length; i++)
            {
                Element element = SpellDefinitions.GetAllDefinitions()[i];

                if(element.IsNullElement)
                {
                    items.Add(null);

                    continue;
                }

                var slot = elementSlotPrefab.CreateInstance<ElementSlot>();

                items.Add(slot.GetComponent<RadialItem>());
            }

            // The menu receives the same list, nulls included.
            elementMenu.SetItems(items);
        }

        /// <summary>
        /// Event handle on spells are reloaded
        /// </summary>
        void EventListener<ReloadElements>.HandleEvent(ReloadElements evt)
        {
            ShowElements();
            ShowSpells();
        }

        /// <summary>
        /// Shows all elements that the player has access to
        /// </summary>
        private void ShowElements()
        {
            // Relies on items having the same order and length as the definitions; null-element
            // positions hold null and are skipped.
            for (int i = 0; i < SpellDefinitions.GetAllDefinitions().Length; i++)
            {
                Element element = SpellDefinitions.GetAllDefinitions()[i];

                if (element.IsNullElement)
                    continue;

                items[i].GetComponent<ElementSlot>()
                        .Set(element);
            }
        }

        /// <summary>
        /// Show all spells built by the player
        /// </summary>
        private void ShowSpells()
        {
            // Extra spells beyond the slot count are not shown; only a warning is logged.
            var spells = SpellDefinitions.LoadSelectDefinitions().ToArray();

            if(spells.Length > spellSlots.Length)
            {
                Debug.LogWarning("Not enough spell slots!");
            }

            for(int i = 0; i < spellSlots.Length; i++)
            {
                SpellBindingEntry entry = spellSlots[i];

                // Slots past the last loaded spell are cleared with null.
                if (i < spells.Length)
                {
                    entry.SetSpell(spells[i]);
                    continue;
                }

                entry.SetSpell(null);
            }
        }

        /// <summary>
        /// Handle key binding being pressed
        /// </summary>
        private void PressBinding(int id)
        {
            // Input actions fire even when the builder is closed, so presses are dropped here.
            if (!isActiveAndEnabled)
                return;

            SpellBindingEntry entry = spellSlots[id];

            //Set selection
            elementMenu.Select();
            // The menu selection is committed before the highlighted element is read.
            entry.SetSelect();

            Element selected = GetSelected();

            // Avoid null element
            if (selected == null)
                return;

            // Avoid elements the player doesn't own
            if (!PlayerProfileManager.Instance.CurrentProfile.HasElement(selected))
                return;

            // First press on a slot stores a primary-only spell right away; a second press on the
            // same slot adds the secondary and ends the build.
            if (StartBuilding(entry))
            {
                buildPrimary = selected;
                Build(id, buildPrimary, null);

                currentBinding = entry;
            }
            else
            {
                buildSecondary = selected;
                Build(id, buildPrimary, buildSecondary);

                // Clears state so the next press on any slot starts a new build.
                ResetBuilding();
            }
        }

        /// <summary>
        /// Check if a spell should create a new build
        /// </summary>
        private bool StartBuilding(SpellBindingEntry binding)
        {
            //New build if nothing done yet
           if (currentBinding == null)
                return true;

            //New build if other binding
            if (currentBinding != binding)
                return true;

            //New build if primary spell not chosen
            if (buildPrimary.primary.subSpell is NullSpell)
                return true;

            //New build if nothing selected
            if (GetSelected().primary.subSpell is NullSpell)
                return true;

            // Don't start new build
            return false;
        }

        /// <summary>
        /// Get the currently selected element
        /// </summary>
        private Element GetSelected()
        {
            // No highlight means nothing is under the cursor; callers treat null as no choice.
            if (elementMenu == null || elementMenu.CurrentHighlight == null)
                return null;

            return elementMenu.CurrentHighlight.GetComponent<ElementSlot>()
                              .Element;
        }

        /// <summary>
        /// Attempt to build a given spell
        /// </summary>
        private void Build(int id, Element primary, Element secondary)
        {
            ///Convert data to usable structure
            SpellNameTuple build = new SpellNameTuple(primary.elementName, secondary == null ? "Null" : secondary.elementName);

            ///Create a new spell and store it here
            profile.SetSpell(id, build);

            // Each build saves to disk and triggers a reload immediately.
            ReloadSpells();
        }

        /// <summary>
        /// Writes profiles to disk and forces reload on spells
        /// </summary>
        private void ReloadSpells()
        {
            ShowSpells();

            //Write data to disk
            PlayerProfileManager.Instance
                .SaveProfilesToDisk();

            //Load all spells in profile
            EventManager.Trigger(new ReloadSpells());
        }

        /// <summary>
        /// Opening the menu discards any half-finished build and marks every slot as being edited.
        /// </summary>
        private void OnEnable()
        {
            ResetBuilding();

            foreach (SpellBindingEntry entry in spellSlots)
            {
                entry.CurrentlyBuilding = true;
            }

            Pause.PauseGame(false);
        }

        private void OnDisable()
        {
            foreach (SpellBindingEntry entry in spellSlots)
            {
                entry.CurrentlyBuilding = false;
            }

            // Pairs with the pause in OnEnable; both depend on enable state toggling in matching
            // pairs.
            Pause.ResumeGame();
        }

        private void ResetBuilding()
        {
            buildPrimary = null;
            buildSecondary = null;
            currentBinding = null;
        }
    }
}
