/*
 * Describes an outfit as data: clothing prefabs, each with an optional replacement texture, and
 * colour overrides. OutfitManager applies each override by material index and shader property
 * name.
 */
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Outfit
{
	[CreateAssetMenu(menuName = "Data/Character Outfit")]
	public class CharacterOutfit : ScriptableObject
	{
		public OutfitClothing[] clothing;
		public MaterialColorOverride[] characterColours;
	}

	[System.Serializable]
	public class OutfitClothing
	{
		public GameObject prefab;
		public Texture textureOverride;
	}

	[System.Serializable]
	public class MaterialColorOverride
	{
		public int material;
		public string key;
		public Color colour;
	}
}
