/*
 * Asset describing one spell element: its name and icon, the sub-spell slots used when it is cast
 * alone, as the primary, or as the secondary of a two-element spell, and a list of overrides keyed
 * by secondary element.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using UnityEngine;

namespace Assets.Scripts.Spells
{
    [CreateAssetMenu(menuName = "Data/Magic/Element")]
    [MonoDoc("Defines one element that can used in a spell. A spell may use either the solo, primary, or secondary sub-spell depending on how the spell was built.")]
    public class Element : ScriptableObject
    {
        /// <summary>
        /// Decided by the solo slot alone, so solo and its subSpell must be assigned; a NullSpell
        /// there marks the element as empty, which the HUD then hides.
        /// </summary>
        public bool IsNullElement => solo.subSpell is NullSpell;

        [Tooltip("Will be forced to the name of this file.")]
        public string elementName;
        public Sprite icon;
       
        [Space(20)]
        [Tooltip("This sub-spell will be used when a spell is built with ONLY this element.")]
        public PrimarySlot solo;
        [Tooltip("This sub-spell will be used when a spell is built using this as the PRIMARY element in tandem with another element as the secondary one.")]
        public PrimarySlot primary;
        [Tooltip("This sub-spell will be used when a spell is built using this as the SECONDARY element in tandem with another element as the primary one")]
        public SecondarySlot secondary;
        
        [Space(20)]
        public PropertyOverride[] overrides;

    }
}
