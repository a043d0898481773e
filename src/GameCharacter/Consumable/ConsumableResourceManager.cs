using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.StatLoading;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Consumable
{
    [CreateAssetMenu(menuName = "Data/Consumable Resource")]
    public class ConsumableResource : ScriptableObject
    {
        
    }

    [MonoDoc("Manages a character's consumable resources such as Mana, Stamina, or Experience")]
    public class ConsumableResourceManager : HorseBehaviour
    {
        /// <summary>
        /// Looked up lazily so slots can be started from GetSlot before this component's Start has
        /// run.
        /// </summary>
        Stats Stats
        {
            get
            {
                if (stats == null)
                    stats = GetComponent<Stats>();
                return stats;
            }
        }

        private Stats stats;

        public ResourceSlot[] resources;

        /// <summary>
        /// Reloads every slot's stats and sets each back to its starting amount, discarding current
        /// values.
        /// </summary>
        public void ForceReset()
        {
            foreach (var slot in resources)
            {
                slot.StartResource(Stats,true);
            }
        }



        // Use this for initialization
        void Start()
        {
            foreach (var slot in resources)
            {
                slot.StartResource(Stats);
            }
        }

        // Update is called once per frame
        void Update()
        {
            foreach (var slot in resources)
            {
                slot.UpdateResource();
            }
        }

        /// <summary>
        /// Attempts to use a resource (if not enough, it fails). Returns TRUE is use was successfull
        /// </summary>
        public bool TryUseResource(ConsumableResource resource, float amount)
        {
            return GetSlot(resource).TryUseResource(amount);
        }

        /// <summary>
        /// With resetRegen the regeneration delay is skipped, so refilling starts on the next
        /// Update.
        /// </summary>
        public void AddResource(ConsumableResource resource, float ammount, bool resetRegen)
        {
            var slot = GetSlot(resource);
            slot.AddResource(ammount);
            if (resetRegen)
                slot.RegenNow();
        }

        /// <summary>
        /// Gets the slot that holds the resource ('Resource' field of slot). Ideally, this should not be needed.
        /// </summary>
        public ResourceSlot GetSlot(ConsumableResource resource, bool silent = false)
        {
            var slot = resources.FirstOrDefault(r => r.resource == resource);
            if (slot == null)
            {
                if (silent)
                    return null;
                // A missing slot is treated as a setup error unless the caller asked for silent
                // lookup, in which case null comes back.
                throw new Exception("Unable to find resource '" + resource + "' on this character '" + name + "'");
            }
            // StartResource only loads stats the first time, so this lets a slot be fetched before
            // Start has run without resetting one already in use.
            slot.StartResource(Stats);
            return slot;
        }

    }
}
