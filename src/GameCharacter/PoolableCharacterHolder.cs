/*
 * Pooled holder whose Activate moves its root back to the holder's local origin, while Deactivate
 * does nothing.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.GameCharacter
{
  public class PoolableCharacterHolder : HorseBehaviour, PoolableComponent
  {
    [SerializeField] private Transform root;

    public void Activate()
    {
      root.localPosition = Vector3.zero;
    }

    public void Deactivate()
    {
    }
  }
}
