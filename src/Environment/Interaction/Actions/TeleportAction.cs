/*
 * Applies location's transform to Target's transform through inheritor. Target can only be set
 * from outside and must be set before Trigger.
 */
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>Moves the target GameObject to the specified location.</summary>
    public class TeleportAction : InteractionEvent
    {
        public Transform location;
        public TransformInheritor inheritor;
        public GameObject Target { private get; set; }

        public void Trigger()
        {
            InvokeEvent(() => inheritor.ApplyTransform(Target.transform, location));
        }
    }
}
