/*
 * Stores a script name and guid; GetClass resolves the name with Type.GetType, which returns null
 * when no type matches.
 */
using System;
using UnityEngine;


namespace Assets.Scripts.Inspector.Properties
{
  [System.Serializable]
  public class RuntimeMonoScript
  {
    public string guid;
    public string scriptName;

    public Type GetClass()
    {
      return Type.GetType(scriptName);
    }
  }
}
