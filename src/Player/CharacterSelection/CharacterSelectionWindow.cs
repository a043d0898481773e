/*
 * Steps through the player's saved profiles one index at a time, with one extra empty slot just
 * past the last profile where a new character can be made. Navigation, creation and deletion all
 * go through SelectProfile. It stores the index, fires the filled or empty slot event, sets the
 * arrow buttons, marks a filled slot's profile as current in PlayerProfileManager and loads the
 * profile, or null, into the text preview. The visual preview is told separately which direction
 * or change to animate. Start fetches the manager, so the button handlers depend on it having run.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Saving;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Player.CharacterSelection
{
    public class CharacterSelectionWindow : HorseBehaviour
    {
        public CharacterVisualPreview visualPreview;
        public CharacterTextPreview textPreview;

        [Header("Buttons")]
        public Button selectRightButton;
        public Button selectLeftButton;
        
        [Header("Events")]
        public UnityEvent onEmptySlot;
        public UnityEvent onFilledSlot;
        
        [Header("Defaults")]
        public string defaultName;
        public string defaultDescription;

        PlayerProfileManager profileManager;
        
        private int selectedProfile;
        
        private void Start()
        {
            profileManager = PlayerProfileManager.Instance;
            
            // With no saved profiles a new one is created at once; selectedProfile is still 0, so
            // NewCharacter selects that new profile as a filled slot.
            if (profileManager.AllProfiles.Count == 0)
            {
                NewCharacter();
                return;
            }

            var profile = SelectProfile(0);
            visualPreview.SelectFromRight(profile);
        }
        
        public void SelectFromRight()
        {
            var profile = SelectProfile(selectedProfile + 1);
            visualPreview.SelectFromRight(profile);
        }
        
        public void SelectFromLeft()
        {
            var profile = SelectProfile(selectedProfile - 1);
            visualPreview.SelectFromLeft(profile);
        }
        
        public void DeleteCharacter()
        {
            var profile = profileManager.AllProfiles[selectedProfile];
            profileManager.DeleteProfile(profile);
            // Re-selecting the same index refreshes events, buttons and text against the profile
            // list after the deletion, instead of moving the cursor.
            SelectProfile(selectedProfile);
            visualPreview.RemoveCurrent();
        }
        
        public void NewCharacter()
        {
            var profile = profileManager.CreateNewProfile(defaultName, defaultDescription);
            SelectProfile(selectedProfile);
            visualPreview.AddToCurrent(profile);
        }

        private PlayerProfile SelectProfile(int index)
        {
            selectedProfile = index;

            var filledSlot = index >= 0 && index < profileManager.AllProfiles.Count;

            if (filledSlot)
            {
                onFilledSlot.Invoke();
            }
            else
            {
                onEmptySlot.Invoke();
            }
            
            // Left is off only at index 0, and right stays on through the last profile so the
            // empty slot at index Count can be reached. For example, with 3 profiles right is
            // enabled at indexes 0 to 2 and disabled at 3.
            selectLeftButton.interactable = index != 0;
            selectRightButton.interactable = index < profileManager.AllProfiles.Count;

            var profile = filledSlot ? profileManager.AllProfiles[index] : null;
            if (filledSlot)
            {
                profileManager.SelectCurrentProfile(profile);
            }
            textPreview.LoadProfile(profile);
            
            return profile;
        }
    }
}
