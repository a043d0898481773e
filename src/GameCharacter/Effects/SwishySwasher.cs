/*
 * Gives a rigidbody random twitches. While the object is active, a coroutine started on each
 * enable waits a random period from swishPeriod, then applies one randomly chosen torque from
 * torques as an impulse.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    [RequireComponent(typeof(Rigidbody))]
    public class SwishySwasher : HorseBehaviour
    {
        public MinMaxSlider swishPeriod = new MinMaxSlider(0, 1, 9, 10);

        public Vector3[] torques;

        private Rigidbody body;
    
        // Use this for initialization
        private void OnEnable()
        {
            body = GetComponent<Rigidbody>();
            StartCoroutine(SwishTimer());
        }

        private IEnumerator SwishTimer()
        {
            while (gameObject.activeInHierarchy)
            {
                float period = swishPeriod.Random();
                yield return new WaitForSeconds(period);

                // The integer Random.Range excludes its upper bound, so the index is always valid;
                // torques needs at least one entry.
                Vector3 torque = torques[Random.Range(0, torques.Length)];
                body.AddTorque(torque, ForceMode.Impulse);
            }
        }
    }
}
