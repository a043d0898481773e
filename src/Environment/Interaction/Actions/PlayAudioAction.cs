/*
 * Plays a clip through the global AudioClipManager and keeps the returned source so Cancel can
 * stop it. With optionalPositionBind set, useBindSurrogate picks between playing once at the
 * bind's current position and playing 3D on the bind object. Without a bind, the clip plays in 2D.
 */
using Assets.Scripts.Application;
using Assets.Scripts.GameAudio;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>For triggering audio from an event</summary>
    public class PlayAudioAction : InteractionEvent
    {
        public AudioClip clip;
        public AProps settings;
        public GameObject optionalPositionBind;
        public bool useBindSurrogate;
        
        private AudioSource source;
        private float maxCancelTime;

        public void Trigger(AudioClip newClip)
        {
            InvokeEvent(() =>
            {
                AudioClipManager audioManager = GlobalRequirements.Instance.AudioManager;

                if (optionalPositionBind != null)
                {
                    if(useBindSurrogate) source = audioManager.PlayClipAtPosition(newClip, 
                        optionalPositionBind.transform.position, settings);
                    else source = audioManager.PlayClip3D(newClip, optionalPositionBind, settings);
                }
                else
                {
                    source = audioManager.PlayClip2D(newClip, settings);
                }

                // Cancel only stops the source until the clip's length has passed: a 3-second clip
                // started at time 10 can be cancelled before time 13.
                maxCancelTime = Time.time + newClip.length;
            });
        }
        
        public void Trigger()
        {
            Trigger(clip);
        }

        public void Cancel()
        {
            if(Time.time < maxCancelTime) source.Stop();
        }
    }
}
