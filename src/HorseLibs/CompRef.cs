using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.HorseLibs
{
  /// <summary>
  ///   Marks a HorseBehaviour field to be checked and filled by dependency components
  /// </summary>
  public class CompRef : Attribute
  {
    
  }
}
