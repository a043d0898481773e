/*
 * Property attribute for methods that carries a method name and a button width.
 */
using System;
using UnityEngine;


namespace Assets.Scripts.Inspector.Properties
{

  [AttributeUsage(AttributeTargets.Method)]
  public class InspectorButtonAttribute : PropertyAttribute
  {
    /// <summary>
    /// Each new attribute reads the static default when it is constructed, so changing
    /// kDefaultButtonWidth affects only attributes created afterwards.
    /// </summary>
    private float _buttonWidth = kDefaultButtonWidth;
    public static float kDefaultButtonWidth = 120f;

    public readonly string MethodName;


    public float ButtonWidth
    {
      get
      {
        return _buttonWidth;
      }
      set
      {
        _buttonWidth = value;
      }
    }


    public InspectorButtonAttribute(string MethodName)
    {
      this.MethodName = MethodName;
    }
  }
}
