/*
 * Moves the object onto random marker paths. On enable it glides level to the start of a path,
 * sinks until it is no longer above y 0, and then lets the follower move it, giving the follower a
 * new random path each time it reaches an end, with a random pause in between. The first run of an
 * instance uses firstTransitionPath, and later enables pick at random. Disabling stops both the
 * coroutine and the follower.
 */
using System.Collections;
using Assets.Scripts.Environment.MovementMarkers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace CharacterScripts.Mistwraith
{
    public class RandomPathPopups : HorseBehaviour
    {
        [SerializeField] GameObject pathsParent;
        [SerializeField] MarkerPath firstTransitionPath;
        [SerializeField] float minDelay, maxDelay;
        [SerializeField] float transitionSpeed;

        [CompRef] MarkerFollower follower;
        MarkerPath[] paths;
        /// <summary>
        /// Never reset, so firstTransitionPath is used only once per instance.
        /// </summary>
        bool firstTransitioned;

        private void OnEnable()
        {
            // The child paths are collected again on every enable.
            paths = pathsParent.GetComponentsInChildren<MarkerPath>();
            StartCoroutine(Follow());
        }

        private void OnDisable()
        {
            follower.enabled = false;
            StopAllCoroutines();
        }

        private IEnumerator Follow()
        {
            yield return null;
            MarkerPath nextPath;
            if (!firstTransitioned)
            {
                nextPath = firstTransitionPath;
            }
            else
            {
                nextPath =  paths.Random();
            }
            firstTransitioned = true;
            // The path's start point, with y replaced by the current height so the approach stays
            // level.
            Vector3 start = nextPath.Spline.Evaluate(0).Position.SetY(transform.position.y);
            // Stops within 2 units of the start point.
            while (Vector3.Distance(transform.position, start) > 2)
            {
                transform.position = Vector3.MoveTowards(transform.position, start, Time.deltaTime * transitionSpeed);
                yield return null;
            }
            // Aims one unit below zero; the loop ends once y is no longer above 0.
            start = start.SetY(-1);
            while (transform.position.y > 0)
            {
                transform.position = Vector3.MoveTowards(transform.position, start, Time.deltaTime * transitionSpeed);
                yield return null;
            }
            
            follower.enabled = true;
            while (isActiveAndEnabled)
            {
                follower.SetNewPath(paths.Random());
                // Checked every frame until the follower reports it has reached the end of the
                // path.
                while (follower.AtEnd == false)
                {
                    yield return null;
                }

                // Random pause, between minDelay and maxDelay seconds, before the next path.
                yield return new WaitForSeconds(UnityEngine.Random.Range(minDelay, maxDelay));
            }
        }
    }
}
