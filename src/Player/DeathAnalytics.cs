/*
 * Reports a "PlayerDeath" analytics event when the character on this object dies, recording
 * seconds alive, the name of the strike's cause and the death position. When a wave spawner or
 * tutorial is found in the scene, the latest wave index and current tutorial stage are added as
 * well.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Environment.Spawning.SpawnSystems.Waves;
using Tutorials;
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

namespace Assets.Scripts.Player
{
    public class DeathAnalytics : HorseBehaviour
    {
        private float startTime;

        private void OnEnable()
        {
            // Removing first means enabling again does not stack a second Death subscription,
            // which would send duplicate events.
            GetComponent<ICharacter>().OnDeath.RemoveListener(Death);
            GetComponent<ICharacter>().OnDeath.AddListener(Death);

            // This resets on every enable, so TimeAlive counts from the latest enable: enabled at
            // 10 s and dying at 75 s reports 65.
            startTime = Time.time;
        }

        void Death(StrikeInfo strike)
        {
            Dictionary<string, object> dimensions = new Dictionary<string, object>()
            {
                { "TimeAlive", Time.time - startTime },
                { "KilledBy", strike.Cause.name },
                { "Position", transform.position }
            };

            WaveSpawner waves = FindObjectOfType<WaveSpawner>();

            if (waves != null)
            {
                dimensions["Wave"] = "Wave" + waves.LatestIndex;
            }

            Tutorial tutorial = FindObjectOfType<Tutorial>();

            if(tutorial != null)
            {
                dimensions["TutorialStage"] = "Stage" + tutorial.CurrentStage;
            }

            Analytics.CustomEvent("PlayerDeath", dimensions);
        }
    }
}
