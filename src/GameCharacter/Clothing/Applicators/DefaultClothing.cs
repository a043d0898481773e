/*
 * Equips a fixed list of clothing prefabs on the sibling ClothingManager once, in Start, by
 * passing each entry's ClothingArticle component to SetClothing.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Clothing.Applicators
{
    [MonoDoc("Allows clothing to be applied to a character as soon as the game is started")]
    [RequireComponent(typeof(ClothingManager))]
    public class DefaultClothing : HorseBehaviour
    {
        public GameObject[] clothing;

        void Start()
        {
            // Apply all the clothing
            var manager = GetComponent<ClothingManager>();
            foreach (var item in clothing)
            {
                // Each entry must be a prefab asset with a ClothingArticle; a later entry of the
                // same type replaces an earlier one.
                var itemComp = item.GetComponent<ClothingArticle>();
                manager.SetClothing(itemComp);
            }
        }
    }
}
