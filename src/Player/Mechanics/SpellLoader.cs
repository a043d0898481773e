/*
 * Loads the saved spell selection into the sibling MagicControl at Start and again on each
 * ReloadSpells event. Each load passes the full list to CreateSpells, which destroys the
 * previously loaded spells before loading the new ones.
 */
using System.Linq;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Inspector;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Player.Mechanics
{
    [MonoDoc("Trigger MagicControl to load spells from the local player save file")]
    [RequireComponent(typeof(MagicControl))]
    [PublicAPI]
    public class SpellLoader : HorseLibs.HorseBehaviour, EventListener<ReloadSpells>
    {
        private void Start()
        {
            EventManager.RegisterListener<ReloadSpells>(this);
            LoadSpells();
        }

        private void LoadSpells()
        {
            var spellTuples = SpellDefinitions.LoadSelectDefinitions().ToList();

            GetComponent<MagicControl>()
                .CreateSpells(spellTuples);
        }
        public void HandleEvent(ReloadSpells evt)
        {
            LoadSpells();
        }
    }
}
