using Assets.Scripts.Application;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    //Shakes the camera using location, yay
    public class ShakeCamera : HorseBehaviour
    {
        //Amount to shake camera by        
        [SerializeField]
        private float defaultAmplitude;

        //Set this object as the point to shake from instead of ourself
        [SerializeField]
        private Transform positionOverride;
        [SerializeField]
        private bool global;

        //Shake the camera by a strength
        public void Shake(float amplitude)
        {
            // A global shake has the same strength wherever it comes from.
            if (global) //If our intent is to be a public shake that doesn't take location into account
            {
                GlobalRequirements.Instance.CameraShake.Shake(amplitude);
                return;
            }

            // A null override falls back to this object's position.
            Transform fromObject = positionOverride == null ? transform : positionOverride; //If the user specified overriding, shake from our override instead
            GlobalRequirements.Instance.CameraShake.Shake(fromObject.position, amplitude);
        }


        //Shake with default amp
        public void Shake()
        {
            Shake(defaultAmplitude);
        }

        //Animation shake with default amp
        public void AnimShake()
        {
            Shake(defaultAmplitude);
        }

        //Animation shake with custom amp
        public void AnimShakeAmp(float amplitude)
        {
            Shake(amplitude);
        }
    }
}
