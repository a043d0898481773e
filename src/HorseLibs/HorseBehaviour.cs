/*
 * Base behaviour that fills CompRef-marked fields with components from the same GameObject by
 * reflection in Awake, reports missing ones in the editor through OnValidate, and adds coroutine
 * and logging helpers. Subclasses that override Awake must call base.Awake before using their
 * CompRef fields, as Character does.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Coroutine;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.HorseLibs
{
  public class HorseBehaviour : MonoBehaviour
  {
    /// <summary>
    /// Checks and acquires the components referenced by CompRef fields
    /// </summary>
    protected virtual void Awake()
    {
      foreach (FieldInfo field in GetComponentRefFields())
      {
        // GetComponent searches only this GameObject, so a component on a parent or child does not
        // satisfy a CompRef.
        object result = GetComponent(field.FieldType);

        if (result == null)
        {
          Debug.LogError(this + "Requires a " + field.FieldType.Name + " component but this doesn't have one!");
        }

        // The field is assigned even when nothing was found, so it is null after the logged error.
        field.SetValue(this, result);
      }
    }

    protected virtual void OnValidate()
    {
      foreach (FieldInfo field in GetComponentRefFields())
      {
        if (GetComponent(field.FieldType) == null)
        {
          Debug.LogError(this + "Requires a " + field.FieldType.Name + " component but this doesn't have one!");
        }
      }
    }

    private IEnumerable<FieldInfo> GetComponentRefFields()
    {
      // GetFields does not return private fields declared in a base class, so private CompRef
      // fields are found only on the runtime type itself.
      return GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .Where(field => field.IsDefined(typeof(CompRef), true));
    }

    /// <summary>
    /// Runs the routine through a RadicalRoutine, so that yielded CoroutineReturns (WaitForTrue,
    /// WaitForAnimation...) hold it until they finish.
    /// </summary>
    public RadicalRoutine StartCustomCoroutine(IEnumerator routine)
    {
      RadicalRoutine radical = RadicalRoutine.Create(routine);
      StartCoroutine(radical.enumerator);
      return radical;
    }

    protected void LogInfo(object info, GameObject context = null)
    {
      Debug.Log(info, context ?? gameObject);
    }

    protected void LogWarning(object info, GameObject context = null)
    {
      Debug.LogWarning(info, context ?? gameObject);
    }

    protected void LogError(object info, GameObject context = null)
    {
      Debug.LogError(info, context ?? gameObject);
    }
  }
}
