/*
 * Gives each material slot of a renderer at most one runtime copy, and hands that same copy to
 * every caller. Awake caches the renderer and the list of copied slot indices, so neither getter
 * can be called before it. The first request for a slot clones its shared material and writes the
 * clone back into the renderer's shared materials. Later requests for that slot read it back from
 * the renderer.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
	[MonoDoc(
		"Allows multiple classes to use a single instance of a material. Fixes the case where " +
		"multiple classes create their own instance of a material, which prevents previous ones " +
		"from working.")]
	[RequireComponent(typeof(Renderer))]
	public class MaterialSharer : HorseLibs.HorseBehaviour
	{
		/// <summary>
		/// Cache the renderer
		/// </summary>
		private Renderer renderer;

		/// <summary>
		/// Which materials we have already setup an instance of. We shouldn't set up multiple instances of them.
		/// </summary>
		private List<int> usedMaterials;

		protected override void Awake()
		{
			renderer      = GetComponent<Renderer>();
			usedMaterials = new List<int>();
		}

		/// <summary>
		/// Returns an array of the instances of the renderers materials
		/// </summary>
		/// <returns></returns>
		public Material[] GetAllMaterialInstances()
		{
			// The array is sized from the renderer's current slot count, and each slot is copied
			// at most once.
			var materials = new Material[renderer.sharedMaterials.Length];
			for (var i = 0; i < materials.Length; i++)
			{
				materials[i] = GetMaterialInstance(i);
			}
			return materials;
		}

		/// <summary>
		/// Gets an instance of the material at the sharedMaterial[id] location. If the material has already been initialized,
		/// it will return the instance already made.
		/// </summary>
		/// <returns></returns>
		public Material GetMaterialInstance(int id)
		{
			if (usedMaterials.Contains(id))
			{
				// Returns whatever now occupies the slot, which is the clone unless another
				// component has replaced it.
				return renderer.sharedMaterials[id];
			}

			// sharedMaterials returns a copy of the array, so the edited array must be assigned
			// back before the renderer uses the clone. An id outside the slot range throws here.
			var materials    = renderer.sharedMaterials;
			var material     = materials[id] = new Material(materials[id]);
			renderer.sharedMaterials = materials;
			material.name            = material.name + " (Shared Instance)";
			usedMaterials.Add(id);
			return material;
		}
	}
}
