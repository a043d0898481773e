/*
 * Applies a CharacterOutfit to the character. Each prefab's ClothingArticle goes to the
 * ClothingManager, with a callback that sets the spawned instance's texture when the outfit gives
 * one. Each colour override is then set on the character renderer. ApplyOutfit calls Start itself
 * when the manager isn't cached, so it works even if another component applies an outfit before
 * this Start runs.
 */
using Assets.Scripts.GameCharacter.Clothing;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.GameCharacter.Outfit
{
    [RequireComponent(typeof(ClothingManager))]
    public class OutfitManager : HorseBehaviour
    {
        public Renderer characterRenderer;
        private ClothingManager clothingManager;

        private void Start()
        {
            if (clothingManager != null) return;
            clothingManager = GetComponent<ClothingManager>();
        }

        public void ApplyOutfit(CharacterOutfit outfit)
        {
            if (clothingManager == null)
            {
                Start();
            }

            foreach (var cloth in outfit.clothing)
            {
                var article = cloth.prefab.GetComponent<ClothingArticle>();
                clothingManager.SetClothing(article, (instance) =>
                {
                    if (cloth.textureOverride)
                    {
                        instance.GetComponentInChildren<Renderer>().material.mainTexture = cloth.textureOverride;
                    }
                });
            }
            
            foreach (var colour in outfit.characterColours)
            {
                // Renderer.materials gives this renderer its own material instances, so the colour
                // changes only this character. The material index must fall within that array.
                characterRenderer.materials[colour.material].SetColor(colour.key, colour.colour);
            }
        }
    }
}
