using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells.Tuples;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.Spells
{
    /// <summary>
    /// Scene singleton holding every element asset and binding.
    /// </summary>
    public class SpellDefinitions : HorseBehaviour
    {
        public Element[] elementFiles;
        public SpellBinding[] bindings;

        private static SpellDefinitions instance;

        protected override void Awake()
        {
            // A second instance logs and stays unregistered; the first one stays in use.
            if (instance != null)
            {
                Logger.Error("You can't have multiple instances of SpellDefinition!");
                return;
            }
            instance = this;
        }

        public static Element[] GetAllDefinitions()
        {
            return instance.elementFiles;
        }

        public static List<SpellTuple> LoadSelectDefinitions()
        {
            var spellNames = PlayerProfileManager.Instance.CurrentProfile.Spells;
            var definitions = new List<SpellTuple>();
            // The profile's spell list index doubles as the binding id; indexes with no binding or
            // with an element that is not found are skipped, so the result can be shorter.
            for (var i = 0; i < spellNames.Count; i++)
            {
                var spell = spellNames[i];
                var spellBinding = instance.bindings.FirstOrDefault(b => b.Id == i);
                if (spellBinding == null)
                {
                    Debug.LogError("Unable to find spell binding for Spell " + i);
                    continue;
                }
                var tuple = new SpellTuple(LoadDefinition(spell.PrimaryElement), LoadDefinition(spell.SecondaryElement), spellBinding);
                if (tuple.PrimaryElement == null || tuple.SecondaryElement == null)
                    continue;
                definitions.Add(tuple);
            }
            return definitions;
        }

        public static IEnumerable<Element> LoadSelectElements(IEnumerable<string> elementStrings)
        {
            // Lazy: elements load each time the sequence is enumerated.
            return elementStrings.Select(s => LoadDefinition(s));
        }

        public static Element LoadDefinition(string element)
        {
            if (element == null)
                return null;
            var fileEntry = instance.elementFiles.FirstOrDefault(file => file.elementName.Equals(element));
            if (fileEntry == null)
                Logger.Error("No element of name '" + element + "' found! Did you forget to add it to the scene data?");
            // Returns a copy so per-spell changes do not touch the shared asset; a name with no
            // match is only logged and gives null.
            return fileEntry == null ? null : Instantiate(fileEntry);
        }
    }
}
