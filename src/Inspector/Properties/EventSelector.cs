/*
 * Serializable holder for a single event name string.
 */
using Assets.Scripts.Inspector.Properties;
using UnityEngine;

namespace Assets.Scripts.Inspector.Properties
{
  [System.Serializable]
  public class EventSelector
  {
    public string eventName;
  }
}
