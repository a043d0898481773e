/*
 * Asset tying a HUD spell slot to one of the gameplay spell-cast input actions by numeric id,
 * together with the button icon and text to display.
 */
using Assets.Scripts.Player.Input;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.InputSystem;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.Spells
{
    [CreateAssetMenu(menuName = "Data/Magic/Spell Binding")]
    public class SpellBinding : ScriptableObject
    {
        public int Id => id;
        public string Button => button;
        public Sprite ButtonIcon => buttonIcon;
        public string ButtonText => buttonText;

        [SerializeField]
        private int id;
        [SerializeField]
        private string button;
        [SerializeField]
        private Sprite buttonIcon;
        [SerializeField]
        private string buttonText;

        public InputAction GetAction()
        {
            MainControls.GameplayActions controls = MainControlsHolder.Controls.gameplay;
            // Ids 0, 1 and 2 map to the three cast actions; any other id throws
            // InvalidEnumArgumentException with the id as its message.
            return id switch
            {
                0 => controls.SpellCast0,
                1 => controls.SpellCast1,
                2 => controls.Spellcast2,
                _ => throw new InvalidEnumArgumentException(id.ToString()),
            };
        }
    }
}
