/*
 * Generic list wrapper with a non-generic base and concrete serializable subclasses for Vector3,
 * Transform and GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.Inspector.Properties
{
  public class SimpleReorderableList
  {
  }

  public class ReorderableList<T> : SimpleReorderableList
  {
    public List<T> List;


		/// <summary>
		/// Reads straight from List, so an index outside 0..Count-1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public T this[int i] => List[i];
  }

  [System.Serializable]
  public class ReorderableList_Vector3 : ReorderableList<Vector3>
  {
  }

  [System.Serializable]
  public class ReorderableList_Transform : ReorderableList<Transform>
  {
  }

  [System.Serializable]
  public class ReorderableList_GameObject : ReorderableList<GameObject>
  {
  }
}
