/*
 * Links each spawned character to the configured territory in both directions: the character's
 * TerritoryResident is given the territory, and the territory adds the character to its residents.
 */
using Assets.Scripts.Environment.Territories;
using Assets.Scripts.Environment.Territories.Character;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.Spawning.Configurators {
    public class RegisterTerritory : HorseBehaviour, SpawnConfigurator {
        [SerializeField] private Territory territory;

        public void Setup(GameObject target) {
            target.GetComponentInChildren<TerritoryResident>().Register(territory);
            territory.RegisterResident(target);
        }
    }
}
