/*
 * Picks one outfit at random, shifts the hue and saturation of each of its colour overrides by a
 * random amount, and applies it through OutfitManager.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Colors;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Outfit
{
    [RequireComponent(typeof(OutfitManager))]
    public class RandomOutfitter : HorseBehaviour
    {
        public CharacterOutfit[] outfits;
        public float hueRandomness;
        public float saturationRandomness;

        private void Start()
        {
            // The integer Random.Range excludes its upper bound, so any index from 0 to Length - 1
            // can be picked.
            var selected = Random.Range(0, outfits.Length);
            // The asset is copied so the colour changes below don't alter the shared outfit asset.
            var outfit = Instantiate(outfits[selected]);
            foreach (var colour in outfit.characterColours)
            {
                var hsl = HSLColor.FromRGBA(colour.colour);
                hsl.h += Random.Range(-hueRandomness, hueRandomness);
                hsl.s += Random.Range(-saturationRandomness, saturationRandomness);
                colour.colour = hsl.ToRGBA();
            }

            GetComponent<OutfitManager>().ApplyOutfit(outfit);
        }
    }
}
