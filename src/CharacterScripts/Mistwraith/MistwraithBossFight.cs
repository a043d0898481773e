/*
 * Runs a boss encounter that alternates two movement phases until the character dies, then plays a
 * scripted ending. Enabling starts a loop that runs the popup component for a random time, then
 * lifts the boss to a height of 90 and hands it to the orbiter until two attacks have finished.
 * EnableShooting is false only during the orbit phase, and the node amplitude switches at the same
 * moments. On death the loop stops, AI_ENEMY characters and projectiles are cleared, and the boss
 * travels a list of waypoints, firing an event at each. After a wait, time slows to a pause behind
 * a win screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.CharacterScripts.Serpent;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Spells.SubSpells.Projectile;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;

namespace CharacterScripts.Mistwraith
{
    public class MistwraithBossFight : HorseBehaviour
    {
        [CompRef] private RandomPathPopups popups;
        [CompRef] private PlayerOrbiter orbiter;
        /// <summary>
        /// Lower and upper bounds, in seconds, for how long one popup phase lasts.
        /// </summary>
        [SerializeField] private float switchMin;
        [SerializeField] private float switchMax;
        [SerializeField] private SerpentNodeManager nodes;
        /// <summary>
        /// Serpent node amplitude used while orbiting; normalNodeAmplitude is restored when the
        /// orbit phase ends and on enable.
        /// </summary>
        [SerializeField] private float orbitNodeAmplitude;
        [SerializeField] private float normalNodeAmplitude;
        /// <summary>
        /// Visited in array order once the boss dies.
        /// </summary>
        [SerializeField] private DeathSequenceWaypoint[] deathWaypoints;
        [SerializeField] private GameObject WinScreen;

        /// <summary>
        /// Time.time at enable, so the death event can report the fight's length in seconds.
        /// </summary>
        private float bossStartTime;

        /// <summary>
        /// Set back to true at the start and end of each orbit phase and on every enable.
        /// </summary>
        public bool EnableShooting { get; private set; }

        private void OnEnable()
        {
            EnableShooting = true;
            StartCoroutine(Sequence());
            GetComponent<ICharacter>().OnDeath.AddListener(Death);
            bossStartTime = Time.time;
            nodes.Amplitude = normalNodeAmplitude;
        }

        private void Death(StrikeInfo strike)
        {
            Analytics.CustomEvent("BossKilled", new Dictionary<string, object>()
            {
                { "Duration", Time.time - bossStartTime }
            });
            // Stopping Sequence here keeps a running PopupsState or OrbiterState from re-enabling
            // the popups or orbiter after DeathSequence has turned them off.
            StopAllCoroutines();
            StartCoroutine(DeathSequence());
        }

        private IEnumerator Sequence()
        {
            // The enabled check is made only after both phases have completed.
            while (isActiveAndEnabled)
            {
                yield return PopupsState();
                yield return OrbiterState();
            }
        }

        private IEnumerator DeathSequence()
        {
            orbiter.enabled = false;
            popups.enabled = false;
            FindObjectOfType<SpellBuilder>().gameObject.SetActive(false);
            // Every character whose defensive teams include AI_ENEMY is told to kill itself.
            foreach (var enemy in FindObjectsOfType<Character>().Where(c => c.DeffensiveTeams.Contains(CharacterTeam.AI_ENEMY)))
            {
                enemy.KillSelf();
            }

            foreach (var projectile in FindObjectsOfType<ProjectileController>())
            {
                projectile.Deactivate();
            }

            foreach (var waypoint in deathWaypoints)
            {
                var point = waypoint.point.position;
                // Moves at waypoint.speed units per second; MoveTowards never overshoots, so once
                // within 0.1 the arrival event fires and the next waypoint starts.
                while (isActiveAndEnabled)
                {
                    transform.position = Vector3.MoveTowards(transform.position, point, Time.deltaTime * waypoint.speed);
                    if (Vector3.Distance(transform.position, point) < 0.1f)
                    {
                        waypoint.onArrive.Invoke();
                        break;
                    }
                    yield return null;
                }
            }

            // This wait uses scaled time, which is still 1 at this point.
            yield return new WaitForSeconds(15);
            
            Debug.Log("Showing end screen");
            WinScreen.SetActive(true);
            UserCameraInput cameraInput = FindObjectOfType<UserCameraInput>();
            // t grows by unscaled time, so the ramp lasts about one real second even while
            // timeScale falls; at t = 0.25, timeScale and sensitivity are both 0.75.
            for (var t = 0.0f; t < 1f; t += Time.unscaledDeltaTime)
            {
                Time.timeScale = 1f - t;
                cameraInput.SensitivityMultiplier = 1f - t;
                yield return null;
            }

            // The loop stops before t reaches 1, so zero is set explicitly here.
            Time.timeScale = 0f;
            cameraInput.SensitivityMultiplier = 0f;
            Pause.PauseGame(true);
        }

        private IEnumerator PopupsState()
        {
            popups.enabled = true;
            // Disabling popups runs its OnDisable, which also stops its follower and coroutines.
            yield return new WaitForSeconds(UnityEngine.Random.Range(switchMin, switchMax));
            popups.enabled = false;
        }

        private IEnumerator OrbiterState()
        {
            // Climbs at 20 units per second; starting from y = 30, it takes 3 seconds to pass 90.
            while (transform.position.y < 90)
            {
                transform.position += Vector3.up * Time.deltaTime * 20;
                yield return null;
            }

            // Target must be set before enabling, because PlayerOrbiter.OnEnable skips its reset
            // when Target is null.
            orbiter.Target = GlobalRequirements.Instance.Player.transform;
            orbiter.enabled = true;
            EnableShooting = false;
            nodes.Amplitude = orbitNodeAmplitude;

            // Polls every half second, so up to 0.5 s can pass after the second attack. The count
            // starts at 0 because the orbiter's OnEnable resets it.
            while (orbiter.AttacksFinished < 2)
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            nodes.Amplitude = normalNodeAmplitude;
            EnableShooting = true;
            orbiter.enabled = false;
        }
    }

    [System.Serializable]
    internal class DeathSequenceWaypoint
    {
        /// <summary>
        /// Units per second toward point.
        /// </summary>
        public float speed;
        public Transform point;
        public UnityEvent onArrive;
    }
}
