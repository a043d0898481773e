/*
 * Plays the clip through the global AudioManager as a 3D sound bound to the given GameObject,
 * using the given AProps settings.
 */
using Assets.Scripts.Application;
using Assets.Scripts.GameAudio;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character
{
  [Category("Character")]
  public class PlayAudio : CallableActionNode<GameObject, AudioClip, AProps>
  {
    public override void Invoke(GameObject bind, AudioClip clip, AProps settings)
    {
      GlobalRequirements.Instance.AudioManager.PlayClip3D(
        clip,
        bind, settings   
      );
    }
  }
}
