/*
 * Tallies how a melee weapon is used over the lifetime of its object and sends one "MeleeUsage"
 * analytics event when that object is destroyed. The weapon's attack callback counts swings, and
 * strike events delivered through the event manager add damage and collect the targets hit.
 * OnDestroy then turns these totals into the report.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using System.Collections.Generic;
using UnityEngine.Analytics;

namespace Assets.Scripts.Player
{
    public class MeleeAnalytics : HorseBehaviour, EventListener<MeleeStrikeEvent>
    {
        /// <summary>
        /// Player audio
        /// </summary>
        private RandomAudioClipPlayer player;

        /// <summary>
        /// Number of attacks made
        /// </summary>
        private int uses;

        /// <summary>
        /// Damage dealt with weapon
        /// </summary>
        private float damageDealt;

        /// <summary>
        /// Unique enemies hit by this weapon
        /// </summary>
        private HashSet<ICharacter> uniqueEnemiesHit = new HashSet<ICharacter>();

        [CompRef]
        private MeleeWeapon weapon;
        
        private void Start()
        {
            // Strike events reach HandleEvent only after this registration, so strikes before
            // Start are not counted.
            EventManager.RegisterListener(this, gameObject);

            weapon.onAttack.AddListener(OnAttack);
        }

        private void OnAttack()
        {
            uses++;
        }

        public void HandleEvent(MeleeStrikeEvent info)
        {
            damageDealt += info.StrikeInfo.Damage;
            // A target hit many times is stored once, so the count is of distinct entities.
            uniqueEnemiesHit.Add(info.Target.GetEntity());
        }

        private void OnDestroy()
        {
            string eventName = "MeleeUsage";

            // The "(Clone)" suffix is removed so instances report under the prefab's name.
            // DamagePerEnemy avoids dividing by zero: 90 damage over 3 enemies gives 30, and no
            // enemies gives 0.
            Dictionary<string, object> dimensions = new Dictionary<string, object>()
            {
                { "Weapon", gameObject.name.Replace("(Clone)", "") },
                { "Uses", uses },
                { "DamageDealt", damageDealt },
                { "UniqueEnemiesHit", uniqueEnemiesHit.Count },
                { "DamagePerEnemy", uniqueEnemiesHit.Count > 0 ? damageDealt / uniqueEnemiesHit.Count : 0 },
            };

            Analytics.CustomEvent(eventName, dimensions);
        }
    }
}
