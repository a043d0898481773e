using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    public class PoisonRising : HorseBehaviour
    {
        //The color of the sky
        [SerializeField]
        private Color poisonSky;
        //Color of the hemisphere
        [SerializeField]
        private Color poisonEquator;
        //Color of the ground light
        [SerializeField]
        private Color poisonGround;

        //Speed of the lerp between ambient colors
        [SerializeField]
        private float colourLerpSpeed;

        //The cloud prefab
        [SerializeField]
        private GameObject poisonCloud;
        //The speed the cloud rises
        [SerializeField]
        private float poisonCloudSpeed;
        //Height to rise to
        [SerializeField]
        private float posonCloudHeight;

        //The height scanners that activate with the poison
        [SerializeField]
        private float lightIntensity;
        [SerializeField]
        private float lightSpeed;
        [SerializeField]
        private Light[] lights;

        //Poison establishes nav mesh blocking
        [SerializeField]
        private GameObject pathfindingDeny;

        //Triggger the poison without a sequence
        public void InstantPoison()
        {
            //Enable the effect
            poisonCloud.SetActive(true);
            // Jumps straight to the final height, lights and pathfinding state that Poison ends in.
            poisonCloud.transform.position = poisonCloud.transform.position.SetY(posonCloudHeight); //Directly position it
            //Change the ambient
            RenderSettings.ambientSkyColor = poisonSky;
            RenderSettings.ambientEquatorColor = poisonEquator;
            RenderSettings.ambientGroundColor = poisonGround;
            foreach (Light light in lights)
            {
                light.intensity = lightIntensity;
            }
            pathfindingDeny.SetActive(true);
            AstarPath.active.Scan();
        }

        //Trigger the poison to move up, block pathfinding and nav mesh, then light up the ground
        public void Poison()
        {
            //Turn on the cloud
            poisonCloud.SetActive(true);
            //Take control of the cloud
            StartCoroutine(CloudSequence());
            //Take control of the ambient lighting sequence
            StartCoroutine(AmbientSequence());

            //Establish pathfinding denial
            pathfindingDeny.SetActive(true);

            //Rebake nav mesh after pathfinding has entered new state
            AstarPath.active.Scan();
        }

        //The sequence to rise and climb the cloud up the landscape
        private IEnumerator CloudSequence()
        {
            Transform t = poisonCloud.transform;
            float startPos = t.position.y;
            float time = 0;
            //Break when we get there
            while (t.position.y < posonCloudHeight)
            {
                time += poisonCloudSpeed * Time.deltaTime;
                // time acts as progress 0..1; at speed 0.5 the rise takes about 2 seconds.
                t.position = t.position.SetY(Mathf.SmoothStep(startPos, posonCloudHeight, time));

                //Increase the brightness for each light source
                foreach(Light light in lights)
                {
                    // Light fading happens only while the cloud rises and stops when it arrives,
                    // whatever intensity was reached.
                    light.intensity = Mathf.MoveTowards(light.intensity, lightIntensity, Time.deltaTime * lightSpeed);
                }
                yield return null;
            }
            // The final position is snapped so the cloud ends exactly at the target height.
            t.position = t.position.SetY(posonCloudHeight);
        }

        //The sequence that changes the ambient colour of the landscape
        private IEnumerator AmbientSequence ()
        {
            bool active = true; //Keep running until we output inactive
            while (active)
            {
                // Reset each frame; any channel still moving sets it true again, so the loop ends
                // only when all three settle.
                active = false; //If we don't manually tell lerp process that it is still moving, then we need to run another frame
                                //Increment colour values
                RenderSettings.ambientSkyColor = LerpColor(RenderSettings.ambientSkyColor, poisonSky, ref active);
                RenderSettings.ambientEquatorColor = LerpColor(RenderSettings.ambientEquatorColor, poisonEquator, ref active);
                RenderSettings.ambientGroundColor = LerpColor(RenderSettings.ambientGroundColor, poisonGround, ref active);
                yield return null;
            }
        }

        //A wrapper around LERP for colours to tell us if the lerp is stil active - note - this isn't as good as it looks!
        //this WILL NOT tell us whether the lerp is straight up incomplete, it assumes that once something has completed it will be close enough, so it may cut off the sequence a bit early
        private Color LerpColor(Color source, Color target, ref bool active)
        {
            // Lerping toward the target by a part of the remaining gap slows down near the end and
            // never fully arrives, which is why it snaps.
            Color lerp = Color.Lerp(source, target, Time.deltaTime * colourLerpSpeed);

            //If the color is different, we say it is still in lerp process
            if (((Vector4)lerp - (Vector4)target).sqrMagnitude > 0.001f)
            {
                active = true;
            }
            else //The lerped value is very close to the end, so use that as our result
            {
                lerp = target;
            }
            return lerp;
        }
    }
}
