/*
 * Selects characters for a strike by explicit inclusion, then explicit exclusion, then team
 * membership. It can test an ICharacter directly, or a collider through its hit box or Character
 * component. Player and Enemies build filters with a single team.
 */
using System;

using UnityEngine;

namespace Assets.Scripts.GameCharacter.Vitals.TeamDamage
{
    [System.Serializable]
    public class CharacterFilter
    {
        [Tooltip("This entities will be selected. Overrides all other settings. Will be communicated over multiplayer using TNObject uid")]
        public Character[] SpecificCharacters = new Character[0];
        [Tooltip("This entities will NOT be selected. Overrides all other settings. Will be communicated over multiplayer using TNObject uid")]
        public Character[] SpecificCharactersNot = new Character[0];
        [Tooltip("Entities on this team will be selected")]
        public CharacterTeam[] teams = new CharacterTeam[0];
        
        /// <summary>
        /// Each read builds a new filter, so changing the returned arrays affects no other caller.
        /// </summary>
        public static CharacterFilter Player
        {
            get
            {
                var teamFilter = new CharacterFilter();
                teamFilter.teams = new CharacterTeam[] { CharacterTeam.PLAYER };
                return teamFilter;
            }
        }
        public static CharacterFilter Enemies
        {
            get
            {
                var teamFilter = new CharacterFilter();
                teamFilter.teams = new CharacterTeam[] { CharacterTeam.AI_ENEMY };
                return teamFilter;
            }
        }

        public bool Matches(ICharacter character)
        {
            if (character == null)
                return false;

            // A character listed in both SpecificCharacters and SpecificCharactersNot is selected,
            // since this loop returns first.
            foreach (var queryChar in SpecificCharacters)
            {
                if (character == queryChar)
                    return true;
            }
            foreach (var queryChar in SpecificCharactersNot)
            {
                if (character == queryChar)
                    return false;
            }

            // Succeeds if any defensive team appears in teams. A character on PLAYER tested
            // against Enemies fails, and an empty teams array matches nothing.
            foreach (var entityTeam in character.DeffensiveTeams)
            {
                foreach (var filteredTeam in teams)
                {
                    if (entityTeam == filteredTeam)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If the collider is somewhere on this character, this returns TRUE
        /// </summary>
        public bool Matches(Collider collider)
        {
            // A hit box answers for its owner and settles the result. Otherwise only a Character
            // on the collider's own GameObject is tested, not one on its parents.
            var hitBox = collider.GetComponent<CharacterHitBox>();
            if (hitBox != null)
                return hitBox.MatchesFilter(this);

            var entity = collider.GetComponent<Character>();
            if (entity != null && Matches(entity))
                return true;

            return false;
        }
    }
}
