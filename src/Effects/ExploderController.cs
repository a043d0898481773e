using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Pool;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    //Provides an adapter to visual Explosions                                   
    //Base Unit                                                                  
    public class ExploderController : HorseBehaviour, Poolable
    {
        //Whether we emit lights
        public bool useLight = true;

        //Our particle systems
        ParticleSystem[] pSystems;

        protected override void Awake()
        {
            // Cached once here; particle systems added as children later are not controlled.
            pSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem pSystem in pSystems) //Load all particle emitters we have, including in children
            {
                pSystem.Stop(); //..and turn them off
            }
            // useLight is read only in Awake, so changing it afterwards has no effect.
            if (!useLight) //If we don't want to spawn lights, turn off all lights
            {
                Light[] lights = gameObject.GetComponentsInChildren<Light>();
                foreach (Light light in lights)
                {
                    light.enabled = false;
                }
            }
            // Starts the explosion hidden so it only shows once the pool activates it.
            Deactivate();
        }

        public void Deactivate()
        { 
            // The object is disabled before Stop, so the systems end up both stopped and inactive.
            gameObject.SetActive(false);
            foreach (ParticleSystem pSystem in pSystems) //Just in case, we shut it on again
            {
                pSystem.Stop();
            }
        }
        public void Activate()
        {
            gameObject.SetActive(true);
            foreach (ParticleSystem pSystem in pSystems) //Reset particle emitters on
            {
                pSystem.Play();
            }
        }

        public bool IsActive()
        {
            // Reports active while any particle is still alive, so an explosion stays in use until
            // its last particle dies, not when emission ends.
            return pSystems.Any(ps => ps.IsAlive());
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
